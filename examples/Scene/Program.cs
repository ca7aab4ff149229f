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

        EngineLoop.Clear();
        var chat = new GameObject("Chat").AddComponent<WmhQStringToAStringStreamByAli>();
        JsonUtility.FromJsonOverwrite("{\"url\":\"" + services + "/chat/completions\",\"apiKey\":\"sk-example\",\"model\":\"qwen-plus\"}", chat);

        var answer = new GameObject("Answer");
        TextMesh textMesh = answer.AddComponent<TextMesh>();
        var display = answer.AddComponent<DispStringIntFloatToTextComponent>();
        display.targetTextMesh = textMesh;

        UnityEventTools.AddStringPersistentListener(chat.drivingEventAllways, display.ShowString, "");

        bool started = false, answered = false;
        chat.startingEvent.AddListener(() => started = true);
        chat.drivingEventByLastDatum.AddListener(() => answered = true);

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
            return !started || answered;
        }, 60);
        if (!started)
        {
            Console.WriteLine("Nothing was started.");
            return 1;
        }
        Console.WriteLine(done ? "Done." : "Timed out.");
        return done ? 0 : 1;
    }
}
