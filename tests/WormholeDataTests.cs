/*
 * Exercises the data-conversion components of the Wormhole library: data strings split into typed
 * events, scalar comparisons and mappings, string parsing, the ParamDictionary writers and
 * readers, the string template and the bool displays. Each test builds components with Make,
 * listens to their UnityEvents with Probe, lets one frame run so their start-up code runs, then
 * sends data with SendMessage and compares what each probe recorded. Probe.got keeps values in
 * arrival order, so the assertions check both the values and their order.
 */
using System;
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;
using Xunit;

/// <summary>Data strings, scalar conversions, the parameter store, the template and the bool displays.</summary>
public class WormholeDataTests : SceneTest
{
    /// <summary>
    /// One probe listens to every event in the array, so its got list shows the order in which
    /// events at each index fired.
    /// </summary>
    static Probe Listen(UnityEvent[] events, string method)
    {
        var p = new GameObject("probe").AddComponent<Probe>();
        foreach (UnityEvent e in events) p.Listen(e, method);
        return p;
    }

    static UnityEvent[] Events(int n) => Enumerable.Range(0, n).Select(_ => new UnityEvent()).ToArray();

    [Fact]
    public void DataStringDrivesBoolDisplaysAndTypedListenersByIndex()
    {
        var w = Make<WmhDataStringToDataEvents>();
        w.drivingEventByBools = Enumerable.Range(0, 3).Select(i => Make<DispBoolToEvent>("b" + i)).ToArray();
        Probe[] trues = w.drivingEventByBools.Select(d => Probe.On(d.beTrueEvent, "OnVoid")).ToArray();
        w.drivingEventByInts = Events(2);
        w.drivingEventByFloats = Events(1);
        w.drivingEventByStrings = Events(2);
        Probe ints = Listen(w.drivingEventByInts, "OnInt"), floats = Listen(w.drivingEventByFloats, "OnFloat"), strings = Listen(w.drivingEventByStrings, "OnString");
        EngineLoop.Frame();
        // Each segment is a type letter, a colon and comma-separated values for the events at
        // matching indexes. In B:101, the digits 1, 0 and 1 set the three bool displays, so only
        // the first and third raise beTrueEvent.
        w.SendMessage("StartTransData", "B:101|I:1,2|F:1.5|S:a,b");
        Assert.Equal(new[] { 1, 0, 1 }, trues.Select(p => p.got.Count));
        Assert.Equal(new object[] { 1, 2 }, ints.got);
        Assert.Equal(new object[] { 1.5f }, floats.got);
        Assert.Equal(new object[] { "a", "b" }, strings.got);
        // Parsing must not follow the thread culture: under a locale that uses a comma as the
        // decimal mark, "2.25" still gives 2.25.
        OnCommaDecimalLocale(() => w.SendMessage("StartTransData", "F:2.25"));
        Assert.Equal(2.25f, floats.got.Last());
    }

    /// <summary>
    /// An unparsable value becomes 0 and keeps its index. A key with spaces or lower case is still
    /// read, unknown keys and segments with a second colon give nothing, and values beyond the
    /// event count are dropped.
    /// </summary>
    [Theory]
    [InlineData("I:5,x,7", new[] { 5, 0, 7 })]
    [InlineData(" i :3|Q:9|I:1:2", new[] { 3 })]
    [InlineData("I:1,2,3,4", new[] { 1, 2, 3 })]
    public void DataStringSegmentsAreParsedByTheirRules(string data, int[] expected)
    {
        var w = Make<WmhDataStringToDataEvents>();
        w.drivingEventByInts = Events(3);
        Probe ints = Listen(w.drivingEventByInts, "OnInt");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", data);
        Assert.Equal(expected.Cast<object>(), ints.got);
    }

    [Theory]
    [InlineData(NumberCompareType.Equal, 0.3000001f, true)]
    [InlineData(NumberCompareType.NotEqual, 0.3000001f, false)]
    [InlineData(NumberCompareType.Greater, 0.3f, false)]
    [InlineData(NumberCompareType.Lesser, 0.2f, true)]
    [InlineData(NumberCompareType.GreaterEqual, 0.3f, true)]
    [InlineData(NumberCompareType.LesserEqual, 0.4f, false)]
    public void FloatToBoolComparesWithTheThreshold(NumberCompareType type, float value, bool expected)
    {
        var w = Make<WmhFloatToBool>();
        w.compareThresholdType = type;
        w.threshold = 0.3f;
        Probe p = Probe.On(w.drivingEventByBoolOut, "OnBool");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", value);
        Assert.Equal(new object[] { expected }, p.got);
    }

