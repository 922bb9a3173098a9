using UnityEngine;

/// <summary>
/// Holds the independents: level objects that update with the machines but are not on the map.
/// </summary>
public static class IndependentManager
{
    /// <summary>
    /// An object updated with the machines each tick, but kept off the map.
    /// </summary>
    public abstract class Independent
    {
        public virtual void GameUpdateStart() { }

        public virtual void GameUpdatePass() { }

        public virtual void GameUpdateTick() { }

        public virtual void Reset() { }
    }

    /// <summary>
    /// A plate shown at its tile, which stays there.
    /// </summary>
    public class Platter : Independent
    {
        private readonly int x;
        private readonly int y;
        private readonly GameObject gameObject;

        public Platter(int x, int y)
        {
            this.x = x;
            this.y = y;
            gameObject = new GameObject("Platter");
            GameUpdateTick();
        }

        public override void GameUpdateTick()
        {
            gameObject.transform.position = Utility.GridToWorld(x, y);
        }
    }
}
