/*
 * Abstract Unity component base for data ports: reports whether open, and closes.
 */
using UnityEngine;

namespace Wormhole
{
    public abstract class DataPortBase : MonoBehaviour
    {
        public virtual bool IsOpen { get; protected set; } = false;

        public abstract void ClosePort();
    }
}