    [Theory]
    [InlineData(DistributionType.Linear, 10, 20, 0, 10, 15, 5)]
    [InlineData(DistributionType.Exp10, 0, 2, 1, 100, 1, 10)]
    [InlineData(DistributionType.Exp2, 1, 3, 4, 16, 2, 8)]
    [InlineData(DistributionType.ExpE, 0, 2, 1, 7.389056f, 1, 2.7182817f)]
    [InlineData(DistributionType.Log10, 10, 1000, 5, 7, 100, 6)]
    [InlineData(DistributionType.Log2, 1, 8, 0, 3, 2, 1)]
    [InlineData(DistributionType.Ln, 1, 7.389056f, 0, 2, 2.7182817f, 1)]
    [InlineData(DistributionType.Power, 1, 4, 1, 16, 3, 9)]
    public void FloatToFloatMapsThroughBothEndsByDistribution(DistributionType type, float inA, float inB, float outA, float outB, float x, float y)
    {
        var w = Make<WmhFloatToFloat>();
        w.distributionType = type;
        w.startEndOfInputArea = new Vector2(inA, inB);
        w.startEndOfOutputArea = new Vector2(outA, outB);
        Probe p = Probe.On(w.drivingEventByFloatOut, "OnFloat");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", x);
        Assert.Equal(y, (float)Assert.Single(p.got), 3);
    }

    [Theory]
    [InlineData(DistributionType.Linear, 0, 1, 2, true)]
    [InlineData(DistributionType.Linear, 1, 1, 1, false)]
    [InlineData(DistributionType.Log10, 0, 10, 5, false)]
    public void FloatToFloatRefusesOutOfRangeInputAndInvalidRanges(DistributionType type, float inA, float inB, float x, bool wrongInFires)
    {
        var w = Make<WmhFloatToFloat>();
        w.distributionType = type;
        w.startEndOfInputArea = new Vector2(inA, inB);
        w.startEndOfOutputArea = new Vector2(1, 2);
        Probe p = Probe.On(w.drivingEventByFloatOut, "OnFloat"), wrong = Probe.On(w.drivingEventWhenWrongFloatIn, "OnVoid");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", x);
        Assert.Empty(p.got);
        Assert.Equal(wrongInFires ? 1 : 0, wrong.got.Count);
        Assert.Equal(!wrongInFires, Logged("数据无效"));
    }

    [Fact]
    public void FloatToIntTruncatesTowardZero()
    {
        var w = Make<WmhFloatToInt>();
        Probe p = Probe.On(w.drivingEventByIntOut, "OnInt");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", 2.9f);
        w.SendMessage("StartTransData", -2.9f);
        // The cast truncates toward zero, so -2.9 becomes -2 and not -3.
        Assert.Equal(new object[] { 2, -2 }, p.got);
    }

    [Theory]
    [InlineData(typeof(WmhStringToBool), "OnBool", "True", true)]
    [InlineData(typeof(WmhStringToFloat), "OnFloat", "1.5", 1.5f)]
    [InlineData(typeof(WmhStringToInt), "OnInt", "42", 42)]
    public void StringConversionsFireOnlyForParsableText(Type type, string method, string text, object expected)
    {
        var w = new GameObject("w").AddComponent(type);
        // All three types expose their output as a public field named drivingEventByOut, which
        // reflection reads.
        Probe p = Probe.On((UnityEvent)type.GetField("drivingEventByOut").GetValue(w), method);
        EngineLoop.Frame();
        // Only the parsable text fires; an empty string and "x1" give nothing.
        foreach (string s in new[] { text, "", "x1" }) w.SendMessage("StartTransData", s);
        Assert.Equal(new[] { expected }, p.got);
    }

