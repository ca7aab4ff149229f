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

        /// <summary>World-space bounds; the host sets them as the mesh would give them.</summary>
        public Bounds bounds { get; set; }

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
