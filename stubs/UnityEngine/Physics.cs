// Part of the stand-in for the Unity engine: colliders and contacts as data holders. Nothing is
// simulated: the host's part sends OnCollision*/OnTrigger* messages as the physics engine would.
namespace UnityEngine
{
    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>A contact with another collider, as OnCollisionEnter/Exit receive it.</summary>
    public class Collision
    {
        public Collision(Collider other) => collider = other;

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }
}
