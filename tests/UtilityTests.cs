/*
 * Checks Direction's names, vectors, angles and rotation, the direction between two points, how
 * Path evaluates each way it can be built, and Rectangle.Contains.
 */
using UnityEngine;
using Xunit;
using Direction = Utility.Direction;
using Path = Utility.Path;

public class UtilityTests
{
    /// <summary>
    /// Directions are compared with Assert.Same, so FromString must hand back the shared instances
    /// such as Direction.LEFT.
    /// </summary>
    static Direction D(string name) => Direction.FromString(name);

    static Vector3 V(float x, float y, float z = 0) => new Vector3(x, y, z);

    /// <summary>
    /// Unity's Vector3 == is approximate, so small float error in Path.Get still passes.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(expected == actual, $"expected {expected}, got {actual}");

    [Theory]
    [InlineData("Up", 0, 1, 0, 90)]
    [InlineData("Down", 0, -1, 0, 270)]
    [InlineData("Left", -1, 0, 0, 180)]
    [InlineData("Right", 1, 0, 0, 0)]
    [InlineData("Above", 0, 0, 1, 0)]
    public void FromStringGivesTheNamedDirection(string name, int x, int y, int z, int angle)
    {
        Direction direction = D(name);
        Assert.Equal(name, direction.GetName());
        Assert.Equal(new Vector3Int(x, y, z), direction.GetVector());
        Assert.Equal(angle, direction.GetAngle());
    }

    [Theory]
    [InlineData("Left", "Up", "Down")]
    [InlineData("Left", "Down", "Up")]
    [InlineData("Above", "Up", "Above")]
    public void RotateTurnsARawDirectionToTheFacing(string raw, string facing, string expected)
    {
        // Rotation adds angles: Left 180 + Up 90 = 270 gives Down, and Left 180 + Down 270 = 450,
        // that is 90, gives Up. Above stays Above.
        Assert.Same(D(expected), D(raw).Rotate(D(facing)));
    }

    [Theory]
    [InlineData(0, 0, 3, 1, "Right")]
    [InlineData(0, 0, -1, -4, "Down")]
    [InlineData(2, 2, 2, 5, "Up")]
    [InlineData(5, 0, 1, 2, "Left")]
    public void GetDirectionToFollowsTheLargerDifference(float fx, float fy, float tx, float ty, string expected)
    {
        // The larger absolute difference decides. (0, 0) to (3, 1) has dx 3 over dy 1, so Right;
        // (5, 0) to (1, 2) has dx −4 over dy 2, so Left.
        Assert.Same(D(expected), Direction.GetDirectionTo(V(fx, fy), V(tx, ty)));
    }

    [Fact]
    public void TwoPointsAreALineContinuedPastBothEnds()
    {
        Path path = new Path(Direction.LEFT, Direction.RIGHT, new[] { V(-0.5f, 0), V(0.5f, 0) });
        // t = 0.25 is a quarter of the way from −0.5 to 0.5; t = 1.5 and t = −0.5 extend the line
        // past each end, to 1 and −1.
        Near(V(-0.25f, 0), path.Get(0.25f));
        Near(V(1, 0), path.Get(1.5f));
        Near(V(-1, 0), path.Get(-0.5f));
    }

    [Fact]
    public void ThreePointsAreAQuadraticWithTheMiddleAsControl()
    {
        Path path = new Path(Direction.LEFT, Direction.UP, new[] { V(-0.5f, 0), V(0, 0), V(0, 0.5f) });
        Near(V(-0.5f, 0), path.Get(0));
        // At t = 0.5 the point is 0.25·start + 0.5·control + 0.25·end = (−0.125, 0.125).
        Near(V(-0.125f, 0.125f), path.Get(0.5f));
        Near(V(0, 0.5f), path.Get(1));
        // Past the end it goes on along the end tangent, 2 * (end - control) per unit of t.
        Near(V(0, 0.75f), path.Get(1.25f));
    }