    [Fact]
    public void ParamDictionaryOutputsAreReadBackOnceOrEveryFrame()
    {
        Make<ParamDictionary>();
        var fo = Make<WOutFloatToParamDictionary>();
        var io = Make<WOutIntToParamDictionary>();
        var so = Make<WOutStringToParamDictionary>();
        fo.targetParamNameInDictionary = "f";
        io.targetParamNameInDictionary = "i";
        so.targetParamNameInDictionary = "s";
        var fr = Make<WmhParamDicItemToFloatEvent>();
        var ir = Make<WmhParamDicItemToIntEvent>();
        var sr = Make<WmhParamDicItemToStringEvent>();
        fr.targetParamKey = "f";
        ir.targetParamKey = "i";
        sr.targetParamKey = "s";
        fr.startAtBegin = sr.startAtBegin = true;
        ir.autoUpdate = sr.autoUpdate = true;
        Probe pf = Probe.On(fr.drivingEventByFloatOut, "OnFloat"), pi = Probe.On(ir.drivingEventByIntOut, "OnInt"), ps = Probe.On(sr.drivingEventByStringOut, "OnString");
        // The writers store their values before the first frame, so the readers that start at the
        // beginning see them.
        fo.SendMessage("Out", 1.5f);
        io.SendMessage("Out", 7);
        so.SendMessage("Out", "a|b");
        EngineLoop.Frame();
        ir.SendMessage("StartTransData");
        fo.SendMessage("Out", 2.5f);
        io.SendMessage("Out", 8);
        so.SendMessage("Out", "c");
        EngineLoop.Frame();
        // The float reader reads once at start, so the later 2.5 is never passed on. The int
        // reader fires on StartTransData and then each frame. The string reader fires at start and
        // on each frame's update; the '|' in "a|b" stays in the value.
        Assert.Equal(new object[] { 1.5f }, pf.got);
        Assert.Equal(new object[] { 7, 8 }, pi.got);
        Assert.Equal(new object[] { "a|b", "a|b", "c" }, ps.got);
    }

    [Fact]
    public void ParamDictionaryReaderWithoutDictionaryFiresNothing()
    {
        var r = Make<WmhParamDicItemToStringEvent>();
        r.startAtBegin = true;
        Probe p = Probe.On(r.drivingEventByStringOut, "OnString");
        EngineLoop.Frame();
        Assert.Empty(p.got);
        // With no ParamDictionary in the scene, the reader only logs the ParamDictionary不存在 text.
        Assert.True(Logged("ParamDictionary不存在"));
    }

    [Fact]
    public void ParamListFillsTheTemplateOnEachDatumAndFiresLastWhenAllAreFilled()
    {
        var w = Make<WmhParamListToString>();
        // {{x}} and {{y}} in the template are filled from the param items of the same ID; an item
        // not yet filled is left empty.
        JsonUtility.FromJsonOverwrite("{\"outStringForm\":\"a={{x}},b={{y}}\",\"paramItemList\":[{\"paramID\":\"x\"},{\"paramID\":\"y\"}]}", w);
        Probe any = Probe.On(w.drivingEventOnceByAnyDatum, "OnString"), last = Probe.On(w.drivingEventByLastDatum, "OnString");
        EngineLoop.Frame();
        // SetActiveParamItem picks which item receives the next datum. Called with no argument, it
        // goes back to x, which gets "hi".
        w.SendMessage("SetActiveParamItem", "y");
        w.SendMessage("StartTransIntData", 5);
        Assert.Empty(last.got);
        w.SendMessage("SetActiveParamItem");
        w.SendMessage("StartTransStringData", "hi");
        Assert.Equal(new object[] { "a=,b=5", "a=hi,b=5" }, any.got);
        Assert.Equal(new object[] { "a=hi,b=5" }, last.got);
    }

    [Fact]
    public void BoolDisplaysFollowTheValuesTheyAreShown()
    {
        var w = Make<WmhFloatToBool>();
        w.compareThresholdType = NumberCompareType.Greater;
        w.threshold = 0.5f;
        var active = Make<DispBoolToActive>("active");
        var inverse = Make<DispBoolToActive>("inverse");
        var ev = Make<DispBoolToEvent>();
        inverse.inverse = true;
        GameObject a = new GameObject("a"), b = new GameObject("b");
        active.targetGameObjects = new[] { a };
        inverse.targetGameObjects = new[] { b };
        foreach (UnityAction<bool> show in new UnityAction<bool>[] { active.Show, inverse.Show, ev.Show })
            UnityEventTools.AddBoolPersistentListener(w.drivingEventByBoolOut, show, false);
        Probe toTrue = Probe.On(ev.toTrueEvent, "OnVoid"), beTrue = Probe.On(ev.beTrueEvent, "OnVoid");
        Probe toFalse = Probe.On(ev.toFalseEvent, "OnVoid"), beFalse = Probe.On(ev.beFalseEvent, "OnVoid");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", 0f);
        Assert.False(a.activeSelf);
        Assert.True(b.activeSelf);
        foreach (float v in new[] { 1f, 1f, 0f, 0f, 1f }) w.SendMessage("StartTransData", v);
        Assert.True(a.activeSelf);
        Assert.False(b.activeSelf);
        // The values shown are false, true, true, false, false, true. toTrue counts the two
        // changes to true and beTrue the three trues. toFalse counts one change, since the first
        // false follows no earlier value, and beFalse the three falses.
        Assert.Equal(new[] { 2, 3, 1, 3 }, new[] { toTrue, beTrue, toFalse, beFalse }.Select(p => p.got.Count));
    }
}
