/*
 * Checks the random sources WmhRandomFloat, WmhRandomFloats, WmhRandomInt and WmhRandomInts, and
 * the clock sources WmhTimeNowToNumbers and WmhTimeToTotalTime, as the frame loop drives them.
 * Each source is configured, has Probes attached to its events and gets one frame before it is
 * started. The tests then count invocations per frame or per interval and check the values against
 * their ranges. The total-time source is also stopped, restarted, reset, and stopped from inside
 * its own event.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using Wormhole;
using Xunit;

/// <summary>Random and clock sources, driven by the frame loop.</summary>
public class WormholeSourceTests : SceneTest
{
    /// <summary>
    /// Multi-value sources send one comma-separated string. Parsing with the invariant culture
    /// means the test passes only if the sources format decimals with '.' even under the
    /// comma-decimal locale used below.
    /// </summary>
    static float[] Numbers(object s) => ((string)s).Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();

    [Fact]
    public void RandomSourcesGiveAFirstValueThenOneEachFrameUntilEnded()
    {
        var f = Make<WmhRandomFloat>();
        var fs = Make<WmhRandomFloats>();
        var i = Make<WmhRandomInt>();
        var ints = Make<WmhRandomInts>();
        // Float bounds are both inclusive, while the int upper bound is exclusive: WmhRandomInt
        // yields 3 or 4 and WmhRandomInts yields 0 or 1. resultFloatsCount sets how many numbers
        // each string holds (3 and 4 here).
        f.minValueInclusive = 2;
        f.maxValueInclusive = 3;
        fs.minValueInclusive = -1;
        fs.resultFloatsCount = 3;
        i.minValueInclusive = 3;
        i.maxValueExclusive = 5;
        ints.maxValueExclusive = 2;
        ints.resultFloatsCount = 4;
        Probe f1 = Probe.On(f.drivingEventByFirst, "OnFloat"), fN = Probe.On(f.drivingEventAlways, "OnFloat");
        Probe fs1 = Probe.On(fs.drivingEventByFirst, "OnString"), fsN = Probe.On(fs.drivingEventAlways, "OnString");
        Probe i1 = Probe.On(i.drivingEventByFirst, "OnInt"), iN = Probe.On(i.drivingEventAlways, "OnInt");
        Probe is1 = Probe.On(ints.drivingEventByFirst, "OnString"), isN = Probe.On(ints.drivingEventAlways, "OnString");
        var sources = new WormHoleBase[] { f, fs, i, ints };
        EngineLoop.Frame();
        OnCommaDecimalLocale(() =>
        {
            foreach (WormHoleBase s in sources) s.SendMessage("StartTransData");
            // Across three frames, each source is expected to give one first value and three
            // always values. The frame after EndTransData must add none, which gives the counts 1,
            // 3.
            for (int k = 0; k < 3; k++) EngineLoop.Frame();
            foreach (WormHoleBase s in sources) s.SendMessage("EndTransData");
            EngineLoop.Frame();
        });
        Assert.Equal(new[] { 1, 3, 1, 3, 1, 3, 1, 3 }, new[] { f1, fN, fs1, fsN, i1, iN, is1, isN }.Select(p => p.got.Count));
        Assert.All(f1.got.Concat(fN.got), v => Assert.InRange((float)v, 2f, 3f));
        Assert.All(fs1.got.Concat(fsN.got).Select(Numbers), v => { Assert.Equal(3, v.Length); Assert.All(v, x => Assert.InRange(x, -1f, 1f)); });
        Assert.All(i1.got.Concat(iN.got), v => Assert.InRange((int)v, 3, 4));
        Assert.All(is1.got.Concat(isN.got).Select(Numbers), v => { Assert.Equal(4, v.Length); Assert.All(v, x => Assert.True(x == 0 || x == 1)); });
    }

    [Fact]
    public void RandomSourceWithAnIntervalWaitsMoreThanTheIntervalBetweenValues()
    {
        var f = Make<WmhRandomInt>();
        // The probe counts values from the always event only.
        f.interval = 0.2f;
        Probe p = Probe.On(f.drivingEventAlways, "OnInt");
        EngineLoop.Frame();
        float start = Time.time;
        f.SendMessage("StartTransData");
        Assert.True(EngineLoop.RunUntil(() => p.got.Count == 2, 3));
        // Two values take more than 0.4 s from StartTransData, so each value is preceded by a wait
        // longer than the 0.2 s interval.
        Assert.True(Time.time - start > 0.4f);
    }

    [Fact]
    public void ClockSourcesSendTheTimeOfDayAndTheTotalTime()
    {
        var now = Make<WmhTimeNowToNumbers>();
        var total = Make<WmhTimeToTotalTime>();
        now.startAtBeginning = total.startAtBeginning = true;
        Probe h = Probe.On(now.drivingEventByHour, "OnInt"), m = Probe.On(now.drivingEventByMinute, "OnInt"), s = Probe.On(now.drivingEventBySecond, "OnInt");
        Probe hf = Probe.On(now.drivingEventByHourFloat, "OnFloat"), mf = Probe.On(now.drivingEventByMinuteFloat, "OnFloat"), sf = Probe.On(now.drivingEventBySecondFloat, "OnFloat");
        Probe tf = Probe.On(total.drivingEventByTotalFloatSeconds, "OnFloat"), ti = Probe.On(total.drivingEventByTotalIntSeconds, "OnInt");
        EngineLoop.Frame();
        float start = Time.time;
        // Hour, minute and second are combined into seconds since midnight, which must trail the
        // system clock by 0 to 2 s.
        double sent = (int)h.got[0] * 3600 + (int)m.got[0] * 60 + (int)s.got[0];
        Assert.InRange(DateTime.Now.TimeOfDay.TotalSeconds - sent, 0, 2);
        // The float events carry the same whole numbers as the int events.
        Assert.Equal(new object[] { (float)(int)h.got[0], (float)(int)m.got[0], (float)(int)s.got[0] }, new[] { hf.got[0], mf.got[0], sf.got[0] });
        EngineLoop.RunUntil(() => Time.time - start > 1.1f, 3);
        // The total float time matches elapsed game time to 4 decimal places. After just over 1.1
        // s the int total reads 1. Equal counts with the seconds event show both sources send once
        // per frame.
        Assert.Equal(Time.time - start, (float)tf.got.Last(), 4);
        Assert.Equal(1, ti.got.Last());
        Assert.Equal(tf.got.Count, s.got.Count);
    }

    [Fact]
    public void TotalTimeResumesAfterAStopAndCountsFromZeroAfterReset()
    {
        var total = Make<WmhTimeToTotalTime>();
        total.startAtBeginning = true;
        Probe tf = Probe.On(total.drivingEventByTotalFloatSeconds, "OnFloat");
        EngineLoop.Run(0.2f);
        // After EndTransData, 0.5 s more of frames adds no values.
        total.SendMessage("EndTransData");
        int count = tf.got.Count;
        float before = (float)tf.got.Last();
        EngineLoop.Run(0.5f);
        Assert.Equal(count, tf.got.Count);
        total.SendMessage("StartTransData");
        EngineLoop.Frame();
        // StartTransData resumes from the paused total and does not count the 0.5 s pause.
        Assert.InRange((float)tf.got.Last() - before, 0f, 0.25f);
        // Reset sets the total back to zero, so after a restart it reads close to 0.
        total.SendMessage("Reset");
        total.SendMessage("StartTransData");
        EngineLoop.Frame();
        Assert.InRange((float)tf.got.Last(), 0f, 0.25f);
        // A persistent listener makes the int event call EndTransData, so the source stops itself
        // during the next frame and sends nothing on the frame after.
        UnityEventTools.AddVoidPersistentListener(total.drivingEventByTotalIntSeconds, total.EndTransData);
        EngineLoop.Frame();
        count = tf.got.Count;
        EngineLoop.Frame();
        Assert.Equal(count, tf.got.Count);
    }
}
