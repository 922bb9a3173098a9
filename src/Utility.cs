using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared helpers: grid directions, the paths items and conveyor scales take across a tile, level
/// rectangles, grid/world conversion and the created-levels folders.
/// </summary>
public static class Utility
{
    /// <summary>
    /// One of the four grid directions, or <see cref="ABOVE"/> (the sky input of faith plates and ice).
    /// Each direction is a single instance, so directions compare by reference.
    /// </summary>
    public class Direction
    {
        public static readonly Direction UP = new("Up", 0, 1, 0, 90);
        public static readonly Direction DOWN = new("Down", 0, -1, 0, 270);
        public static readonly Direction LEFT = new("Left", -1, 0, 0, 180);
        public static readonly Direction RIGHT = new("Right", 1, 0, 0, 0);
        public static readonly Direction ABOVE = new("Above", 0, 0, 1, 0);

        /// <summary>
        /// The four directions on the grid plane.
        /// </summary>
        public static readonly List<Direction> CARDINAL = new() { UP, DOWN, LEFT, RIGHT };

        // Indexed by quarter turns counterclockwise from RIGHT.
        private static readonly Direction[] byQuarterTurns = { RIGHT, UP, LEFT, DOWN };

        private readonly string name;
        private readonly Vector3Int vector;
        private readonly int angle;

        private Direction(string name, int x, int y, int z, int angle)
        {
            this.name = name;
            this.vector = new Vector3Int(x, y, z);
            this.angle = angle;
        }

        /// <summary>
        /// Gets the name level files use: "Up", "Down", "Left", "Right" or "Above".
        /// </summary>
        /// <returns>The name of the direction.</returns>
        public string GetName() { return name; }

        /// <summary>
        /// Gets the one-tile step in this direction. ABOVE is (0, 0, 1): no step on the grid.
        /// </summary>
        /// <returns>The unit vector of the direction.</returns>
        public Vector3Int GetVector() { return vector; }

        /// <summary>
        /// Gets the angle in degrees counterclockwise from RIGHT (RIGHT 0, UP 90, LEFT 180, DOWN 270);
        /// ABOVE gives 0.
        /// </summary>
        /// <returns>The angle of the direction.</returns>
        public int GetAngle() { return angle; }

        /// <summary>
        /// Turns a raw direction, written for a machine facing RIGHT, to a machine facing the given
        /// direction. ABOVE stays ABOVE, and facing ABOVE turns nothing.
        /// </summary>
        /// <param name="facing">The direction the machine faces.</param>
        /// <returns>The turned direction, e.g. LEFT.Rotate(UP) is DOWN.</returns>
        public Direction Rotate(Direction facing)
        {
            if (this == ABOVE || facing == ABOVE)
            {
                return this;
            }
            return byQuarterTurns[(angle + facing.angle) / 90 % 4];
        }

        /// <summary>
        /// Gets the opposite direction. ABOVE has no opposite and stays ABOVE.
        /// </summary>
        /// <returns>The opposite direction.</returns>
        public Direction Flip()
        {
            return Rotate(LEFT);
        }

        /// <summary>
        /// Reads a direction from its name.
        /// </summary>
        /// <param name="name">"Up", "Down", "Left", "Right" or "Above".</param>
        /// <returns>The direction with that name.</returns>
        /// <exception cref="ArgumentException">The name is not a direction's name.</exception>
        public static Direction FromString(string name)
        {
            foreach (Direction direction in new[] { UP, DOWN, LEFT, RIGHT, ABOVE })
            {
                if (direction.name == name)
                {
                    return direction;
                }
            }
            throw new ArgumentException("Unknown direction '" + name + "'.", nameof(name));
        }

        /// <summary>
        /// Gets the cardinal direction from one position to another along the larger of the x and y
        /// differences. Ties go to the x axis, so equal positions give RIGHT.
        /// </summary>
        /// <param name="from">The position to look from.</param>
        /// <param name="to">The position to look at.</param>
        /// <returns>The cardinal direction towards the second position.</returns>
        public static Direction GetDirectionTo(Vector3 from, Vector3 to)
        {
            float dx = to.x - from.x;
            float dy = to.y - from.y;
            if (Mathf.Abs(dx) >= Mathf.Abs(dy))
            {
                return dx >= 0 ? RIGHT : LEFT;
            }
            return dy > 0 ? UP : DOWN;
        }
    }

