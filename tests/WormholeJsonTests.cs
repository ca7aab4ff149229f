/*
 * Checks that WmhDataStringToJsonValueEvent, given a JSON string through StartTransData, resolves
 * each configured path and invokes that path's event with the value as a string. Paths that find
 * nothing log a message and invoke no event. Listen builds one event per path and attaches a Probe
 * to each.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Wormhole;
using Xunit;

/// <summary>JSON paths of WmhDataStringToJsonValueEvent drive their events with the values found.</summary>
public class WormholeJsonTests : SceneTest
{
    /// <summary>
    /// Keys are unquoted and strings single-quoted, so the parser must accept this relaxed form.
    /// Object values come back as compact JSON with double quotes.
    /// </summary>
    const string Doc = "{a:{b:'x'},arr:[1,{c:2}],people:[{name:'Tom',age:3},{name:'Ann',age:5}]}";

    static Probe[] Listen(WmhDataStringToJsonValueEvent w, params string[] paths)
    {
        w.jsonElementEvents = paths.Select(p => new JsonElementEvent { targetJsonPath = p, drivingEventByTargetJsonValue = new UnityEvent() }).ToArray();
        return w.jsonElementEvents.Select(e => Probe.On(e.drivingEventByTargetJsonValue, "OnString")).ToArray();
    }

    [Fact]
    public void PathsDriveEachEventWithItsValue()
    {
        var w = Make<WmhDataStringToJsonValueEvent>();
        // Steps are separated by /. [n] indexes an array, and [key=value] picks the array element
        // whose key property equals value. The last path returns a whole object.
        Probe[] probes = Listen(w, "a/b", "arr/[0]", "arr/[1]", "people/[name=Ann]/age", "people/[name=Tom]");
        EngineLoop.Frame();
        w.SendMessage("StartTransData", Doc);
        Assert.Equal(new[] { "x", "1", "{\"c\":2}", "5", "{\"name\":\"Tom\",\"age\":3}" }, probes.Select(p => (string)p.got.Single()));
    }

    [Theory]
    [InlineData("{a:", "a/b", "_jsonNode == null")]
    [InlineData(Doc, "a/[0]", "不是Json数组")]
    [InlineData(Doc, "a/[x]/b", "不是Json数组")]
    [InlineData(Doc, "arr/[x]", "数组索引格式不正确")]
    [InlineData(Doc, "people/[name=Zed]", "没有找到对应属性name值为Zed")]
    [InlineData(Doc, "nothing/b", "不包含路径所指示的节点：nothing")]
    [InlineData(Doc, "a//b", "ParseJsonPath条件不符")]
    public void PathsThatFindNothingLogAndFireNothing(string json, string path, string log)
    {
        var w = Make<WmhDataStringToJsonValueEvent>();
        Probe p = Listen(w, path)[0];
        EngineLoop.Frame();
        w.SendMessage("StartTransData", json);
        Assert.Empty(p.got);
        Assert.True(Logged(log));
    }
}
