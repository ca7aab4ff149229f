// Part of the stand-in for the Unity engine: rigid bodies, colliders and contacts as data holders.
// Nothing is simulated: a body keeps the forces and torques it is given, in world space, with their
// ForceMode; the host's part sends OnCollision*/OnTrigger* messages as the physics engine would.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public readonly List<(Vector3 value, ForceMode mode)> forces = new List<(Vector3, ForceMode)>();
        public readonly List<(Vector3 value, ForceMode mode)> torques = new List<(Vector3, ForceMode)>();

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => forces.Add((force, mode));
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => torques.Add((torque, mode));
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
    }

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
