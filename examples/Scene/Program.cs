using System;
using System.IO;
using UnityEditor.Events;
using UnityEngine;
using Wormhole;

/// <summary>
/// The host's part for the project's Unity code, as Unity would do it from a scene: starts the
/// engine stand-in, creates an LLM voice app's objects and components, sets their Inspector
/// fields, wires their UnityEvents as persistent calls, and runs frames until the work is done or
/// nothing was started.
///
/// A question goes to WmhQStringToAStringStreamByAli; its growing answer is shown by
/// DispStringIntFloatToTextComponent on a TextMesh (printed when it changes), and the whole answer
/// is spoken by WmhStringToSoundStreamByAliCosy, whose WAV is saved.
///
/// Usage: dotnet run --project examples/Scene -- http://127.0.0.1:5080 "your question"
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: Scene <stand-in services address, e.g. http://127.0.0.1:5080> [question]");
            return 2;
        }
        string services = args[0].TrimEnd('/');
        string question = string.Join(" ", args, 1, args.Length - 1);
        Application.rootPath = Path.Combine(Directory.GetCurrentDirectory(), "SceneData");

        DateTime startTime = DateTime.UtcNow;
        EngineLoop.Clear();
        var chat = new GameObject("Chat").AddComponent<WmhQStringToAStringStreamByAli>();
        JsonUtility.FromJsonOverwrite("{\"url\":\"" + services + "/chat/completions\",\"apiKey\":\"sk-example\",\"model\":\"qwen-plus\"}", chat);

        var answer = new GameObject("Answer");
        TextMesh textMesh = answer.AddComponent<TextMesh>();
        var display = answer.AddComponent<DispStringIntFloatToTextComponent>();
        display.targetTextMesh = textMesh;

        var voiceObject = new GameObject("Voice");
        AudioSource speaker = voiceObject.AddComponent<AudioSource>();
        var voice = voiceObject.AddComponent<WmhStringToSoundStreamByAliCosy>();
        JsonUtility.FromJsonOverwrite("{\"url\":\"" + services.Replace("http", "ws") + "/tts\",\"apiKey\":\"sk-example\",\"workspace\":\"ws-example\",\"model\":\"cosyvoice-v1\",\"voiceRecord\":true}", voice);
        voice.playingAudioSource = speaker;

        UnityEventTools.AddStringPersistentListener(chat.drivingEventAllways, display.ShowString, "");
        UnityEventTools.AddStringPersistentListener(chat.drivingEventByLastDatum, voice.StartTransData, "");

        bool started = false, spoken = false;
        chat.startingEvent.AddListener(() => started = true);
        voice.drivingEventByFirstDatum.AddListener(() => Console.WriteLine("[Voice] speaking"));
        voice.endingEvent.AddListener(() => spoken = true);

        EngineLoop.Frame();
        chat.gameObject.SendMessage("StartTransData", question);
        string shown = "";
        bool done = EngineLoop.RunUntil(() =>
        {
            if (textMesh.text != shown)
            {
                shown = textMesh.text;
                Console.WriteLine("[TextMesh] " + shown);
            }
            return !started || spoken;
        }, 120);
        if (!started)
        {
            Console.WriteLine("Nothing was started.");
            return 1;
        }
        string records = Path.Combine(Application.persistentDataPath, "TFWormholeStringToVoice");
        if (Directory.Exists(records))
            foreach (string wav in Directory.GetFiles(records, "*.wav"))
                if (File.GetLastWriteTimeUtc(wav) >= startTime)
                    Console.WriteLine("[Voice] saved " + wav + " (" + new FileInfo(wav).Length + " bytes)");
        Console.WriteLine(done ? "Done." : "Timed out.");
        return done ? 0 : 1;
    }
}
