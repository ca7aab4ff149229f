/*
 * Drives the project's serial components against a real pseudo-terminal pair. The static
 * constructor builds and routes a port shim once for the process. Each test's constructor starts
 * socat and opens the far end as the device, and Dispose tears both down before the scene. Tests
 * write raw text from the device and step the frame loop with EngineLoop, either until a condition
 * holds or for a set time. They then check what a component stored, sent to its events or set on
 * the line. Held and Stty inspect this process's open descriptors and the pty's terminal settings
 * to prove a port really opened with the asked settings and was really released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;
using Xunit;

/// <summary>
/// A serial device for each test: socat makes a pty pair, the project's code opens `port`, and the
/// test plays the device on the other end through `device`. System.IO.Ports goes through
/// stubs/ptyserial, which keeps the modem lines (DTR) a pty lacks.
/// </summary>
public abstract class SerialTest : SceneTest
{
    readonly Process socat;
    protected readonly string port;
    protected readonly SerialPort device;

    static SerialTest()
    {
        // This is the runtime's own native serial library for the current runtime identifier; the
        // shim is linked against it.
        string native = Path.Combine(AppContext.BaseDirectory, "runtimes", RuntimeInformation.RuntimeIdentifier, "native", "libSystem.IO.Ports.Native.so");
        string lib = Path.Combine(Directory.CreateTempSubdirectory("ptyserial").FullName, "libptyserial.so");
        // Compiles the shim into a temp folder; --no-as-needed keeps the dependency on the runtime
        // library recorded even if the linker sees no symbol used from it, and WaitForExit makes
        // sure the .so exists before it is loaded.
        Process.Start("gcc", $"-shared -fPIC -o {lib} {AppContext.BaseDirectory}../../../../stubs/ptyserial/ptyserial.c -Wl,--no-as-needed {native} -ldl").WaitForExit();
        // The runtime library is loaded before the shim that was linked against it.
        NativeLibrary.Load(native);
        IntPtr ports = NativeLibrary.Load(lib);
        // Once the library is loaded, the handle keeps it mapped, so the file and its folder can
        // be removed at once.
        Directory.Delete(Path.GetDirectoryName(lib), true);
        // Every import of that library name from the System.IO.Ports assembly now binds to the
        // shim; returning IntPtr.Zero for other names leaves them to the default probing.
        NativeLibrary.SetDllImportResolver(typeof(SerialPort).Assembly, (name, assembly, path) => name == "libSystem.IO.Ports.Native" ? ports : IntPtr.Zero);
    }

    protected SerialTest()
    {
        // Both pty links live inside the per-test root, so the base Dispose deletes them with that
        // folder.
        port = Path.Combine(root, "a");
        string end = Path.Combine(root, "b");
        // -d -d makes socat log notices to stderr, which the loop below waits on; raw with echo=0
        // passes bytes unchanged and does not echo them back.
        socat = Process.Start(new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={port} pty,raw,echo=0,link={end}") { RedirectStandardError = true });
        // Blocks until socat reports it is copying, after which both links exist and can be
        // opened.
        while (!socat.StandardError.ReadLine().Contains("starting data transfer loop")) { }
        // The 3 s read timeout makes Received end with a TimeoutException when a component never
        // writes, rather than hanging the run.
        device = new SerialPort(end, 9600) { ReadTimeout = 3000 };
        // xUnit does not dispose an instance whose constructor threw, so Dispose is called here to
        // kill socat and restore the scene before rethrowing.
        try { device.Open(); }
        catch { Dispose(); throw; }
    }

    public override void Dispose()
    {
        // The device and socat go first because the base Dispose deletes the root folder that
        // holds the pty links.
        device.Close();
        socat.Kill();
        socat.WaitForExit();
        base.Dispose();
    }

    protected string Received(int count)
    {
        var buffer = new byte[count];
        // Read may return fewer bytes than asked, so it loops on the remainder; for example, 5
        // bytes of "scan\n" may arrive as 3 and then 2.
        for (int n = 0; n < count;) n += device.Read(buffer, n, count - n);
        return Encoding.ASCII.GetString(buffer);
    }

    /// <summary>Whether this process holds the pty open.</summary>
    protected bool Held()
    {
        // Following links to the end gives the /dev/pts path that socat created behind the name.
        string pty = new FileInfo(port).ResolveLinkTarget(true).FullName;
        // Each entry here is a link to something this process has open, so a match means some
        // component still holds the pty.
        foreach (FileInfo fd in new DirectoryInfo("/proc/self/fd").GetFiles())
        {
            try { if (fd.ResolveLinkTarget(false)?.FullName == pty) return true; }
            catch (IOException) { } // an fd that another thread closed after the listing
        }
        return false;
    }

    /// <summary>The pty's settings as `stty -a` shows them.</summary>
    protected string Stty() => Process.Start(new ProcessStartInfo("stty", $"-F {port} -a") { RedirectStandardOutput = true }).StandardOutput.ReadToEnd();

    /// <summary>A start event with the persistent calls SetCOM(port), SetBaute(9600) and StartTransData, as a scene wires them.</summary>
    protected UnityEvent Starter(UnityAction<string> setCom, UnityAction<int> setBaute, UnityAction start)
    {
        // The calls are added in the order a scene wires them: port, then baud, then start.
        var e = new UnityEvent();
        UnityEventTools.AddStringPersistentListener(e, setCom, port);
        UnityEventTools.AddIntPersistentListener(e, setBaute, 9600);
        UnityEventTools.AddVoidPersistentListener(e, start);
        return e;
    }
}

public class SerialDataPortTests : SerialTest
{
    [Fact]
    public void ReadsWhatTheDeviceSentAndSendsToIt()
    {
        var p = Make<SerialDataPort>();
        // One frame lets the new component's start-up run before the test calls into it.
        EngineLoop.Frame();
        p.InitializePort(port, 9600, Parity.None, 8, StopBits.Two);
        p.OpenPort();
        Assert.True(p.IsOpen);
        // The leading space tells cstopb apart from -cstopb, which stty prints for one stop bit,
        // so this proves StopBits.Two reached the terminal.
        Assert.Contains(" cstopb", Stty());
        device.Write("T=21.5\r\n");
        // The line end sent after the value is expected to be absent from the latest string.
        Assert.True(EngineLoop.RunUntil(() => p.GetLatestString() == "T=21.5", 3));
        p.SendData(Encoding.ASCII.GetBytes("scan\n"));
        Assert.Equal("scan\n", Received(5));
        p.ClosePort();
        Assert.False(p.IsOpen);
        Assert.False(Held());
    }

    /// <summary>
    /// With limit 10, twelve bytes pile up before the newline, so only the text from the last line
    /// end on, "\nxyz", is kept. With no line end in sixteen bytes, nothing is cut. A limit of 0
    /// keeps everything.
    /// </summary>
    [Theory]
    [InlineData(10, "0123456789AB\nxyz", "\nxyz")]
    [InlineData(10, "0123456789ABCDEF", "0123456789ABCDEF")]
    [InlineData(0, "0123456789AB\nxyz", "0123456789AB\nxyz")]
    public void PastTheLimitTheBufferKeepsFromTheLastLineEnd(int limit, string sent, string kept)
    {
        var p = Make<SerialDataPort>();
        p.maxCountOfBytesList = limit;
        p.InitializePort(port, 9600);
        p.OpenPort();
        device.Write(sent);
        // Half a second of frames is given for the read loop to take all bytes in.
        EngineLoop.Run(0.5f);
        Assert.Equal(kept, p.GetLatestString());
    }
}

public class SerialToDataStringTests : SerialTest
{
    [Fact]
    public void DrivesTheTextBetweenHeadAndEnd()
    {
        var w = Make<WmhSerialToDataString>();
        Probe probe = Probe.On(w.drivingEventByDataString, "OnString");
        EngineLoop.Frame();
        Starter(w.SetCOM, w.SetBaute, w.StartTransData).Invoke();
        // With the component's default markers, the text between the line end and # is expected to
        // come out as ABC.
        device.Write("x\nABC#\n");
        Assert.True(EngineLoop.RunUntil(() => probe.got.Contains("ABC"), 3));
    }

    /// <summary>
    /// After each write and 0.6 s of frames, the probe's last value must be the newest complete
    /// head-to-end frame. "\nLUX=335#9#" still gives LUX=335 because "9#" has no head before it. In
    /// the last case, "a&gt;b&lt;c" holds no whole frame and drives an empty string. After the
    /// second write, the buffer "a&gt;b&lt;cd&gt;e&lt;f&gt;" ends with "&lt;f&gt;" and gives f.
    /// </summary>
    [Theory]
    [InlineData("\n", "#", new[] { "\nLUX=310#", "\nLUX=320#", "\nLUX=335#9#" }, new[] { "LUX=310", "LUX=320", "LUX=335" })]
    [InlineData("$", "*", new[] { "$WIND,12.5,NW*4A", "$WIND,13.0,N*11" }, new[] { "WIND,12.5,NW", "WIND,13.0,N" })]
    [InlineData("<", ">", new[] { "a>b<c", "d>e<f>" }, new[] { "", "f" })]
    public void CutsEachNewLastWholeFrameOrGivesEmpty(string head, string end, string[] sent, string[] frames)
    {
        var w = Make<WmhSerialToDataString>();
        w.headStr = head;
        w.endStr = end;
        // With this set, a repeated frame is not driven again, yet the first empty result still
        // reaches the probe.
        w.onlyDriveWhenResultDataStringChange = true;
        Probe probe = Probe.On(w.drivingEventByDataString, "OnString");
        EngineLoop.Frame();
        Starter(w.SetCOM, w.SetBaute, w.StartTransData).Invoke();
        for (int i = 0; i < sent.Length; i++)
        {
            device.Write(sent[i]);
            EngineLoop.Run(0.6f);
            Assert.Equal(frames[i], probe.got.Last());
        }
    }

    [Fact]
    public void StopsAtEndTransDataAndStartsAgain()
    {
        var w = Make<WmhSerialToDataString>();
        Probe probe = Probe.On(w.drivingEventByDataString, "OnString");
        EngineLoop.Frame();
        w.SetCOM(port + "x"); // a wrong name first: that port never opens, and the end frees the entry
        w.StartTransData();
        EngineLoop.Run(0.2f);
        w.EndTransData();
        UnityEvent start = Starter(w.SetCOM, w.SetBaute, w.StartTransData);
        start.Invoke();
        device.Write("x\nA#\n");
        Assert.True(EngineLoop.RunUntil(() => probe.got.Contains("A"), 3));
        probe.got.Clear();
        // The upper bound of 11 over one second is what shows that the failed first start left no
        // second read loop behind.
        EngineLoop.Run(1f);
        Assert.InRange(probe.got.Count, 1, 11); // one read loop, every 0.1 s
        w.EndTransData();
        Assert.False(Held());
        probe.got.Clear();
        EngineLoop.Run(0.3f);
        // No value may arrive after EndTransData, even while frames keep running.
        Assert.Empty(probe.got);
        start.Invoke();
        // Writing inside the condition resends "\nB#" on every check until the restarted reader
        // drives B.
        Assert.True(EngineLoop.RunUntil(() => { device.Write("\nB#"); return probe.got.Contains("B"); }, 5));
    }
}

public class ArduinoToBoolsIntsTests : SerialTest
{
    readonly WmhArduinoToBoolsInts arduino;
    readonly Probe ints;
    readonly Probe[] flags;

    public ArduinoToBoolsIntsTests()
    {
        arduino = Make<WmhArduinoToBoolsInts>();
        ints = Make<Probe>("ints");
        // Six int events all feed the one ints probe in order, so its first six values are the
        // packet's ints.
        arduino.drivingEventByInts = Enumerable.Range(0, 6).Select(i => new UnityEvent()).ToArray();
        foreach (UnityEvent e in arduino.drivingEventByInts) ints.Listen(e, "OnInt");
        // Three bool displays named D2 to D4 each get a probe.
        arduino.drivingEventByBools = Enumerable.Range(0, 3).Select(i => Make<DispBoolToEvent>("D" + (i + 2))).ToArray();
        flags = arduino.drivingEventByBools.Select(d =>
        {
            Probe p = Make<Probe>(d.name + " probe");
            // The true event records true and the false event records false, so a probe's last
            // value is its display's last state.
            UnityEventTools.AddBoolPersistentListener(d.beTrueEvent, p.OnBool, true);
            UnityEventTools.AddBoolPersistentListener(d.beFalseEvent, p.OnBool, false);
            return p;
        }).ToArray();
        EngineLoop.Frame();
        Starter(arduino.SetCOM, arduino.SetBaute, arduino.StartTransData).Invoke();
    }

    [Fact]
    public void PacketDrivesBoolDisplaysAndIntEvents()
    {
        // Group 0 carries the six ints, and group 1 carries the digits 1, 0 and 1 for D2 to D4; #
        // ends the packet.
        device.Write("0:1,2,3,4,5,1023|1:101#\n");
        Assert.True(EngineLoop.RunUntil(() => ints.got.Count >= 6, 3));
        Assert.Equal(new object[] { 1, 2, 3, 4, 5, 1023 }, ints.got.Take(6));
        Assert.Equal(new object[] { true, false, true }, flags.Select(p => p.got.Last()));
        arduino.EndTransData();
        Assert.False(Held());
    }

    /// <summary>
    /// In the first case, the third packet has no #, so the second packet is the newest whole one:
    /// the last int is 2 and the flag is true. In the second case only three ints arrive, and the
    /// expected last int is 0 rather than 7. In the third case there is no #, nothing is driven,
    /// and LastOrDefault gives null for both probes.
    /// </summary>
    [Theory]
    [InlineData("0:1,1,1,1,1,1|1:0#\n0:2,2,2,2,2,2|1:1#\n0:3,3,3", 2, true)]
    [InlineData("0:7,7,7|1:1#\n", 0, true)]
    [InlineData("0:7,7,7,7,7,7\n", null, null)]
    public void TakesTheNewestWholePacket(string sent, object lastInt, object flag)
    {
        device.Write(sent);
        EngineLoop.Run(0.5f);
        Assert.Equal(lastInt, ints.got.LastOrDefault());
        Assert.Equal(flag, flags[0].got.LastOrDefault());
    }
}

public class SerialSettingsPortTests : SerialTest
{
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, false)]
    [InlineData(true, true)]
    [InlineData(false, true)]
    public void OpensWithTheSettingsAndCloses(bool http, bool destroy)
    {
        DataPortBase p;
        // Both port types are expected to open inside InitializePort itself, with no OpenPort
        // call.
        if (http) { var h = Make<HTTPDataPort>(); h.InitializePort(port, 4800, Parity.None, 8, StopBits.Two); p = h; }
        else { var b = Make<BlueteethDataPort>(); b.InitializePort(port, 4800, Parity.None, 8, StopBits.Two); p = b; }
        Assert.True(Held() && p.IsOpen);
        string stty = Stty();
        Assert.Contains("speed 4800 baud", stty);
        Assert.Contains(" cstopb", stty);
        // Destroying the component and running one frame must release the port just as ClosePort
        // does.
        if (destroy) { UnityEngine.Object.Destroy(p); EngineLoop.Frame(); }
        else p.ClosePort();
        Assert.False(Held() || p.IsOpen);
    }
}