    /// <summary>
    /// The route an item or a conveyor's scales take across one tile, in tile-local units (tile
    /// centre 0, edges at ±0.5), over t from 0 to 1. Paths are written for a machine facing RIGHT and
    /// turned with <see cref="RotateToFace"/>.
    /// </summary>
    public class Path
    {
        /// <summary>
        /// The lift of one segment toward the camera. JumpyHop rises from the ground to the top of a
        /// jump, JumpyStart falls from the top to the ground (the two halves of one parabola), JumpyLow
        /// is a whole, lower parabola.
        /// </summary>
        public enum VerticalAnimation { Off, JumpyHop, JumpyStart, JumpyLow }

        /// <summary>
        /// Height of the top of a jump (JumpyHop/JumpyStart), in tiles.
        /// </summary>
        private const float JumpHeight = 1f;

        /// <summary>
        /// Height of the top of a JumpyLow arc, in tiles.
        /// </summary>
        private const float LowJumpHeight = 0.25f;

        private Direction startDirection;
        private Direction endDirection;
        private readonly Vector3[] points;
        private readonly float[] times;
        private readonly bool quadratic;
        private readonly VerticalAnimation[] segmentAnimations;
        private bool active;

        /// <summary>
        /// A path through points spread evenly over t 0..1. Three points are a quadratic curve whose
        /// middle point is the control point (one segment); any other count is straight segments.
        /// </summary>
        /// <param name="start">The edge the path comes in from.</param>
        /// <param name="end">The edge the path leaves by.</param>
        /// <param name="points">The points, at least two.</param>
        public Path(Direction start, Direction end, Vector3[] points)
            : this(start, end, EvenTimes(points, 0, 1), points, points.Length == 3)
        {
        }

        /// <summary>
        /// A path of straight segments reaching each point at its time.
        /// </summary>
        /// <param name="start">The edge the path comes in from.</param>
        /// <param name="end">The edge the path leaves by.</param>
        /// <param name="times">One rising time per point.</param>
        /// <param name="points">The points, at least two.</param>
        public Path(Direction start, Direction end, float[] times, Vector3[] points)
            : this(start, end, (float[])times.Clone(), points, false)
        {
        }

        /// <summary>
        /// A path of straight segments through points spread evenly from fromTime to toTime. Between
        /// those times and 0 or 1 the item waits at the first or last point.
        /// </summary>
        /// <param name="start">The edge the path comes in from.</param>
        /// <param name="end">The edge the path leaves by.</param>
        /// <param name="fromTime">The time of the first point.</param>
        /// <param name="toTime">The time of the last point.</param>
        /// <param name="points">The points, at least two.</param>
        public Path(Direction start, Direction end, float fromTime, float toTime, Vector3[] points)
            : this(start, end, EvenTimes(points, fromTime, toTime), points, false)
        {
        }

        private Path(Direction start, Direction end, float[] times, Vector3[] points, bool quadratic)
        {
            startDirection = start;
            endDirection = end;
            this.points = (Vector3[])points.Clone();
            this.times = times;
            this.quadratic = quadratic;
            segmentAnimations = new VerticalAnimation[quadratic ? 1 : points.Length - 1];
            active = true;
        }

        private static float[] EvenTimes(Vector3[] points, float fromTime, float toTime)
        {
            float[] times = new float[points.Length];
            for (int i = 0; i < times.Length; i++)
            {
                times[i] = fromTime + (toTime - fromTime) * i / (times.Length - 1);
            }
            return times;
        }

        /// <summary>
        /// A path from the input edge straight to the centre (t 0..0.5), then to the output edge
        /// (t 0.5..1).
        /// </summary>
        /// <param name="input">The edge the path comes in from.</param>
        /// <param name="output">The edge the path leaves by.</param>
        /// <returns>The new path.</returns>
        public static Path FromDirections(Direction input, Direction output)
        {
            return new Path(input, output, new float[] { 0, 0.5f, 1 }, new Vector3[]
            {
                (Vector3)input.GetVector() * 0.5f,
                Vector3.zero,
                (Vector3)output.GetVector() * 0.5f
            });
        }

        /// <summary>
        /// Finds the first path that comes in from the given edge.
        /// </summary>
        /// <param name="paths">The paths to search.</param>
        /// <param name="direction">The start direction to look for.</param>
        /// <returns>The path found, or null.</returns>
        public static Path FindByStartDirection(List<Path> paths, Direction direction)
        {
            return paths.Find(path => path.startDirection == direction);
        }

