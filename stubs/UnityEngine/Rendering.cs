// Part of the stand-in for the Unity engine: renderers as data holders; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Bounds local;

        public bool enabled { get; set; } = true;

        /// <summary>
        /// World-space bounds. The host sets them as the mesh would give them (axes taken as unturned);
        /// they are kept in the object's local space, so like Unity's they follow its moves, turns and
        /// scale: the box around the turned local box.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return b;
            }
            set
            {
                Vector3 s = transform.lossyScale;
                local = new Bounds(transform.InverseTransformPoint(value.center), new Vector3(Div(value.size.x, s.x), Div(value.size.y, s.y), Div(value.size.z, s.z)));
            }
        }

        static float Div(float a, float b) => b == 0 ? 0 : Mathf.Abs(a / b);
    }

    public class MeshRenderer : Renderer { }
}
