// Part of the stand-in for the Unity engine: cameras, render textures and layer names as data
// holders; nothing is drawn.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float aspect { get; set; } = 16f / 9f;
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int volumeDepth { get; set; }
        public int msaaSamples { get; set; }
        public int depthBufferBits { get; set; }
        public bool autoGenerateMips { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public Rendering.TextureDimension dimension { get; set; }
    }

    /// <summary>Keeps the descriptor it was made with; its size is the descriptor's.</summary>
    public class RenderTexture : Texture
    {
        public RenderTextureDescriptor descriptor { get; }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
            width = desc.width;
            height = desc.height;
        }
    }

    /// <summary>Layer names as the project's Tags and Layers settings give them; the host names user layers (8 to 31).</summary>
    public struct LayerMask
    {
        public static readonly string[] layerNames = new string[32];

        static LayerMask()
        {
            string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
            builtIn.CopyTo(layerNames, 0);
        }

        /// <summary>-1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layerNames, layerName);
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Tex2D = 2 }
}
