// Stand-in for Unity's colliders (UnityEngine): plain holders of their shape values.
namespace UnityEngine
{
    /// <summary>
    /// The values are only stored and nothing collides, unlike Unity physics.
    /// </summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }
}
