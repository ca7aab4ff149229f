// Stand-in for the Unity engine: decoding of audio files into AudioClips. WAV is read here; MP3 is
// handed to NLayer.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    internal static class AudioDecoder
    {
        internal static AudioClip Decode(byte[] bytes, AudioType type, string name)
        {
            try
            {
                // Every type other than MPEG is read as WAV, so an Ogg Vorbis or other non-WAV
                // file gives null here, where Unity would decode it; a file that fails to parse
                // also gives null.
                return type == AudioType.MPEG ? Mp3(bytes, name) : Wav(bytes, name);
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is InvalidDataException || e is IndexOutOfRangeException)
            {
                return null;
            }
        }

        static AudioClip Wav(byte[] b, string name)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0, format = 0;
            for (int pos = 12; pos + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int start = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(b, start);
                    channels = BitConverter.ToInt16(b, start + 2);
                    rate = BitConverter.ToInt32(b, start + 4);
                    bits = BitConverter.ToInt16(b, start + 14);
                }
                else if (id == "data" && channels > 0)
                {
                    size = Math.Min(size, b.Length - start);
                    int bytesPer = bits / 8, count = size / bytesPer;
                    var samples = new float[count - count % channels];
                    for (int i = 0; i < samples.Length; i++)
                    {
                        int at = start + i * bytesPer;
                        samples[i] = format == 3 && bits == 32 ? BitConverter.ToSingle(b, at)
                            : bits == 8 ? (b[at] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(b, at) / 32768f
                            : bits == 24 ? ((b[at] | b[at + 1] << 8 | (sbyte)b[at + 2] << 16) / 8388608f)
                            : BitConverter.ToInt32(b, at) / 2147483648f;
                    }
                    AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = start + size + (size & 1);
            }
            return null;
        }

        static AudioClip Mp3(byte[] bytes, string name)
        {
            using (var mp3 = new NLayer.MpegFile(new MemoryStream(bytes)))
            {
                var all = new System.Collections.Generic.List<float>();
                var buffer = new float[8192];
                int n;
                while ((n = mp3.ReadSamples(buffer, 0, buffer.Length)) > 0)
                    for (int i = 0; i < n; i++) all.Add(buffer[i]);
                if (all.Count == 0 || mp3.Channels == 0) return null;
                AudioClip clip = AudioClip.Create(name, all.Count / mp3.Channels, mp3.Channels, mp3.SampleRate, false);
                clip.SetData(all.ToArray(), 0);
                return clip;
            }
        }
    }
}
