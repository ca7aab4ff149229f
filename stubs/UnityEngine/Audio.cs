// Part of the stand-in for the Unity engine: the audio source, playing its clip at the real clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Plays its clip in real time: time runs with the clock from Play and playing ends with the
    /// clip. While it plays, the audio thread takes the samples that fall due from the clip (from
    /// the reader of a streamed clip); GetOutputData gives the latest of them.
    /// </summary>
    public class AudioSource : Behaviour
    {
        readonly Stopwatch clock = new Stopwatch(); // runs while playing and not paused
        AudioClip current;
        double position; // seconds played before the clock last started
        bool playing; // from Play to Stop or the clip's end, paused or not
        int pulled; // samples taken from the clip so far
        float[] output = new float[0];
        Action pump;

        public bool mute, playOnAwake = true, ignoreListenerVolume;
        public float volume = 1;

        public AudioClip clip
        {
            get => current;
            set { Stop(); current = value; }
        }

        public float time { get { lock (clock) return playing ? (float)Elapsed : 0; } }

        public bool isPlaying { get { lock (clock) return playing && clock.IsRunning && Elapsed < current.length; } }

        double Elapsed => position + clock.Elapsed.TotalSeconds;

        /// <summary>Plays the clip from its start, or on from where Pause left it.</summary>
        public void Play()
        {
            if (current == null || !isActiveAndEnabled) return;
            lock (clock)
            {
                if (!playing || clock.IsRunning) { position = 0; pulled = 0; }
                playing = true;
                clock.Restart();
                if (pump == null) AudioThread.Add(pump = Pump);
            }
        }

        public void Pause()
        {
            lock (clock)
            {
                if (!clock.IsRunning) return;
                position = Elapsed;
                clock.Reset();
            }
        }

        public void Stop()
        {
            lock (clock)
            {
                playing = false;
                position = 0;
                pulled = 0;
                clock.Reset();
                output = new float[0];
                AudioThread.Remove(pump);
                pump = null;
            }
        }

        /// <summary>The latest samples played on the channel, the newest last; silence when none play.</summary>
        public void GetOutputData(float[] samples, int channel)
        {
            lock (clock)
            {
                int channels = current?.channels ?? 1, frames = output.Length / channels;
                for (int i = 0; i < samples.Length; i++)
                {
                    int f = frames - samples.Length + i;
                    samples[i] = f >= 0 && clock.IsRunning && !mute ? output[f * channels + channel] * volume : 0;
                }
            }
        }

        void Pump()
        {
            lock (clock)
            {
                if (!clock.IsRunning) return;
                int due = Math.Min((int)(Elapsed * current.frequency), current.samples);
                if (due > pulled)
                {
                    output = new float[(due - pulled) * current.channels];
                    current.Read(output, pulled);
                    pulled = due;
                }
                if (pulled >= current.samples) Stop();
            }
        }

        void OnDisable() => Stop();
    }

    /// <summary>Unity's audio thread: runs its jobs every 10 ms on a thread of its own.</summary>
    internal static class AudioThread
    {
        static readonly List<Action> jobs = new List<Action>();
        static Thread thread;

        internal static void Add(Action job)
        {
            lock (jobs)
            {
                jobs.Add(job);
                if (thread != null) return;
                thread = new Thread(Run) { IsBackground = true, Name = "Audio" };
                thread.Start();
            }
        }

        internal static void Remove(Action job)
        {
            lock (jobs) jobs.Remove(job);
        }

        static void Run()
        {
            while (true)
            {
                Action[] now;
                lock (jobs) now = jobs.ToArray();
                foreach (Action job in now)
                {
                    try { job(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                Thread.Sleep(10);
            }
        }
    }
}