    [Fact]
    public void TimedPointsAreReachedAtTheirTimes()
    {
        Path path = new Path(Direction.LEFT, Direction.RIGHT, new float[] { 0, 0.2f, 1 }, new[] { V(0, 0), V(1, 0), V(1, 4) });
        // Times 0, 0.2 and 1 pin the points. t = 0.1 is halfway along the first span, (0.5, 0),
        // and t = 0.6 is halfway along the second, (1, 2).
        Near(V(0.5f, 0), path.Get(0.1f));
        Near(V(1, 2), path.Get(0.6f));
    }

    [Fact]
    public void FromToTimePathWaitsAtItsLastPoint()
    {
        Path path = new Path(Direction.LEFT, Direction.RIGHT, 0, 0.5f, new[] { V(-0.5f, 0), V(0, 0) });
        Near(V(-0.25f, 0), path.Get(0.25f));
        Near(V(0, 0), path.Get(1));
    }

    [Fact]
    public void FromDirectionsGoesEdgeCentreEdge()
    {
        Path straight = Path.FromDirections(Direction.LEFT, Direction.RIGHT);
        Assert.False(straight.IsCurved());
        Near(V(-0.25f, 0), straight.Get(0.25f));

        Path turn = Path.FromDirections(Direction.LEFT, Direction.UP);
        Assert.True(turn.IsCurved());
        // The turn meets the tile centre at t = 0.5, then runs straight up, reaching (0, 0.25) at
        // 0.75 and (0, 1) at 1.5.
        Near(V(0, 0), turn.Get(0.5f));
        Near(V(0, 0.25f), turn.Get(0.75f));
        Near(V(0, 1), turn.Get(1.5f));
    }

    [Fact]
    public void RotateToFaceTurnsACloneAndItsPoints()
    {
        Path original = Path.FromDirections(Direction.LEFT, Direction.UP);
        // Facing Up turns the path a quarter turn anticlockwise. Left→Up becomes Down→Left, and
        // the start (−0.5, 0) moves to (0, −0.5); the original, checked last, is unchanged.
        Path turned = original.Clone().RotateToFace(Direction.UP);
        Assert.Same(Direction.DOWN, turned.GetStartDirection());
        Assert.Same(Direction.LEFT, turned.GetEndDirection());
        Near(V(0, -0.5f), turned.Get(0));
        Near(V(-0.5f, 0), turned.Get(1));
        Near(V(-0.5f, 0), original.Get(0));
    }

    [Fact]
    public void JumpHalvesMeetAtTheTopAndLandOnTheGround()
    {
        Path launch = Path.FromDirections(Direction.LEFT, Direction.RIGHT)
            .SetSegmentVerticalAnimation(1, Path.VerticalAnimation.JumpyHop);
        Path land = Path.FromDirections(Direction.LEFT, Direction.RIGHT)
            .SetSegmentVerticalAnimation(0, Path.VerticalAnimation.JumpyStart);
        // The hop is level at its middle and ends with negative z. The landing half starts at that
        // same z, so the two halves join.
        Assert.Equal(0, launch.Get(0.5f, Vector3.zero).z, 5);
        Assert.True(launch.Get(1, Vector3.zero).z < 0);
        Assert.Equal(launch.Get(1, Vector3.zero).z, land.Get(0, Vector3.zero).z, 5);
        Assert.Equal(0, land.Get(0.5f, Vector3.zero).z, 5);
    }

    [Theory]
    [InlineData(1, 2, true)]
    [InlineData(2, 5, false)]
    public void RectangleContainsItsEdges(int x, int y, bool expected)
    {
        // (1, 2) is the rectangle's first corner and lies inside; (2, 5) lies past its far y of 4.
        Assert.Equal(expected, new Utility.Rectangle(1, 2, 3, 4).Contains(x, y));
    }
}
