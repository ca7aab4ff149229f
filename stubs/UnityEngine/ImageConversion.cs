// Part of the stand-in for the Unity engine: ImageConversion, the static form of the texture's image decoding.
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) => tex.LoadImage(data);
    }
}
