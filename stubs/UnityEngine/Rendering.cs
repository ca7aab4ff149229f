// Part of the stand-in for the Unity engine: renderers, materials and lights as data holders that
// keep what they are given; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Keeps its colour and its textures by property name.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        internal Renderer instanceOf;

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public Material(Shader shader) => name = shader == null ? "" : shader.name;

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public class Renderer : Component
    {
        Material shared;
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

        public Material sharedMaterial { get => shared; set => shared = value; }

        /// <summary>Unity's rule: the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (shared != null && shared.instanceOf != this)
                    shared = new Material(shared) { name = shared.name + " (Instance)", instanceOf = this };
                return shared;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
    }
}
