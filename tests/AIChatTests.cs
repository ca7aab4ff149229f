/*
 * Tests the three chat components and the settings manager against a local chat endpoint that
 * `Url` points to. Each test sends `StartTransData` and sometimes `EndTransData` through
 * `SendMessage`, watches the components' UnityEvents through `Probe`s, and advances `EngineLoop`
 * until a condition holds or a time limit runs out. `Listen` wires the probes, and `Ended` and
 * `Streamed` check how the parts, the growing text and the last datum relate to one another.
 * Several tests start at a path that gives a 404 error, so they show that a failed request is
 * logged and that the same component still answers afterwards. One test serves raw event-stream
 * frames from a `TcpListener` in timed chunks.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using SpacePlayer;
using UnityEngine;
using Wormhole;
using Xunit;

/// <summary>LLM chat components and the AI settings hand-over, against the stand-in chat server.</summary>
public class AIChatTests : ServicesTest
{
    const string testModeText = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";

    /// <summary>
    /// The JSON is built by concatenation, so the values go in unescaped. Only these three fields
    /// are overwritten, and passing "" for a value empties it. Example: `Set(c, "")` leaves the url
    /// empty but keeps the key "sk-test" and the model "qwen-plus".
    /// </summary>
    static void Set(Component c, string url, string apiKey = "sk-test", string model = "qwen-plus")
        => JsonUtility.FromJsonOverwrite("{\"url\":\"" + url + "\",\"apiKey\":\"" + apiKey + "\",\"model\":\"" + model + "\"}", c);

    /// <summary>The parts probe hears the last datum too, so its list shows what came before it.</summary>
    static (Probe parts, Probe text, Probe last) Listen(UnityEngine.Events.UnityEvent parts, UnityEngine.Events.UnityEvent text, UnityEngine.Events.UnityEvent last)
    {
        // The parts probe also listens to the last-datum event, so its final entry is always the
        // last datum.
        Probe p = Probe.On(parts, "OnString");
        p.Listen(last, "OnString");
        return (p, Probe.On(text, "OnString"), Probe.On(last, "OnString"));
    }

    /// <summary>Parts joined give the answer, then comes the last datum, once, which is it.</summary>
    static void Ended(string answer, (Probe parts, Probe text, Probe last) p)
    {
        // The last-datum event fired exactly once, and it carried the whole answer.
        Assert.Equal(new object[] { answer }, p.last.got);
        // Compares two things at once: all parts but the final one, joined, equal the answer, and
        // the final entry equals the answer too. Example: parts "Hel", "lo", " world", then "Hello
        // world": the first three join to "Hello world".
        Assert.Equal((answer, answer), (string.Concat(p.parts.got.SkipLast(1)), (string)p.parts.got.LastOrDefault()));
    }

    /// <summary>Ended, and the growing text grows to the answer.</summary>
    static void Streamed(string answer, (Probe parts, Probe text, Probe last) p)
    {
        Ended(answer, p);
        // `Distinct` drops frames where the text did not change. More than one distinct value,
        // each a prefix of the next, shows that the text grew in steps rather than arriving whole.
        string[] texts = p.text.got.Cast<string>().Distinct().ToArray();
        Assert.True(texts.Length > 1 && texts.Last() == answer && texts.Zip(texts.Skip(1)).All(t => t.Second.StartsWith(t.First)), string.Join("|", texts));
    }

    [Fact]
    public void QuestionGetsTheWholeAnswerAndAFailedRequestReopensTheEntry()
    {
        var q = Make<WmhQStringToAStringByAli>();
        Set(q, Url("/nowhere"));
        Probe last = Probe.On(q.drivingEventByLastDatum, "OnString");
        // The new components get one frame before their first message.
        EngineLoop.Frame();
        q.SendMessage("StartTransData", "How far is the moon?");
        // The 404 from the unknown path has to show up in the log within the limit, before the
        // component is pointed elsewhere.
        Assert.True(EngineLoop.RunUntil(() => Logged("Error: HTTP/1.1 404"), 5));
        // Relaxed JSON (an unquoted key, single quotes) changes only the url. The same component
        // then answers, so the failed request did not leave it blocked.
        q.SetAuthInfo("{url:'" + Url("/chat/completions") + "'}");
        q.SendMessage("StartTransData", "How far is the moon?");
        Assert.True(EngineLoop.RunUntil(() => last.got.Count > 0, 5));
        Assert.Equal(new object[] { "You asked: How far is the moon?" }, last.got);
    }

    /// <summary>A failed request is reported and reopens the entry; the next answer comes in parts and whole.</summary>
    [Fact]
    public void StreamedAnswerArrivesInPartsAndWholeAfterAFailedRequest()
    {
        var s = Make<WmhQStringToAStringStreamByAli>();
        Set(s, Url("/nowhere"));
        var p = Listen(s.drivingEventAllwaysByStreamStringPart, s.drivingEventAllways, s.drivingEventByLastDatum);
        EngineLoop.Frame();
        s.SendMessage("StartTransData", "what is the tallest mountain on the far side of the moon");
        Assert.True(EngineLoop.RunUntil(() => Logged("Error: HTTP/1.1 404"), 5));
        Set(s, Url("/chat/completions"));
        s.SendMessage("StartTransData", "what is the tallest mountain on the far side of the moon");
        Assert.True(EngineLoop.RunUntil(() => p.last.got.Count > 0, 5));
        // One more frame after the last datum, before the growing text is checked.
        EngineLoop.Frame();
        Streamed("You asked: what is the tallest mountain on the far side of the moon", p);
    }

    [Fact]
    public void EndTransDataStopsTheStreamEarly()
    {
        var s = Make<WmhQStringToAStringStreamByAli>();
        Set(s, Url("/chat/completions"));
        var p = Listen(s.drivingEventAllwaysByStreamStringPart, s.drivingEventAllways, s.drivingEventByLastDatum);
        EngineLoop.Frame();
        // The forty numbers make the echoed answer long, so stopping after the first part leaves
        // it unfinished.
        string question = string.Join(" ", Enumerable.Range(1, 40));
        s.SendMessage("StartTransData", question);
        Assert.True(EngineLoop.RunUntil(() => p.parts.got.Count > 0, 5));
        s.SendMessage("EndTransData");
        Assert.True(EngineLoop.RunUntil(() => p.last.got.Count > 0, 2));
        // The part count at the moment of stopping. After one more second of running it must not
        // have grown.
        int parts = p.parts.got.Count;
        EngineLoop.Run(1);
        var got = (string)p.last.got.Single();
        // The last datum is a strict prefix of the full echo, so the stream was cut short.
        Assert.True(got.Length < question.Length && ("You asked: " + question).StartsWith(got), got);
        Assert.Equal(parts, p.parts.got.Count);
    }

    /// <summary>
    /// A line cut between two reads is read again whole on a later poll, lines read once (id,
    /// event and status lines among them) are not read again, and a stop ends the stream while
    /// the server still holds the connection open.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StreamLinesCutBetweenReadsAreReadWholeAndStopEndsTheStream(bool agent)
    {
        // Port 0 lets the system pick a free port, which is read back for the url below.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int id = 0;
        // Builds one event-stream frame: an id that rises with each call, an event line, a status
        // line and a data line in the agent or the chat format. `finish` defaults to the JSON
        // literal null, and the closing frame passes "stop" in quotes.
        string Line(string text, string finish = "null") => "id:" + ++id + "\nevent:result\n:HTTP_STATUS/200\ndata:" + (agent
            ? "{\"output\":{\"text\":\"" + text + "\",\"finish_reason\":" + finish + "}}\n\n"
            : "{\"choices\":[{\"delta\":{\"content\":\"" + text + "\"},\"finish_reason\":" + finish + "}]}\n\n");
        string body = Line("") + Line("Hello") + Line(" world");
        // `cut` falls just after "Hel", inside the data line of the second frame, so the first
        // write ends in the middle of a line.
        int cut = body.IndexOf("Hel") + 3;
        // Three writes, 700 ms apart: the headers with the body up to the cut, then the rest of
        // the body, then the stop frame.
        string[] writes = { "HTTP/1.1 200 OK\r\nContent-Type: text/event-stream\r\nConnection: close\r\n\r\n" + body[..cut], body[cut..], Line("", "\"stop\"") };
        Task served = Task.Run(async () =>
        {
            using TcpClient c = await listener.AcceptTcpClientAsync();
            NetworkStream st = c.GetStream();
            // Reads the request once and discards it; its content is not checked.
            await st.ReadAsync(new byte[65536]);
            foreach (string w in writes)
            {
                await st.WriteAsync(Encoding.UTF8.GetBytes(w));
                await Task.Delay(700);
            }
            // Keeps the connection open for three seconds after the last write. The last datum has
            // to arrive within 2.5, while the task is still running.
            await Task.Delay(3000);
        });
        // `dynamic` lets one code path use either of the two component types, with members
        // resolved at run time.
        dynamic s = agent ? Make<WmhQStringToAStringStreamByAliAgent>() : Make<WmhQStringToAStringStreamByAli>();
        Set(s, "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/chat/completions");
        (Probe parts, Probe text, Probe last) p = Listen(s.drivingEventAllwaysByStreamStringPart, s.drivingEventAllways, s.drivingEventByLastDatum);
        EngineLoop.Frame();
        s.SendMessage("StartTransData", "Say hello");
        Assert.True(EngineLoop.RunUntil(() => p.last.got.Count > 0, 2.5f));
        // The server still holds the connection, so the stop frame ended the stream, not the
        // connection closing.
        Assert.False(served.IsCompleted);
        Ended("Hello world", p);
        listener.Stop();
    }

    /// <summary>With an interval the end of each answer still goes out before its last datum, and the next answer has none of it.</summary>
    [Fact]
    public void StreamedAnswersEndWholeWithAnInterval()
    {
        var s = Make<WmhQStringToAStringStreamByAli>();
        Set(s, Url("/chat/completions"));
        // Holds the growing-text event to one firing per 0.7 interval.
        s.intervalOfDrivingEventAllways = 0.7f;
        EngineLoop.Frame();
        foreach (string q in new[] { "why is the sky red at sunset and blue at noon and grey on a cloudy day please", "Second question: how far is the moon from the earth at its nearest and at its farthest" })
        {
            // Fresh probes for each question, so the second answer is checked without any events
            // from the first.
            var p = Listen(s.drivingEventAllwaysByStreamStringPart, s.drivingEventAllways, s.drivingEventByLastDatum);
            s.SendMessage("StartTransData", q);
            Assert.True(EngineLoop.RunUntil(() => p.last.got.Count > 0, 5));
            EngineLoop.Frame();
            Streamed("You asked: " + q, p);
        }
    }

    [Fact]
    public void AgentStreamsTheAnswerAndCarriesTheSessionToTheNextQuestion()
    {
        var a = Make<WmhQStringToAStringStreamByAliAgent>();
        Set(a, Url("/nowhere"));
        EngineLoop.Frame();
        a.SendMessage("StartTransData", "one two three");
        Assert.True(EngineLoop.RunUntil(() => Logged("Error: HTTP/1.1 404"), 5));
        Set(a, Url("/apps/app-1/completion"));
        foreach (string q in new[] { "one two three", "four five" })
        {
            var p = Listen(a.drivingEventAllwaysByStreamStringPart, a.drivingEventAllways, a.drivingEventByLastDatum);
            a.SendMessage("StartTransData", q);
            Assert.True(EngineLoop.RunUntil(() => p.last.got.Count > 0, 5));
            // The second answer names the first question, so the session carried over between
            // requests.
            Streamed(q == "one two three" ? "You asked: one two three" : "You asked: four five; before that you asked: one two three", p);
        }
    }

    /// <summary>An answer read in one poll, stop frame and all, still drives its part and growing text before the last datum.</summary>
    [Fact]
    public void AgentAnswerReadInOnePollDrivesItsPartAndText()
    {
        var a = Make<WmhQStringToAStringStreamByAliAgent>();
        Set(a, Url("/apps/app-1/completion?whole"));
        var p = Listen(a.drivingEventAllwaysByStreamStringPart, a.drivingEventAllways, a.drivingEventByLastDatum);
        EngineLoop.Frame();
        a.SendMessage("StartTransData", "one two three");
        Assert.True(EngineLoop.RunUntil(() => p.last.got.Count > 0, 5));
        EngineLoop.Frame();
        Ended("You asked: one two three", p);
        // The growing text fired exactly once, with the whole answer.
        Assert.Equal(new object[] { "You asked: one two three" }, p.text.got);
    }

    /// <summary>
    /// The Inspector values hold until the config file in Resources overwrites the keys it has,
    /// and SetAuthInfo overwrites those it has in turn.
    /// </summary>
    [Fact]
    public void SettingsComeFromTheInspectorTheConfigFileAndSetAuthInfo()
    {
        var q = Make<WmhQStringToAStringByAli>();
        var a = Make<WmhQStringToAStringStreamByAliAgent>();
        // The Inspector values leave the question component without a model and the agent without
        // a key and a model. The question component's url is the 404 path.
        Set(q, Url("/nowhere"), model: "");
        Set(a, Url("/apps/app-1/completion"), "", "");
        // The first config file uses relaxed JSON and the second strict JSON. Both supply the
        // missing key and model.
        Resources.Register("WmhQuestionToAnswerStreamByAliCfg", new TextAsset("{model: 'qwen-plus', apiKey: 'sk-file'}"));
        Resources.Register("WmhQuestionToAnswerStreamByAliAgentCfg", new TextAsset("{\"apiKey\": \"sk-file\", \"model\": \"m\"}"));
        Probe lq = Probe.On(q.drivingEventByLastDatum, "OnString"), la = Probe.On(a.drivingEventByLastDatum, "OnString");
        EngineLoop.Frame();
        // Only the url changes here. The key and model from the config file stay in place.
        q.SetAuthInfo("{url: '" + Url("/chat/completions") + "'}");
        q.SendMessage("StartTransData", "Q");
        a.SendMessage("StartTransData", "A");
        Assert.True(EngineLoop.RunUntil(() => lq.got.Count > 0 && la.got.Count > 0, 5));
        // Both components answer, so the empty Inspector values were filled from the files and the
        // url from `SetAuthInfo`.
        Assert.Equal(new object[] { "You asked: Q", "You asked: A" }, lq.got.Concat(la.got));
    }

    /// <summary>
    /// With url, apiKey or model empty nothing is sent and the fixed text comes after two seconds;
    /// once they are set, a streamed request gets its answer alone.
    /// </summary>
    [Fact]
    public void ARequiredSettingEmptyRunsTheTestMode()
    {
        var q = Make<WmhQStringToAStringByAli>();
        var s = Make<WmhQStringToAStringStreamByAli>();
        var a = Make<WmhQStringToAStringStreamByAliAgent>();
        // Each component lacks one setting: the url, the apiKey or the model.
        Set(q, "");
        Set(s, Url("/chat/completions"), "");
        Set(a, Url("/apps/app-1/completion"), model: "");
        Probe[] last = { Probe.On(q.drivingEventByLastDatum, "OnString"), Probe.On(s.drivingEventByLastDatum, "OnString"), Probe.On(a.drivingEventByLastDatum, "OnString") };
        EngineLoop.Frame();
        foreach (Component c in new Component[] { q, s, a }) c.SendMessage("StartTransData", "Q");
        // Nothing may arrive by 1.5, and everything must arrive within two more. Together these
        // bracket the two-second delay.
        EngineLoop.Run(1.5f);
        Assert.All(last, p => Assert.Empty(p.got));
        Assert.True(EngineLoop.RunUntil(() => last.All(p => p.got.Count > 0), 2));
        Assert.All(last, p => Assert.Equal(new object[] { testModeText }, p.got));
        Set(s, Url("/chat/completions"));
        Set(a, Url("/apps/app-1/completion"));
        s.SendMessage("StartTransData", "Q");
        a.SendMessage("StartTransData", "Q");
        // The question component is skipped. Each streamed probe must then hold the test-mode text
        // followed by the real answer.
        Assert.True(EngineLoop.RunUntil(() => last[1..].All(p => p.got.Count > 1), 5));
        Assert.All(last[1..], p => Assert.Equal(new object[] { testModeText, "You asked: Q" }, p.got));
    }

    /// <summary>
    /// Makes a player, gives it a space only when asked, and loads the manager with a url, key and
    /// model for the question component and for the agent.
    /// </summary>
    AIChatRequestManager Manager(bool withSpace)
    {
        SpacePlayerManager player = Make<SpacePlayerManager>();
        if (withSpace) player.space = Make<BaseSpace>();
        var m = Make<AIChatRequestManager>();
        JsonUtility.FromJsonOverwrite("{\"urlForWmhQStringToAStringByAli\":\"" + Url("/chat/completions") + "\",\"apiKeyForWmhQStringToAStringByAli\":\"sk-q\",\"modelForWmhQStringToAStringByAli\":\"qwen-plus\","
            + "\"urlForWmhQStringToAStringStreamByAliAgent\":\"" + Url("/apps/app-1/completion") + "\",\"apiKeyForWmhQStringToAStringStreamByAliAgent\":\"sk-a\",\"modelForWmhQStringToAStringStreamByAliAgent\":\"m\"}", m);
        return m;
    }

    /// <summary>A space's machine code with "." (its default) or no space: a warning and no settings; no player: no settings, silently.</summary>
    [Theory]
    [InlineData(true, true)]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void ManagerRefusesWithoutALicensedSpace(bool withSpace, bool withPlayer)
    {
        AIChatRequestManager m = Manager(withSpace);
        // For the no-player case, the player's object is destroyed before the manager is used.
        if (!withPlayer) Object.DestroyImmediate(SpacePlayerManager.Instance.gameObject);
        var q = Make<WmhQStringToAStringByAli>();
        EngineLoop.Frame();
        m.SetAIConfigForSource(new ISetAIAuth[] { q });
        q.SendMessage("StartTransData", "Q");
        // The licence warning is logged only when a player exists. The test-mode message is logged
        // in all three cases.
        Assert.Equal(withPlayer, Logged("AI功能需要机器码授权方可正常使用"));
        Assert.True(Logged("以测试模式方式运行该虫洞"));
    }
}
