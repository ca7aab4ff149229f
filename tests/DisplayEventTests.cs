/*
 * Each theory builds UnityEvents in code with a persistent string listener, so a fired event
 * appends its tag to a Probe. Want turns the expected tag, or null for nothing, into the list the
 * probe should hold. Float segments, int keys, right/wrong pools and tolerant string keys are
 * checked in turn. The delay display is timed with the engine loop.
 */
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;
using Xunit;

/// <summary>Displays that turn a discrete value into one of their events.</summary>
public class DisplayEventTests : SceneTest
{
    /// <summary>
    /// The persistent listener calls probe.OnString with the fixed tag as its argument when the
    /// event is invoked.
    /// </summary>
    static UnityEvent Tagged(Probe probe, string tag)
    {
        var e = new UnityEvent();
        UnityEventTools.AddStringPersistentListener(e, probe.OnString, tag);
        return e;
    }

    /// <summary>
    /// null stands for no event fired, giving an empty list.
    /// </summary>
    static object[] Want(string tag) => tag == null ? new object[0] : new object[] { tag };

    /// <summary>
    /// Segments include their start and exclude their end. 1.7 lies in both [1,2) and [1.5,3), and
    /// the first one, B, wins; 2 lies only in C; 3 and -0.1 lie in none.
    /// </summary>
    [Theory]
    [InlineData(0.999f, "A")]
    [InlineData(1f, "B")]
    [InlineData(1.7f, "B")]
    [InlineData(2f, "C")]
    [InlineData(3f, null)]
    [InlineData(-0.1f, null)]
    public void FloatFiresTheFirstSegmentHoldingIt(float value, string expected)
    {
        var probe = Make<Probe>();
        var disp = Make<DispFloatToSegEvent>();
        FloatSegEvent Seg(float from, float to, string tag) => new FloatSegEvent { dicKeyIncludeStart = from, dicKeyExcludeEnd = to, targetEvent = Tagged(probe, tag) };
        disp.segToEventsDictionary = new[] { Seg(0, 1, "A"), Seg(1, 2, "B"), Seg(1.5f, 3, "C") };
        EngineLoop.Frame();

        disp.SendMessage("Show", value);
        Assert.Equal(Want(expected), probe.got);
    }

    /// <summary>
    /// Key 1 appears twice, and only the first entry, A, fires.
    /// </summary>
    [Theory]
    [InlineData(1, "A")]
    [InlineData(2, "C")]
    [InlineData(3, null)]
    public void IntFiresTheFirstEntryWithItsKey(int value, string expected)
    {
        var probe = Make<Probe>();
        var disp = Make<DispIntToDicIntEvent>();
        DicIntEvent Entry(int key, string tag) => new DicIntEvent { dicKey = key, targetEvent = Tagged(probe, tag) };
        disp.intToEventsDictionary = new[] { Entry(1, "A"), Entry(1, "B"), Entry(2, "C") };
        EngineLoop.Frame();

        disp.SendMessage("Show", value);
        Assert.Equal(Want(expected), probe.got);
    }

    /// <summary>
    /// A non-empty pool is checked by membership, and duplicates in it change nothing. An empty
    /// pool falls back to the inclusive range from start to end, so 7 is right for 7..7. When end
    /// is below start, the display logs and the value is judged wrong.
    /// </summary>
    [Theory]
    [InlineData("[4]", 0, 0, 4, "right")]
    [InlineData("[4]", 0, 0, 5, "wrong")]
    [InlineData("[6,6,6]", 0, 0, 6, "right")]
    [InlineData("[]", 7, 7, 7, "right")]
    [InlineData("[]", 9, 3, 9, "wrong")]
    public void IntIsJudgedAgainstThePoolOrTheRange(string pool, int start, int end, int value, string expected)
    {
        var probe = Make<Probe>();
        var disp = Make<DispIntToRightWrongEvent>();
        JsonUtility.FromJsonOverwrite("{\"rightIntsPool\":" + pool + ",\"rightIntsAreaStart\":" + start + ",\"rightIntsAreaEnd\":" + end + "}", disp);
        disp.eventOfEqualTarget = Tagged(probe, "right");
        disp.eventOfNotEqualTarget = Tagged(probe, "wrong");
        EngineLoop.Frame();

        disp.SendMessage("Show", value);
        Assert.Equal(Want(expected), probe.got);
        Assert.Equal(end < start, Logged("rightIntsAreaEnd只能大于或等于"));
    }

    /// <summary>Entries: "hello" exact, "world" within 0.2 of its length, "" exact.</summary>
    [Theory]
    [InlineData("hello", "A")]
    [InlineData("hallo", null)]
    [InlineData("warld", "B")]
    [InlineData("worlds", "B")]
    [InlineData("wordl", null)]
    [InlineData("", null)]
    public void StringFiresTheFirstKeyWithinItsTolerance(string value, string expected)
    {
        var probe = Make<Probe>();
        var disp = Make<DispStringToDicStringEvent>();
        DicStringEvent Entry(string key, float tolerance, string tag) => new DicStringEvent { dicKey = key, tolerance = tolerance, targetEvent = Tagged(probe, tag) };
        disp.stringToEventsDictionary = new[] { Entry("hello", 0, "A"), Entry("world", 0.2f, "B"), Entry("", 0, "C") };
        EngineLoop.Frame();

        disp.SendMessage("Show", value);
        Assert.Equal(Want(expected), probe.got);
    }

    /// <summary>
    /// The delay is 0.6 s. A second Show at 0.3 s restarts it, so nothing has fired 0.4 s later, at
    /// 0.7 s in all. The event fires once afterwards and does not repeat over the next 0.7 s.
    /// </summary>
    [Fact]
    public void FloatStartsTheSetDelayAndAShowBeforeItEndsRestartsIt()
    {
        var disp = Make<DispFloatToDelayEvent>();
        disp.delayTime = 0.6f;
        var probe = Probe.On(disp.drivingEvent, "OnVoid");
        EngineLoop.Frame();

        disp.SendMessage("Show", 0f);
        EngineLoop.Run(0.3f);
        disp.SendMessage("Show");
        EngineLoop.Run(0.4f);
        Assert.Empty(probe.got);
        Assert.True(EngineLoop.RunUntil(() => probe.got.Count > 0, 3));
        EngineLoop.Run(0.7f);
        Assert.Single(probe.got);
    }
}
