// Part of the stand-in for the Unity engine: renderers and materials as data holders.
namespace UnityEngine
{
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }
}
