/*
 * Tests displays that move, rotate and scale transforms from a float, a JSON vector or a string of
 * numbers. Each test adds a display by type name or directly and sets its serialized fields with
 * JsonUtility.FromJsonOverwrite. It runs one frame so the display starts, sends Show, then checks
 * the values. Reset is expected to return to the state seen at start.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Wormhole;
using Xunit;

/// <summary>Float, JSON-vector and comma-separated displays that move, turn and scale transforms.</summary>
public class DisplayTransformTests : SceneTest
{
    /// <summary>
    /// Parses x,y,z with the invariant culture, so 2.5 reads the same on any locale; the string
    /// must have at least three parts.
    /// </summary>
    internal static Vector3 V(string s)
    {
        float[] f = s.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(f[0], f[1], f[2]);
    }

    /// <summary>
    /// Compares by the length of the difference, under 0.001, to allow float error in Euler angles.
    /// </summary>
    internal static void Near(Vector3 expected, Vector3 actual)
        => Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);

    /// <summary>
    /// Any part other than Position or Scale reads local Euler angles.
    /// </summary>
    static Vector3 Read(Transform t, string part)
        => part == "Position" ? t.localPosition : part == "Scale" ? t.localScale : t.localEulerAngles;

    /// <summary>
    /// Finds the type by name in the Wormhole namespace of DisplayBase's assembly, so one theory
    /// covers the Position, EulerAngles and Scale variants.
    /// </summary>
    static DisplayBase Add(GameObject g, string typeName)
        => (DisplayBase)g.AddComponent(typeof(DisplayBase).Assembly.GetType("Wormhole." + typeName));

    [Theory]
    [InlineData("Position", Axis.X, false, "20,10,10")]
    [InlineData("Position", Axis.Y, true, "10,50,10")]
    [InlineData("Position", Axis.Z, false, "10,10,20")]
    [InlineData("Position", Axis.XZ, true, "50,10,50")]
    [InlineData("Position", Axis.XY, false, "20,20,10")]
    [InlineData("Position", Axis.YZ, true, "10,50,50")]
    [InlineData("Position", Axis.XYZ, false, "20,20,20")]
    [InlineData("EulerAngles", Axis.XZ, true, "50,10,50")]
    [InlineData("EulerAngles", Axis.XYZ, false, "20,20,20")]
    [InlineData("Scale", Axis.Y, false, "10,20,10")]
    [InlineData("Scale", Axis.XYZ, true, "50,50,50")]
    public void FloatDrivesTheNamedTargetOnItsAxesAndResetPutsItBack(string part, Axis axis, bool delta, string expected)
    {
        // Every axis starts at 10. Two Shows of 20 give 20 on driven axes when absolute, and
        // 10+20+20=50 when delta; e.g. Axis.Y with delta gives 10,50,10.
        Transform target = Make<Transform>("cube");
        target.localPosition = target.localEulerAngles = target.localScale = new Vector3(10, 10, 10);
        DisplayBase disp = Add(new GameObject("display"), "DispFloatToLocal" + part);
        // The axis enum is written as its integer; fields are matched by name on the concrete
        // display type.
        JsonUtility.FromJsonOverwrite("{\"targetTransformName\":\"cube\",\"targetAxis\":" + (int)axis + ",\"floatIsDelta\":" + (delta ? "true" : "false") + "}", disp);
        // One frame lets the display start, so Reset later has a start value to return to.
        EngineLoop.Frame();

        disp.SendMessage("Show", 20f);
        disp.SendMessage("Show", 20f);
        Near(V(expected), Read(target, part));

        disp.SendMessage("Reset");
        Near(new Vector3(10, 10, 10), Read(target, part));
    }

    [Theory]
    [InlineData(Wormhole.Plane.XY, "2,6,10")]
    [InlineData(Wormhole.Plane.YZ, "10,2,6")]
    [InlineData(Wormhole.Plane.XZ, "2,10,6")]
    public void JsonVec2MovesOnItsPlaneAndBadJsonLeavesIt(Wormhole.Plane plane, string expected)
    {
        var disp = Make<DispJsonVec2ToLocalPos>("display");
        disp.transform.localPosition = new Vector3(10, 10, 10);
        disp.targetPlane = plane;
        // Expected values: x=1*2=2 and y=2*3=6 land on the plane's two axes and the third stays
        // 10, e.g. YZ gives 10,2,6.
        disp.scaleRatio = new Vector2(2, 3);
        EngineLoop.Frame();

        disp.SendMessage("Show", "{\"x\":1,\"y\":2}");
        // A non-JSON string logs the message checked below and leaves the position from the first
        // Show.
        disp.SendMessage("Show", "1,2");
        Near(V(expected), disp.transform.localPosition);
        Assert.True(Logged("驱动显示失败"));
    }

    /// <summary>The display drives its own object; Reset goes back to the value at Start.</summary>
    [Theory]
    [InlineData("Position", "DispJsonVec3ToLocalPos")]
    [InlineData("EulerAngles", "DispJsonVec3ToLocalEulerAngles")]
    [InlineData("Scale", "DispJsonVec3ToScale3")]
    public void JsonVec3SetsTheVectorTimesRatioBadJsonLeavesItAndResetPutsItBack(string part, string typeName)
    {
        var g = new GameObject("display");
        g.transform.localPosition = g.transform.localEulerAngles = g.transform.localScale = new Vector3(10, 10, 10);
        DisplayBase disp = Add(g, typeName);
        // Only x is scaled by 2, so the result 20,20,30 shows the ratio applies per component.
        JsonUtility.FromJsonOverwrite("{\"valueRatio\":{\"x\":2,\"y\":1,\"z\":1}}", disp);
        EngineLoop.Frame();

        disp.SendMessage("Show", "{\"x\":10,\"y\":20,\"z\":30}");
        disp.SendMessage("Show", "not json");
        Near(new Vector3(20, 20, 30), Read(g.transform, part));
        Assert.True(Logged("驱动显示失败"));

        disp.SendMessage("Reset");
        Near(new Vector3(10, 10, 10), Read(g.transform, part));
    }

    /// <summary>
    /// Without averaging, children are matched to values from the first until the values run out;
    /// with it, the first child takes the first value, the last the last, and those between are spread.
    /// </summary>
    [Theory]
    [InlineData("Position", false, "5,6,0")]
    [InlineData("Position", true, "5,5,6")]
    [InlineData("Scale", false, "5,6,1")]
    [InlineData("Scale", true, "5,5,6")]
    public void FloatsStringDrivesChildrenInOrderAndResetPutsThemBack(string part, bool average, string expected)
    {
        var row = new GameObject("row");
        for (int i = 0; i < 3; i++) Make<Transform>("c" + i, row.transform);
        DisplayBase disp = Add(row, "DispFloatsStringTo" + part + "Array");
        // Position rows drive Y and Scale rows X; scaleRatio 0.5 turns the values 10 and 12 into 5
        // and 6.
        int axis = part == "Position" ? (int)Axis.Y : (int)Axis.X;
        JsonUtility.FromJsonOverwrite("{\"averageToTarget\":" + (average ? "true" : "false") + ",\"drivingAxis\":" + axis + ",\"scaleRatio\":0.5}", disp);
        EngineLoop.Frame();

        // Values are split on a full-width comma. Without averaging, children 0 and 1 get 5 and 6
        // and child 2 keeps its default: 0 for position, 1 for scale. With averaging the rows
        // expect 5, 5, 6.
        disp.SendMessage("Show", "10，12");
        Vector3 want = V(expected);
        for (int i = 0; i < 3; i++) Assert.Equal(want[i], Read(row.transform.GetChild(i), part)[axis], 4);

        disp.SendMessage("Reset");
        // Reset returns every child to its start value, zero position or unit scale.
        for (int i = 0; i < 3; i++) Near(part == "Position" ? Vector3.zero : Vector3.one, Read(row.transform.GetChild(i), part));
    }

    /// <summary>
    /// A dot decimal reads the same on a comma-decimal locale and a bad entry counts as 0; Reset
    /// leaves children that came after Start as they are.
    /// </summary>
    [Theory]
    [InlineData("Position")]
    [InlineData("Scale")]
    public void FloatsStringTakesABadEntryAsZeroAndResetLeavesChildrenAddedAfterStart(string part)
    {
        var row = new GameObject("row");
        // The row has no children when the display starts; two are added after the frame.
        DisplayBase disp = Add(row, "DispFloatsStringTo" + part + "Array");
        EngineLoop.Frame();
        for (int i = 0; i < 2; i++) Make<Transform>("c" + i, row.transform);

        // Parsing runs under a comma-decimal culture; 4.5 still reads as 4.5 and x as 0.
        OnCommaDecimalLocale(() => disp.SendMessage("Show", "4.5,x"));
        // Reset is called directly, not by message; children added after start keep the values
        // Show gave them, as checked below.
        disp.Reset();
        Assert.Equal(4.5f, Read(row.transform.GetChild(0), part).x);
        Assert.Equal(0, Read(row.transform.GetChild(1), part).x);
    }
}
