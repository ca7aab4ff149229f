// Part of the stand-in for the Unity engine: the web camera (frames from an image file named by a
// setting, or a test pattern), user authorization, and the mouse buttons the host's part presses.
using System;
using System.IO;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// A camera that plays the image file named by imageFile (or the WEBCAM_IMAGE environment
    /// variable), or without one a test pattern whose blue part changes with each frame. As in
    /// Unity, it reports a 16 x 16 placeholder until its first frame, in the frame after Play.
    /// </summary>
    public class WebCamTexture : Texture
    {
        /// <summary>Set by the host: the cameras present.</summary>
        public static string[] deviceNames = { "Stand-in Camera" };
        /// <summary>Set by the host: the picture the cameras see.</summary>
        public static string imageFile = Environment.GetEnvironmentVariable("WEBCAM_IMAGE");

        Color[] image;
        int played = int.MaxValue;

        public static WebCamDevice[] devices => Array.ConvertAll(deviceNames, n => new WebCamDevice { name = n });
        public string deviceName { get; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame => isPlaying && Time.frameCount > played;
        public override int width => didUpdateThisFrame ? base.width : 16;
        public override int height => didUpdateThisFrame ? base.height : 16;

        public WebCamTexture() : this(deviceNames.Length > 0 ? deviceNames[0] : "") { }
        public WebCamTexture(string deviceName)
        {
            this.deviceName = deviceName;
            width = height = 16;
        }

        public void Play()
        {
            if (Array.IndexOf(deviceNames, deviceName) < 0)
            {
                Debug.LogError("Cannot find camera " + deviceName);
                return;
            }
            image = null;
            var t = new Texture2D(2, 2);
            if (string.IsNullOrEmpty(imageFile)) { width = 64; height = 48; }
            else if (File.Exists(imageFile) && t.LoadImage(File.ReadAllBytes(imageFile))) { image = t.GetPixels(); width = t.width; height = t.height; }
            else { Debug.LogError("Cannot read camera image " + imageFile); return; }
            isPlaying = true;
            played = Time.frameCount;
        }

        public void Stop() => isPlaying = false;

        public Color[] GetPixels()
        {
            if (image != null && didUpdateThisFrame) return (Color[])image.Clone();
            var pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = new Color((float)x / (width - 1), (float)y / (height - 1), Time.frameCount % 60 / 59f);
            return pixels;
        }
    }

    [Flags]
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static partial class Application
    {
        /// <summary>Set by the host: what the user has allowed; a request is granted.</summary>
        public static UserAuthorization userAuthorization = UserAuthorization.WebCam | UserAuthorization.Microphone;

        public static bool HasUserAuthorization(UserAuthorization mode) => (userAuthorization & mode) == mode;

        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            userAuthorization |= mode;
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }

    public static class Input
    {
        static readonly int[] upFrame = { -1, -1, -1 };

        /// <summary>For the host: the button comes up in the next frame.</summary>
        public static void ReleaseMouseButton(int button) => upFrame[button] = Time.frameCount + 1;

        public static bool GetMouseButtonUp(int button) => upFrame[button] == Time.frameCount;
    }
}
