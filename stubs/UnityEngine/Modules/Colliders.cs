// Stand-in for UnityEngine's collider components (engine API): shapes and world bounds; there is no physics scene.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>World axis-aligned box; empty when the collider is disabled or its object inactive, as in the engine.</summary>
        public Bounds bounds { get { return enabled && gameObject.activeInHierarchy ? WorldBounds() : new Bounds(); } }
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds WorldBounds() { return BoundsUtil.ToWorld(transform, center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, 2f * r, 2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis of the height: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        internal override Bounds WorldBounds()
        {
            float d = 2f * radius, len = Mathf.Max(height, d);
            return BoundsUtil.ToWorld(transform, center, new Vector3(direction == 0 ? len : d, direction == 1 ? len : d, direction == 2 ? len : d));
        }
    }
}