        /// <summary>
        /// Gets the position at t. Past 0 or 1 (or the points' own times, if they
        /// reach further) the path goes on along its first or last segment at the same speed.
        /// </summary>
        /// <param name="t">The path time, 0 to 1 across the tile.</param>
        /// <returns>The tile-local position.</returns>
        public Vector3 Get(float t)
        {
            float low = Mathf.Min(0, times[0]);
            float high = Mathf.Max(1, times[times.Length - 1]);
            if (t < low)
            {
                return GetWithin(low) + GetEndVelocity(false) * (t - low);
            }
            if (t > high)
            {
                return GetWithin(high) + GetEndVelocity(true) * (t - high);
            }
            return GetWithin(t);
        }

        /// <summary>
        /// Gets the position at t plus the lift of the segment's
        /// <see cref="VerticalAnimation"/> toward the camera (negative z).
        /// </summary>
        /// <param name="t">The path time, 0 to 1 across the tile.</param>
        /// <param name="origin">The world position of the tile, which the caller adds to the result;
        /// the lift is the same for every tile.</param>
        /// <returns>The tile-local position, lifted.</returns>
        public Vector3 Get(float t, Vector3 origin)
        {
            int segment = GetSegmentAt(t, out float u);
            return Get(t) + new Vector3(0, 0, -GetLift(segmentAnimations[segment], u));
        }

        private Vector3 GetWithin(float t)
        {
            if (quadratic)
            {
                float s = 1 - t;
                return points[0] * (s * s) + points[1] * (2 * s * t) + points[2] * (t * t);
            }
            int segment = GetSegmentAt(t, out float u);
            return points[segment] + (points[segment + 1] - points[segment]) * u;
        }

        // The velocity of the first or last segment, per unit of t.
        private Vector3 GetEndVelocity(bool last)
        {
            if (quadratic)
            {
                return last ? (points[2] - points[1]) * 2 : (points[1] - points[0]) * 2;
            }
            int i = last ? points.Length - 2 : 0;
            return (points[i + 1] - points[i]) * (1 / (times[i + 1] - times[i]));
        }

        // The segment holding t and how far along it t is (0..1, held at the ends).
        private int GetSegmentAt(float t, out float u)
        {
            if (quadratic)
            {
                u = Mathf.Clamp01(t);
                return 0;
            }
            int segment = 0;
            while (segment < points.Length - 2 && t >= times[segment + 1])
            {
                segment++;
            }
            u = Mathf.Clamp01((t - times[segment]) / (times[segment + 1] - times[segment]));
            return segment;
        }

