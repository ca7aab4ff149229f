// Stand-in for the Unity engine: textures with real pixels (PNG and JPG decoding handed to
// StbImageSharp, PNG encoding to StbImageWriteSharp), sprites, and audio clips with real samples.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// <summary>Pixels are kept as Unity keeps them: row 0 is the bottom row.</summary>
    public class Texture2D : Texture
    {
        Color32[] pixels;
        static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// format and mipChain are ignored, so every texture holds 32-bit RGBA pixels without
        /// mipmaps, unlike Unity, which keeps the requested format and builds mipmaps when mipChain
        /// is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    white.SetPixels(Array.ConvertAll(new Color[16], c => Color.white));
                }
                return white;
            }
        }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            width = image.Width;
            height = image.Height;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
                }
            var stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public Color[] GetPixels() => Array.ConvertAll(pixels, c => (Color)c);
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps or
        /// repeats them by the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors) => pixels = Array.ConvertAll(colors, c => (Color32)c);
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        /// <summary>
        /// Empty in this stub, unlike Unity, which uploads pixel changes to the GPU; here pixel
        /// writes take effect at once.
        /// </summary>
        public void Apply(bool updateMipmaps = true) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture.name };
    }

    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    /// <summary>Samples are floats in -1..1, interleaved by channel; a streamed clip asks its reader for them.</summary>
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        float[] data;
        PCMReaderCallback reader;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency == 0 ? 0 : (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => Create(name, lengthSamples, channels, frequency, stream, null);

        /// <summary>
        /// A reader passed for a clip that is not streamed is dropped here, whereas Unity calls it
        /// at once to fill the clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
            => new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
                reader = stream ? pcmreadercallback : null,
            };

        /// <summary>Reads samples from offsetSamples on, wrapping round the end as Unity does.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            int start = ((offsetSamples * channels) % data.Length + data.Length) % data.Length;
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(start + i) % data.Length];
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (data.Length == 0) return false;
            int start = ((offsetSamples * channels) % data.Length + data.Length) % data.Length;
            for (int i = 0; i < buffer.Length; i++) data[(start + i) % data.Length] = buffer[i];
            return true;
        }

        /// <summary>For the player: the next samples of a streamed clip come from its reader.</summary>
        internal void Read(float[] buffer, int offsetSamples)
        {
            if (reader != null) reader(buffer);
            else GetData(buffer, offsetSamples);
        }

        internal bool isStreamed => reader != null;
    }
}
