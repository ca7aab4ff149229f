using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for a test: a new scene (objects, Time, logs) and a new temp root for the
/// player's folders for each test, objects made with their components, and a probe that records
/// what its persistent listeners receive.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> logs = new List<string>();
    protected readonly string root = Directory.CreateTempSubdirectory("wmh-test-").FullName;
    readonly string oldRoot = Application.rootPath;
    readonly Application.LogCallback onLog;

    protected SceneTest()
    {
        Application.rootPath = root;
        EngineLoop.Clear();
        Resources.Clear();
        onLog = (condition, stack, type) => { lock (logs) logs.Add(type + ": " + condition); };
        Application.logMessageReceived += onLog;
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= onLog;
        EngineLoop.Clear();
        Application.rootPath = oldRoot;
        Directory.Delete(root, true);
    }

    protected static T Make<T>(string name = null, Transform parent = null) where T : Component
    {
        var g = new GameObject(name ?? typeof(T).Name);
        if (parent != null) g.transform.SetParent(parent, false);
        return typeof(T) == typeof(Transform) ? (T)(Component)g.transform : g.AddComponent<T>();
    }

    /// <summary>Runs the action as on a machine whose locale writes decimals with a comma.</summary>
    protected static void OnCommaDecimalLocale(Action run)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { run(); }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    protected bool Logged(string part)
    {
        lock (logs) return logs.Exists(l => l.Contains(part));
    }
}

/// <summary>
/// A scene with the stand-in services on a free port, started and stopped off the frame loop's
/// context (awaits inside would wait for a frame); the stop drops sockets a component left open.
/// </summary>
public abstract class ServicesTest : SceneTest
{
    protected readonly WebApplication server = Services.StandInServices.Start(0);

    public override void Dispose()
    {
        base.Dispose();
        Task.Run(() => server.StopAsync(new CancellationTokenSource(100).Token)).Wait();
    }

    protected string Url(string path) => server.Urls.First() + path;
}

/// <summary>Receives values from persistent calls and SendMessage and keeps them in order.</summary>
public class Probe : MonoBehaviour
{
    public readonly List<object> got = new List<object>();

    public void OnVoid() => got.Add("void");
    public void OnBool(bool v) => got.Add(v);
    public void OnInt(int v) => got.Add(v);
    public void OnFloat(float v) => got.Add(v);
    public void OnString(string v) => got.Add(v);
    public void OnObject(UnityEngine.Object v) => got.Add(v);

    public static Probe On(UnityEvent e, string method, string name = "probe")
    {
        var p = new GameObject(name).AddComponent<Probe>();
        p.Listen(e, method);
        return p;
    }

    public void Listen(UnityEvent e, string method)
    {
        switch (method)
        {
            case "OnBool": UnityEventTools.AddBoolPersistentListener(e, OnBool, false); break;
            case "OnInt": UnityEventTools.AddIntPersistentListener(e, OnInt, 0); break;
            case "OnFloat": UnityEventTools.AddFloatPersistentListener(e, OnFloat, 0); break;
            case "OnString": UnityEventTools.AddStringPersistentListener(e, OnString, ""); break;
            default: UnityEventTools.AddVoidPersistentListener(e, OnVoid); break;
        }
    }
}
