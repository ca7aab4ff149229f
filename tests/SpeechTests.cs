/*
 * Drives the speech components and the WebsocketDataPort against local WebSocket endpoints, and
 * compares their audio and events with speech that espeak-ng makes for the same text. Each
 * component is built from JSON settings whose url points at the test server's /tts or /asr path,
 * or at a path that has no endpoint. The tests then pump the engine with EngineLoop until a
 * condition holds or a timeout in seconds runs out. Expected audio is raw 16-bit mono PCM at 22050
 * Hz taken from espeak-ng's WAV output. The saved recordings are read back from folders under
 * Application.persistentDataPath. Log lines, the Microphone's wavFile and the server's lifetime
 * are state shared between a test and the code it drives, and Dispose resets the microphone's
 * wavFile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;
using Xunit;

/// <summary>Text to speech and microphone to text against the stand-in speech servers (espeak-ng, pocketsphinx).</summary>
public class SpeechTests : ServicesTest
{
    public override void Dispose()
    {
        // The base class disposes first. Clearing wavFile afterwards means the next test's
        // microphone starts without the speech file that an earlier test wrote.
        base.Dispose();
        Microphone.wavFile = null;
    }

    /// <summary>
    /// Turns the server's http base URL into a ws URL and appends the path, then adds fixed key,
    /// workspace and model values. Any extra fields in more must begin with a comma, as in
    /// ",\"voiceRecord\":true", because they are pasted straight before the closing brace.
    /// </summary>
    string Settings(string path, string more = "")
        => "{\"url\":\"" + server.Urls.First().Replace("http:", "ws:") + path + "\",\"apiKey\":\"k\",\"workspace\":\"w\",\"model\":\"m\"" + more + "}";

    static T Built<T>(string json) where T : Component => (T)Built(typeof(T), json);

    /// <summary>
    /// The GameObject stays inactive while the component is added and overwritten from JSON, so
    /// Unity defers Awake and OnEnable until SetActive(true). They then run with the settings
    /// already in place, and the port can connect with the right url.
    /// </summary>
    static Component Built(Type type, string json)
    {
        var g = new GameObject(type.Name);
        g.SetActive(false);
        Component c = g.AddComponent(type);
        JsonUtility.FromJsonOverwrite(json, c);
        g.SetActive(true);
        return c;
    }

    /// <summary>
    /// Registers the probe's OnObject as a persistent listener of e, so a test can assert on the
    /// objects the probe records in got.
    /// </summary>
    static Probe Objects(UnityEvent e, string name)
    {
        Probe p = Make<Probe>(name);
        UnityEventTools.AddObjectPersistentListener<UnityEngine.Object>(e, p.OnObject, null);
        return p;
    }

    /// <summary>espeak-ng's speech as the stand-in makes it: a WAV file of s16le mono 22050 Hz.</summary>
    static byte[] Espeak(string text)
    {
        // Both pipes are redirected: the text goes in on standard input and the WAV comes back on
        // standard output. The byte-for-byte assertions depend on these voice, amplitude, speed
        // and pitch options producing the same samples the components save.
        var psi = new ProcessStartInfo("espeak-ng") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string a in new[] { "--stdout", "-v", "en-us", "-a", "100", "-s", "175", "-p", "50" }) psi.ArgumentList.Add(a);
        using Process p = Process.Start(psi);
        p.StandardInput.Write(text);
        // Closing stdin marks the end of the text; without it espeak-ng keeps waiting for more
        // input and stdout never ends.
        p.StandardInput.Close();
        var wav = new MemoryStream();
        // All of stdout is copied before WaitForExit. If the process were awaited first, a full
        // output pipe could block it forever.
        p.StandardOutput.BaseStream.CopyTo(wav);
        p.WaitForExit();
        return wav.ToArray();
    }

    /// <summary>
    /// Drops the 44-byte canonical RIFF header and leaves the raw s16le samples. At 2 bytes per
    /// sample, 88200 bytes are 44100 samples, which is 2 s at 22050 Hz.
    /// </summary>
    static byte[] Pcm(string text) => Espeak(text).Skip(44).ToArray();

    /// <summary>The data of the one WAV file saved in the folder.</summary>
    static byte[] Saved(string dir) => File.ReadAllBytes(Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, dir)))).Skip(44).ToArray();

    /// <summary>
    /// Returns the peak absolute value of the last 256 output samples on channel 0. Tests read a
    /// value above 0.1 as audible speech and not silence.
    /// </summary>
    static float Loudness(AudioSource source)
    {
        var samples = new float[256];
        source.GetOutputData(samples, 0);
        return samples.Max(Math.Abs);
    }

    [Fact]
    public void PortConnectsWithItsHeadersSendsReceivesAndCloses()
    {
        var port = Make<WebsocketDataPort>();
        // The Authorization header must reach the server; the test without a key shows the
        // connection is refused otherwise.
        port.InitializePort(server.Urls.First().Replace("http:", "ws:") + "/asr", new Dictionary<string, string> { ["Authorization"] = "bearer k" });
        Assert.True(EngineLoop.RunUntil(() => port.IsOpen, 5));
        var run = new RunTaskInstruction();
        var done = new List<string>();
        byte[] started = null;
        port.StartCoroutine(port.SendText(JsonUtility.ToJson(run), done.Add));
        // With loop set to false this receiver stops after one message. That message should be the
        // server's task-started reply to the run instruction.
        port.StartCoroutine(port.ReceiveBytes(b => started = b, loop: false, chunkSize: 16));
        Assert.True(EngineLoop.RunUntil(() => started != null, 5));
        Assert.Contains("\"task-started\"", Encoding.UTF8.GetString(started));
        port.StartCoroutine(port.SendBytes(new byte[3200], done.Add));
        var finish = new FinishTaskInstruction();
        // The finish instruction reuses the run instruction's task id, so it ends the same task.
        finish.header.task_id = run.header.task_id;
        port.StartCoroutine(port.SendText(JsonUtility.ToJson(finish), done.Add));
        var texts = new List<string>();
        port.StartCoroutine(port.ReceiveString(texts.Add, chunkSize: 16));
        Assert.True(EngineLoop.RunUntil(() => texts.Count > 0, 10));
        Assert.Contains("\"task-finished\"", Assert.Single(texts));
        // Two SendText calls and one SendBytes call each add one entry to done on success, so 3
        // means every send completed.
        Assert.Equal(3, done.Count);
        // After ClearTask the string loop hears nothing more, not even a new task's reply.
        port.ClearTask();
        // A fresh task would get its own reply. Only one text in texts shows that ClearTask ended
        // the running string receiver.
        port.StartCoroutine(port.SendText(JsonUtility.ToJson(new RunTaskInstruction())));
        EngineLoop.Run(1);
        Assert.Single(texts);
        port.ClosePort();
        Assert.False(port.IsOpen);
    }

    [Fact]
    public void PortReceivesOnTheNewestLoopOnlyAndEndsItWhenTheConnectionDrops()
    {
        var port = Make<WebsocketDataPort>();
        port.InitializePort(server.Urls.First().Replace("http:", "ws:") + "/tts", new Dictionary<string, string> { ["Authorization"] = "bearer k" });
        Assert.True(EngineLoop.RunUntil(() => port.IsOpen, 5));
        var older = new List<byte[]>();
        var newer = new List<byte[]>();
        var failed = new List<string>();
        port.StartCoroutine(port.ReceiveBytes(older.Add));
        var run = new RunTaskInstructionForTTS();
        run.payload.input.text = "Hello world, this is a test of speech.";
        port.StartCoroutine(port.SendText(JsonUtility.ToJson(run)));
        Assert.True(EngineLoop.RunUntil(() => older.Count > 0, 5));
        // Starting a second receiver takes over the socket: the older list stays at its single
        // message while the newer one collects every later message, up to task-finished.
        port.StartCoroutine(port.ReceiveBytes(newer.Add, failed.Add));
        Assert.True(EngineLoop.RunUntil(() => newer.Any(b => Encoding.UTF8.GetString(b).Contains("task-finished")), 10));
        Assert.Single(older);
        // Stopping the server with a 100 ms cancellation drops the connection. The newest receiver
        // then reports the failure through its error callback.
        Task.Run(() => server.StopAsync(new CancellationTokenSource(100).Token)).Wait();
        EngineLoop.Run(0.5f);
        Assert.StartsWith("Error receiving message", Assert.Single(failed));
    }

    [Fact]
    public void PortWithoutTheKeyIsRefusedAndSendsNothing()
    {
        var port = Make<WebsocketDataPort>();
        port.InitializePort(server.Urls.First().Replace("http:", "ws:") + "/tts", new Dictionary<string, string>());
        // Without the Authorization header the connection fails and is only logged. The port never
        // opens, so the following send calls its failure callback with the port's not-open
        // message.
        Assert.True(EngineLoop.RunUntil(() => Logged("WebSocket connection failed"), 5));
        string failed = null;
        port.StartCoroutine(port.SendText("{}", null, f => failed = f));
        Assert.False(port.IsOpen);
        Assert.Equal("WebSocket不存在或没有开启", failed);
    }

    [Fact]
    public void StringToSoundPlaysTheWholeSpeechFiresItsEventsAndSavesIt()
    {
        const string text = "Hello world, this is a test of speech.";
        // voiceRecord set to true makes the component save the received speech under
        // TFWormholeRealVoice, which Saved reads back.
        var tts = Built<WmhStringToSoundByAli>(Settings("/tts", ",\"voiceRecord\":true"));
        Probe first = Probe.On(tts.drivingEventByFirstDatum, "OnVoid", "first");
        Probe all = Objects(tts.drivingEventAllways, "all");
        Assert.True(EngineLoop.RunUntil(() => tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        tts.SendMessage("StartTransData", text);
        float from = -1, to = -1, loudest = 0;
        AudioClip played = null;
        // Each frame while the source plays, the loop records the first and latest play time, the
        // clip and the loudest peak. It returns once playback has started and then stopped.
        EngineLoop.RunUntil(() =>
        {
            if (tts.playingAudioSource.isPlaying)
            {
                if (from < 0) from = Time.time;
                to = Time.time;
                played = tts.playingAudioSource.clip;
                loudest = Math.Max(loudest, Loudness(tts.playingAudioSource));
            }
            return from >= 0 && !tts.playingAudioSource.isPlaying;
        }, 10);
        byte[] speech = Pcm(text);
        Assert.Equal(speech, Saved("TFWormholeRealVoice"));
        // Playback must last at least the speech's length less 0.1 s. For example, 66150 bytes are
        // 33075 samples, which is 1.5 s at 22050 Hz, so at least 1.4 s of play is required.
        Assert.True(to - from >= speech.Length / 2 / 22050f - 0.1f, $"played {to - from} s");
        Assert.True(loudest > 0.1f);
        Assert.Equal("void", Assert.Single(first.got));
        // The clip handed to drivingEventAllways is the same object the source played, and it is
        // handed over once for the whole text.
        Assert.Same(played, Assert.Single(all.got));
        Assert.False(tts.GetComponent<WebsocketDataPort>().IsOpen);
        // The port is closed after the first request, yet a second request still plays. So a new
        // request reopens the connection.
        tts.SendMessage("StartTransData", "Again.");
        Assert.True(EngineLoop.RunUntil(() => tts.playingAudioSource.isPlaying, 5));
    }

    /// <summary>A listener of the clip that ends the transfer stops the playback (the drive no longer sets transferring again).</summary>
    [Fact]
    public void StringToSoundStopsWhenAListenerOfItsClipEndsIt()
    {
        var tts = Built<WmhStringToSoundByAli>(Settings("/tts"));
        Probe all = Objects(tts.drivingEventAllways, "all");
        // Ending the transfer from inside the clip's own event must stop playback that has only
        // just begun. Within 0.3 s the source is expected to be silent.
        UnityEventTools.AddVoidPersistentListener(tts.drivingEventAllways, tts.EndTransData);
        Assert.True(EngineLoop.RunUntil(() => tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        tts.SendMessage("StartTransData", "Hello world, this is a test of speech.");
        Assert.True(EngineLoop.RunUntil(() => all.got.Count > 0, 5));
        EngineLoop.Run(0.3f);
        Assert.False(tts.playingAudioSource.isPlaying);
    }

    [Fact]
    public void StringToSoundStopsAndClosesOnTaskFailed()
    {
        var tts = Built<WmhStringToSoundByAli>(Settings("/tts"));
        Probe all = Objects(tts.drivingEventAllways, "all");
        Assert.True(EngineLoop.RunUntil(() => tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        // A text of a single space leads the server to answer with task-failed, which the
        // component logs.
        tts.SendMessage("StartTransData", " ");
        Assert.True(EngineLoop.RunUntil(() => Logged("task-failed事件"), 5));
        EngineLoop.Run(0.2f);
        Assert.False(tts.GetComponent<WebsocketDataPort>().IsOpen || tts.playingAudioSource.isPlaying);
        Assert.Empty(all.got);
        tts.SendMessage("StartTransData", "Again.");
        // The second request must not log the 锁定状态 text, which shows the failed task left the
        // component free to start again.
        Assert.False(Logged("锁定状态"));
    }

    [Theory]
    [InlineData(typeof(WmhMicrophoneToStringByAli), "/tts")]
    [InlineData(typeof(WmhStringToSoundStreamByAliCosy), "/asr")]
    public void SpeechSentToTheOtherServiceEndsOnItsTaskFailedAndIsFreeAgain(Type type, string path)
    {
        // Each component is pointed at the path of the other service. The mismatched requests get
        // task-failed, and the component must still raise endingEvent and close its port.
        var c = Built(type, Settings(path));
        Probe ended = Probe.On(((WormHoleBase)c).endingEvent, "OnVoid", "ended");
        Assert.True(EngineLoop.RunUntil(() => c.GetComponent<WebsocketDataPort>().IsOpen, 5));
        c.SendMessage("StartTransData", "Hello.");
        Assert.True(EngineLoop.RunUntil(() => ended.got.Count > 0, 5));
        Assert.False(c.GetComponent<WebsocketDataPort>().IsOpen);
        c.SendMessage("StartTransData", "Hello.");
        Assert.False(Logged("锁定状态"));
    }

    [Fact]
    public void SpeechEndsAndIsFreeAgainWhenItsSocketNeverOpensOrNoAudioComes()
    {
        // Three components point at a path with no endpoint, so their sockets never open. The
        // fourth streams a single space to the real /tts path and so gets no audio back.
        var all = new[] { typeof(WmhStringToSoundByAli), typeof(WmhStringToSoundStreamByAliCosy), typeof(WmhMicrophoneToStringByAli) }.Select(t => Built(t, Settings("/nowhere")))
            .Append(Built(typeof(WmhStringToSoundStreamByAliCosy), Settings("/tts"))).ToArray();
        var ended = all.Select(c => Probe.On(((WormHoleBase)c).endingEvent, "OnVoid", "ended")).ToArray();
        // One frame lets the components run their start-up, so their ports attempt to connect,
        // before any request is sent.
        EngineLoop.Frame();
        foreach (Component c in all) c.SendMessage("StartTransData", " ");
        // Every component must raise endingEvent exactly once within 15 s, whichever way it
        // failed.
        Assert.True(EngineLoop.RunUntil(() => ended.All(p => p.got.Count == 1), 15));
        foreach (Component c in all) c.SendMessage("StartTransData", "Hello.");
        Assert.False(Logged("锁定状态"));
    }

    [Fact]
    public void StreamSendsRunContinueAndFinishPlaysAsItStreamsAndSavesOnInterrupt()
    {
        var tts = Built<WmhStringToSoundStreamByAliCosy>(Settings("/tts", ",\"voiceRecord\":true"));
        Probe first = Probe.On(tts.drivingEventByFirstDatum, "OnVoid", "first");
        Probe all = Objects(tts.drivingEventAllways, "all");
        Assert.True(EngineLoop.RunUntil(() => tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        // The three texts go out at separate times to build one streamed task: the first two are
        // 0.3 s apart and the third is sent only once playback has started.
        tts.SendMessage("StartTransData", "Hello world. ");
        EngineLoop.Run(0.3f);
        tts.SendMessage("StartTransData", "This is streamed speech. ");
        Assert.True(EngineLoop.RunUntil(() => tts.playingAudioSource.isPlaying, 5));
        tts.SendMessage("StartTransData", "And more words.");
        bool heardBeforeMore = false;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            // This stays true once loud audio is heard before the third text is logged as sent. It
            // shows playback runs while the task is still taking text.
            heardBeforeMore |= !Logged("文本发送成功.And more words.") && Loudness(tts.playingAudioSource) > 0.1f;
            return Logged("文本发送成功.And more words.");
        }, 6));
        // logs is locked while counting because other code appends to it under the same lock.
        int Count(string part) { lock (logs) return logs.Count(l => l.Contains(part)); }
        // The interrupt comes once every text's audio is in: a result-generated for each text sent.
        Assert.True(EngineLoop.RunUntil(() => Count("ReceiveResult Received") > Count("文本发送成功."), 5));
        Assert.True(tts.playingAudioSource.isPlaying);
        tts.SendMessage("EndTransData");
        // EndTransData stops playback at once, before any frame runs, and the port closes shortly
        // after.
        Assert.False(tts.playingAudioSource.isPlaying);
        Assert.True(EngineLoop.RunUntil(() => !tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        Assert.True(heardBeforeMore);
        Assert.True(Logged("文本结束指令发送成功"));
        Assert.False(Logged("任务失败"));
        // The saved recording must equal the first two texts synthesized as one run, followed by
        // the third text's speech.
        Assert.Equal(Pcm("Hello world. This is streamed speech. ").Concat(Pcm("And more words.")), Saved("TFWormholeStringToVoice"));
        Assert.Equal("void", Assert.Single(first.got));
        Assert.IsType<AudioClip>(Assert.Single(all.got));
    }

    [Fact]
    public void StreamEndsTwoSecondsAfterTheAudioRunsOutSavesItClosesAndPlaysAShortTextNext()
    {
        const string text = "Hello world, this is a test of streamed speech.";
        var tts = Built<WmhStringToSoundStreamByAliCosy>(Settings("/tts", ",\"voiceRecord\":true"));
        Assert.True(EngineLoop.RunUntil(() => tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        tts.SendMessage("StartTransData", text);
        Assert.True(EngineLoop.RunUntil(() => tts.playingAudioSource.isPlaying, 5));
        float start = Time.time;
        Assert.True(EngineLoop.RunUntil(() => !tts.playingAudioSource.isPlaying, 10));
        byte[] speech = Pcm(text);
        // The stream stops playing between 1.8 s and 3 s after its audio runs out. For 2 s of
        // speech, that means 3.8 s to 5 s after playback began.
        Assert.InRange(Time.time - start, speech.Length / 2 / 22050f + 1.8f, speech.Length / 2 / 22050f + 3f);
        Assert.Equal(speech, Saved("TFWormholeStringToVoice"));
        tts.SendMessage("StartTransData", "Again.");
        // The second request is logged at once, so the component takes it while the first task's
        // connection is being closed.
        Assert.True(Logged("要转语音的文本内容：Again."));
        Assert.True(EngineLoop.RunUntil(() => tts.playingAudioSource.isPlaying, 15));
        Assert.True(EngineLoop.RunUntil(() => !tts.GetComponent<WebsocketDataPort>().IsOpen, 5));
        // The greatest file name in the folder is taken as the newer recording, and it must hold
        // exactly the speech for "Again.".
        Assert.Equal(Pcm("Again."), File.ReadAllBytes(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "TFWormholeStringToVoice")).Max()).Skip(44));
        Assert.False(Logged("Aborted"));
    }

    [Fact]
    public void MicrophoneSpeechIsRecognisedAndEndsOnSilence()
    {
        // The test Microphone reads its samples from wavFile, so the component hears this
        // espeak-ng speech in place of a live microphone.
        Microphone.wavFile = Path.Combine(root, "heard.wav");
        File.WriteAllBytes(Microphone.wavFile, Espeak("hello world"));
        var asr = Built<WmhMicrophoneToStringByAli>(Settings("/asr"));
        Probe all = Probe.On(asr.drivingEventAllways, "OnString", "all");
        Probe last = Probe.On(asr.drivingEventByLastDatum, "OnString", "last");
        Probe recording = Objects(asr.drivingAudioClipEventByEndingTransData, "recording");
        Assert.True(EngineLoop.RunUntil(() => asr.GetComponent<WebsocketDataPort>().IsOpen, 5));
        asr.SendMessage("StartTransData");
        Assert.True(EngineLoop.RunUntil(() => last.got.Count > 0, 12));
        Assert.Equal("hello world", Assert.Single(last.got));
        // Interim results may repeat the same text, so only the distinct values are compared.
        Assert.Equal(new object[] { "hello world" }, all.got.Distinct());
        var clip = (AudioClip)Assert.Single(recording.got);
        Assert.Equal(16000, clip.frequency);
        // The recording is taken at 16000 Hz and must last 3.5 to 5 s. That covers the short
        // phrase plus the silence the component waits through before it ends the session.
        Assert.InRange(clip.length, 3.5f, 5f);
        Assert.False(Microphone.IsRecording(null));
        Assert.True(EngineLoop.RunUntil(() => !asr.GetComponent<WebsocketDataPort>().IsOpen, 2));
    }

    [Fact]
    public void MicrophoneEndTransDataEndsAtOnceWithTheRecordingSoFarAndSavesEachSession()
    {
        var asr = Built<WmhMicrophoneToStringByAli>(Settings("/asr", ",\"voiceRecord\":true"));
        Probe last = Probe.On(asr.drivingEventByLastDatum, "OnString", "last");
        Probe recording = Objects(asr.drivingAudioClipEventByEndingTransData, "recording");
        Assert.True(EngineLoop.RunUntil(() => asr.GetComponent<WebsocketDataPort>().IsOpen, 5));
        asr.SendMessage("StartTransData");
        // A position above 16000 samples means more than one second has been recorded at 16 kHz.
        // That matches the 1 to 1.5 s clip expected below.
        Assert.True(EngineLoop.RunUntil(() => Microphone.GetPosition(null) > 16000, 5));
        asr.SendMessage("EndTransData");
        var clip = (AudioClip)Assert.Single(recording.got);
        Assert.InRange(clip.length, 1f, 1.5f);
        var samples = new float[clip.samples];
        clip.GetData(samples, 0);
        // No wavFile is set, so every recorded sample is zero.
        Assert.All(samples, s => Assert.Equal(0, s));
        string[] wavs = null;
        Func<int, bool> saved = n => (wavs = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "TFWormholeRealVoice"))).Length == n;
        // The first session is done once the server logs task-finished and one WAV file is saved.
        // Silence yields no recognised text.
        Assert.True(EngineLoop.RunUntil(() => Logged("task-finished") && saved(1), 5));
        Assert.Empty(last.got);
        asr.SendMessage("StartTransData");
        Assert.True(EngineLoop.RunUntil(() => Microphone.GetPosition(null) > 16000, 5));
        asr.SendMessage("EndTransData");
        Assert.True(EngineLoop.RunUntil(() => saved(2) && !asr.GetComponent<WebsocketDataPort>().IsOpen, 5));
        // Each saved file holds between 3200 and 38400 data bytes after its 44-byte header. At 16
        // kHz with 2 bytes per sample, that is 0.1 s to 1.2 s of audio.
        Assert.All(wavs, w => Assert.InRange(new FileInfo(w).Length, 44 + 3200, 44 + 38400));
        // A dropped connection ends the session too, and frees the entry.
        asr.SendMessage("StartTransData");
        Assert.True(EngineLoop.RunUntil(() => Microphone.GetPosition(null) > 0, 5));
        Task.Run(() => server.StopAsync(new CancellationTokenSource(100).Token)).Wait();
        // Stopping the server must end recording within 2 s. It also hands over a third clip and
        // leaves the component free for a new session.
        Assert.True(EngineLoop.RunUntil(() => !Microphone.IsRecording(null), 2));
        Assert.Equal(3, recording.got.Count);
        asr.SendMessage("StartTransData");
        Assert.False(Logged("锁定状态"));
    }

    [Fact]
    public void SoundUtilityWavRoundTripsAndJudgesSilence()
    {
        string path = Path.Combine(root, "round.wav");
        // 800 samples of a sine with peak 0.8 exercise both signs without clipping.
        float[] samples = Enumerable.Range(0, 800).Select(i => (float)Math.Sin(i / 5.0) * 0.8f).ToArray();
        SoundUtility.SaveWav(path, samples, 8000);
        AudioClip clip = SoundUtility.ToAudioClip(File.ReadAllBytes(path));
        float[] back = Decode(clip);
        Assert.Equal((8000, 1, 800), (clip.frequency, clip.channels, clip.samples));
        // The float path matches within 1e-4. That is above the 16-bit quantisation step of about
        // 3e-5.
        Assert.All(samples.Zip(back), p => Assert.Equal(p.First, p.Second, 1e-4));
        SoundUtility.SaveWav(path, SoundUtility.ConvertFloatArrayToByteArray(samples, 16), 8000, 1, 16);
        // Converting the samples to 16-bit bytes first must decode to exactly what the float path
        // gave.
        Assert.Equal(back, Decode(SoundUtility.ToAudioClip(File.ReadAllBytes(path))));
        // The same 1600 bytes, declared as two channels, read back as 400 frames. The interleaved
        // data still equals the mono decode sample for sample.
        SoundUtility.SaveWav(path, SoundUtility.ConvertFloatArrayToByteArray(samples, 16), 8000, 2, 16);
        clip = SoundUtility.ToAudioClip(File.ReadAllBytes(path));
        var stereo = new float[800];
        clip.GetData(stereo, 0);
        Assert.Equal((2, 400), (clip.channels, clip.samples));
        Assert.Equal(back, stereo);
        SoundUtility.SaveWav(path, SoundUtility.ConvertFloatArrayToByteArray(samples, 8), 8000, 1, 8);
        // At 8 bits the step is about 1/128, or 0.0078, so a tolerance of 0.02 covers it.
        Assert.All(samples.Zip(Decode(SoundUtility.ToAudioClip(File.ReadAllBytes(path)))), p => Assert.Equal(p.First, p.Second, 0.02));
        // Scaling by 1/1000 brings the peak to 0.0008, which is judged silent against 0.002. The
        // unscaled peak of 0.8 is not.
        Assert.True(SoundUtility.IsSilent(samples.Select(s => s / 1000).ToArray(), 0.002f));
        Assert.False(SoundUtility.IsSilent(samples, 0.002f));
    }

    static float[] Decode(AudioClip clip)
    {
        var data = new float[clip.samples];
        clip.GetData(data, 0);
        return data;
    }

    [Theory]
    [InlineData(typeof(WmhStringToSoundByAli))]
    [InlineData(typeof(WmhStringToSoundStreamByAliCosy))]
    public void TextToSpeechTestModePlaysTheTipsClip(Type type)
    {
        AudioClip tips = AudioClip.Create("WmhTestModeTips", 22050, 1, 22050, false);
        Resources.Register("WmhTestModeTips", tips);
        // dynamic lets one body call the same members on either component type.
        dynamic tts = new GameObject("tts").AddComponent(type);
        Probe all = Objects(tts.drivingEventAllways, "all");
        // With no settings given, the component answers a request by playing the registered
        // WmhTestModeTips clip and hands that clip to its event.
        EngineLoop.Frame();
        ((Component)tts).SendMessage("StartTransData", "hello");
        EngineLoop.Run(0.1f);
        AudioSource source = tts.playingAudioSource;
        Assert.Same(tips, source.clip);
        Assert.True(source.isPlaying);
        Assert.Same(tips, Assert.Single(all.got));
        // A reset, or a real request once the settings are in, ends the test mode.
        tts.Reset();
        EngineLoop.Run(0.1f);
        // Settings are applied and Initialize is called after the Reset. A real request then hands
        // a second object, an AudioClip, to the event.
        tts.SetAuthInfo(Settings("/tts"));
        tts.Initialize();
        Assert.True(EngineLoop.RunUntil(() => ((Component)tts).GetComponent<WebsocketDataPort>().IsOpen, 5));
        ((Component)tts).SendMessage("StartTransData", "Hello world, this is a test of speech.");
        Assert.True(EngineLoop.RunUntil(() => all.got.Count > 1, 10));
        Assert.IsType<AudioClip>(all.got[1]);
    }

    [Fact]
    public void MicrophoneTestModeSendsItsTextAfterTwoSeconds()
    {
        var asr = Make<WmhMicrophoneToStringByAli>();
        Probe last = Probe.On(asr.drivingEventByLastDatum, "OnString", "last");
        EngineLoop.Frame();
        asr.SendMessage("StartTransData");
        // Nothing may arrive in the first 1.8 s, and the test-mode text must arrive within the
        // next second, so it comes at about 2 s.
        EngineLoop.Run(1.8f);
        Assert.Empty(last.got);
        Assert.True(EngineLoop.RunUntil(() => last.got.Count > 0, 1));
        Assert.StartsWith("当前为测试模式", (string)Assert.Single(last.got));
        // A real session once the settings are in ends the test mode: its text comes when it ends.
        Microphone.wavFile = Path.Combine(root, "heard.wav");
        File.WriteAllBytes(Microphone.wavFile, Espeak("hello world"));
        asr.SetAuthInfo(Settings("/asr"));
        asr.Initialize();
        Assert.True(EngineLoop.RunUntil(() => asr.GetComponent<WebsocketDataPort>().IsOpen, 5));
        asr.SendMessage("StartTransData");
        // The real session's recognised text is the second value on drivingEventByLastDatum. The
        // microphone has stopped by the time it arrives.
        Assert.True(EngineLoop.RunUntil(() => last.got.Count > 1, 12));
        Assert.Equal("hello world", last.got[1]);
        Assert.False(Microphone.IsRecording(null));
    }
}
