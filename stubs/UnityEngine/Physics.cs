// Part of the stand-in for the Unity engine: rigid bodies as data holders. Nothing is simulated; a
// body keeps the forces and torques it is given, in world space, with their ForceMode.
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
}