        private static float GetLift(VerticalAnimation animation, float u)
        {
            switch (animation)
            {
                case VerticalAnimation.JumpyHop:
                    return JumpHeight * (1 - (1 - u) * (1 - u));
                case VerticalAnimation.JumpyStart:
                    return JumpHeight * (1 - u * u);
                case VerticalAnimation.JumpyLow:
                    return LowJumpHeight * 4 * u * (1 - u);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Sets the lift of one segment (segment i runs from point i to point i + 1; a quadratic path
        /// has the single segment 0).
        /// </summary>
        /// <param name="index">The segment.</param>
        /// <param name="animation">The lift to use on it.</param>
        /// <returns>This path.</returns>
        public Path SetSegmentVerticalAnimation(int index, VerticalAnimation animation)
        {
            segmentAnimations[index] = animation;
            return this;
        }

        /// <summary>
        /// Makes a deep copy of the path.
        /// </summary>
        /// <returns>The copy.</returns>
        public Path Clone()
        {
            Path clone = new Path(startDirection, endDirection, (float[])times.Clone(), points, quadratic);
            Array.Copy(segmentAnimations, clone.segmentAnimations, segmentAnimations.Length);
            clone.active = active;
            return clone;
        }

        /// <summary>
        /// Turns the path, written for a machine facing RIGHT, to a machine facing the given
        /// direction: its directions as <see cref="Direction.Rotate"/> and its points
        /// about the tile centre.
        /// </summary>
        /// <param name="direction">The direction the machine faces.</param>
        /// <returns>This path.</returns>
        public Path RotateToFace(Direction direction)
        {
            startDirection = startDirection.Rotate(direction);
            endDirection = endDirection.Rotate(direction);
            int quarterTurns = direction == Direction.ABOVE ? 0 : direction.GetAngle() / 90;
            for (int i = 0; i < points.Length; i++)
            {
                for (int turn = 0; turn < quarterTurns; turn++)
                {
                    points[i] = new Vector3(-points[i].y, points[i].x, points[i].z);
                }
            }
            return this;
        }

        /// <summary>
        /// Gets the edge the path comes in from.
        /// </summary>
        public Direction GetStartDirection() { return startDirection; }

        /// <summary>
        /// Gets the edge the path leaves by.
        /// </summary>
        public Direction GetEndDirection() { return endDirection; }

        /// <summary>
        /// Whether the path turns: its start and end are not opposite edges.
        /// </summary>
        /// <returns>True for a turning path.</returns>
        public bool IsCurved()
        {
            return startDirection.Flip() != endDirection;
        }

        /// <summary>
        /// Whether the path is in use (new paths are).
        /// </summary>
        public bool GetActive() { return active; }

        /// <summary>
        /// Sets whether the path is in use.
        /// </summary>
        public void SetActive(bool active) { this.active = active; }

        /// <summary>
        /// Gets the first point.
        /// </summary>
        public Vector3 GetStartPoint() { return points[0]; }

        /// <summary>
        /// Moves the first point.
        /// </summary>
        public void SetStartPoint(Vector3 point) { points[0] = point; }
    }

    /// <summary>
    /// A box of tiles from (x1, y1) to (x2, y2), both corners included, as level files store it.
    /// </summary>
    [Serializable]
    public class Rectangle
    {
        public int x1;
        public int y1;
        public int x2;
        public int y2;

        public Rectangle(int x1, int y1, int x2, int y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        /// <summary>
        /// Whether the tile lies in the box, edges included.
        /// </summary>
        /// <param name="x">The tile's x.</param>
        /// <param name="y">The tile's y.</param>
        /// <returns>True when the tile is inside.</returns>
        public bool Contains(int x, int y)
        {
            return x >= x1 && x <= x2 && y >= y1 && y <= y2;
        }
    }

    /// <summary>
    /// Gets the world position of a grid position. The level is centred on the origin.
    /// </summary>
    /// <param name="x">The grid x, in tiles.</param>
    /// <param name="y">The grid y, in tiles.</param>
    /// <returns>The world position, at z 0.</returns>
    public static Vector3 GridToWorld(float x, float y)
    {
        return new Vector3(x - (LevelInfo.GetWidth() - 1) / 2f, y - (LevelInfo.GetHeight() - 1) / 2f, 0);
    }

    /// <summary>
    /// Gets the world position of a grid position given as a vector.
    /// </summary>
    /// <param name="gridPosition">The grid position, in tiles.</param>
    /// <returns>The world position, at z 0.</returns>
    public static Vector3 GridToWorld(Vector2 gridPosition)
    {
        return GridToWorld(gridPosition.x, gridPosition.y);
    }

    /// <summary>
    /// Gets the world position of a tile.
    /// </summary>
    /// <param name="gridPosition">The tile; z is ignored.</param>
    /// <returns>The world position, at z 0.</returns>
    public static Vector3 GridToWorld(Vector3Int gridPosition)
    {
        return GridToWorld(gridPosition.x, gridPosition.y);
    }

    /// <summary>
    /// Gets the tile nearest to a world position; the inverse of <see cref="GridToWorld(float, float)"/>.
    /// </summary>
    /// <param name="worldPosition">The world position; z is ignored.</param>
    /// <returns>The nearest tile, at z 0 (it may lie outside the level).</returns>
    public static Vector3Int WorldToGrid(Vector3 worldPosition)
    {
        float x = worldPosition.x + (LevelInfo.GetWidth() - 1) / 2f;
        float y = worldPosition.y + (LevelInfo.GetHeight() - 1) / 2f;
        return new Vector3Int((int)Math.Floor(x + 0.5f), (int)Math.Floor(y + 0.5f), 0);
    }

    /// <summary>
    /// Gets the folder holding the levels made in the editor.
    /// </summary>
    /// <returns>The "CreatedLevels" folder under the persistent data path.</returns>
    public static string GetCreatedLevelsFolderPath()
    {
        return Application.persistentDataPath + "/CreatedLevels";
    }

    /// <summary>
    /// Gets the thumbnail image of a level.
    /// </summary>
    /// <param name="levelFolder">The level's folder.</param>
    /// <returns>The path of the level's thumbnail PNG.</returns>
    public static string GetLevelImagePath(string levelFolder)
    {
        return levelFolder + "/thumbnail.png";
    }
}
