// Part of the stand-in for the Unity engine: the microphone, hearing a WAV file named by a setting.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Microphones that hear the WAV file named by wavFile (or the MICROPHONE_WAV environment
    /// variable) from the moment recording starts, and silence after it; silence throughout
    /// without one. The recording clip (mono) fills at the real clock on the audio thread.
    /// </summary>
    public static class Microphone
    {
        /// <summary>Set by the host: the microphones present.</summary>
        public static string[] deviceNames = { "Stand-in Microphone" };
        /// <summary>Set by the host: the sound the microphones hear.</summary>
        public static string wavFile = Environment.GetEnvironmentVariable("MICROPHONE_WAV");

        static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();

        public static string[] devices => (string[])deviceNames.Clone();

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            string name = Device(deviceName);
            if (name == null)
            {
                Debug.LogError("Cannot find microphone " + deviceName);
                return null;
            }
            End(name);
            float[] sound = new float[0];
            if (!string.IsNullOrEmpty(wavFile))
            {
                AudioClip heard = File.Exists(wavFile) ? AudioDecoder.Decode(File.ReadAllBytes(wavFile), AudioType.WAV, "heard") : null;
                if (heard == null)
                {
                    Debug.LogError("Cannot read microphone sound " + wavFile);
                    return null;
                }
                sound = Resample(heard, frequency);
            }
            var r = new Recording { clip = AudioClip.Create(name, lengthSec * frequency, 1, frequency, false), sound = sound, loop = loop };
            lock (recordings) recordings[name] = r;
            AudioThread.Add(r.Fill);
            return r.clip;
        }

        public static void End(string deviceName)
        {
            Recording r = Find(deviceName);
            if (r == null) return;
            AudioThread.Remove(r.Fill);
            lock (recordings) recordings.Remove(Device(deviceName));
        }

        public static bool IsRecording(string deviceName) => Find(deviceName)?.recording == true;

        /// <summary>The sample the recording will write next in its clip; 0 when not recording.</summary>
        public static int GetPosition(string deviceName)
        {
            Recording r = Find(deviceName);
            if (r == null) return 0;
            lock (r) return r.recording ? r.written % r.clip.samples : 0;
        }

        static string Device(string deviceName)
            => string.IsNullOrEmpty(deviceName) ? (deviceNames.Length > 0 ? deviceNames[0] : null)
            : Array.IndexOf(deviceNames, deviceName) >= 0 ? deviceName : null;

        /// <summary>The device's recording, written up to now.</summary>
        static Recording Find(string deviceName)
        {
            string name = Device(deviceName);
            Recording r = null;
            lock (recordings) if (name != null) recordings.TryGetValue(name, out r);
            r?.Fill();
            return r;
        }

        /// <summary>The first channel of the clip at the given rate, by linear interpolation.</summary>
        static float[] Resample(AudioClip heard, int frequency)
        {
            var all = new float[heard.samples * heard.channels];
            heard.GetData(all, 0);
            var mono = new float[(long)heard.samples * frequency / heard.frequency];
            for (int i = 0; i < mono.Length; i++)
            {
                double x = (double)i * heard.frequency / frequency;
                int j = (int)x, k = Math.Min(j + 1, heard.samples - 1);
                mono[i] = (float)(all[j * heard.channels] + (all[k * heard.channels] - all[j * heard.channels]) * (x - j));
            }
            return mono;
        }

        sealed class Recording
        {
            internal AudioClip clip;
            internal float[] sound;
            internal bool loop, recording = true;
            internal int written;
            readonly Stopwatch clock = Stopwatch.StartNew();

            /// <summary>Writes what was heard up to now; a clip that does not loop ends the recording when full.</summary>
            internal void Fill()
            {
                lock (this)
                {
                    if (!recording) return;
                    long due = (long)(clock.Elapsed.TotalSeconds * clip.frequency);
                    if (!loop && due >= clip.samples)
                    {
                        due = clip.samples;
                        recording = false;
                    }
                    if (due <= written) return;
                    var block = new float[due - written];
                    for (int i = 0; i < block.Length; i++) block[i] = written + i < sound.Length ? sound[written + i] : 0;
                    clip.SetData(block, written % clip.samples);
                    written = (int)due;
                }
            }
        }
    }
}
