/*
 * Tests compare colours exactly through Same, and C parses "r,g,b,a" strings from theory data.
 * Build gives the alpha, gradient and brightness displays renderers that share one material, plus
 * a light display. The tests then check that each display colours its renderer's own material and
 * leaves the shared one at start. The force and torque theories read the pushes a Rigidbody
 * records, and a display without a body must log and not fire its starting event.
 */
using System.Linq;
using UnityEngine;
using Wormhole;
using Xunit;

/// <summary>Displays that colour renderers, light lights and push rigid bodies.</summary>
public class DisplayMaterialPhysicsTests : SceneTest
{
    /// <summary>
    /// The shared material starts with this colour, and Reset must bring every renderer back to it.
    /// </summary>
    static readonly Color start = new Color(1, 0.8f, 0.6f, 1);

    static void Same(Color expected, Color actual) => Assert.True(expected == actual, "expected " + expected + ", got " + actual);

    static Color C(string s)
    {
        // Invariant culture keeps "0.8" parsing the same whatever the machine's locale.
        float[] f = s.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        return new Color(f[0], f[1], f[2], f[3]);
    }

    static void BlackToWhite(Gradient g)
        => g.SetKeys(new[] { new GradientColorKey(Color.black, 0), new GradientColorKey(Color.white, 1) },
            new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });

    static MeshRenderer Rend(string name, Material shared, Transform parent = null)
    {
        var r = Make<MeshRenderer>(name, parent);
        r.sharedMaterial = shared;
        return r;
    }

    /// <summary>The displays as a scene file would give them: fields set before Awake.</summary>
    (DispFloatToAlpha, DispFloatToColor, DispFloatToColorBrightness, DispFloatToLightIntensity, Material) Build()
    {
        // The alpha holder stays inactive while targetRenderer is set, so the display's Awake
        // already sees it.
        var shared = new Material(Shader.Find("Standard")) { color = start };
        var holder = new GameObject("alpha");
        holder.SetActive(false);
        var alpha = holder.AddComponent<DispFloatToAlpha>();
        alpha.targetRenderer = Rend("a", shared);
        holder.SetActive(true);
        var color = Make<DispFloatToColor>();
        color.targetRenderers = new Renderer[] { Rend("c", shared) };
        BlackToWhite(color.gradient);
        var bright = Make<DispFloatToColorBrightness>();
        bright.targetRenderers = new Renderer[] { Rend("b", shared) };
        var light = Make<DispFloatToLightIntensity>();
        light.targetLight = Make<Light>("lamp");
        EngineLoop.Frame();
        return (alpha, color, bright, light, shared);
    }

    [Fact]
    public void FloatSetsAlphaGradientBrightnessAndIntensityAndResetPutsThemBack()
    {
        var (alpha, color, bright, light, shared) = Build();
        var all = new DisplayBase[] { alpha, color, bright, light };
        foreach (DisplayBase d in all) d.SendMessage("Show", 0.5f);
        // Brightness gets Show 0.5 a second time. The result is still start × 0.5, so it scales
        // the stored colour rather than its own last output.
        bright.SendMessage("Show", 0.5f);

        Same(new Color(1, 0.8f, 0.6f, 0.5f), alpha.targetRenderer.material.color);
        // Halfway along the black-to-white gradient is mid grey.
        Same(new Color(0.5f, 0.5f, 0.5f, 1), color.targetRenderers[0].material.color);
        // Brightness scales the RGB of start (1, 0.8, 0.6) by 0.5 and also sets alpha to 0.5.
        Same(new Color(0.5f, 0.4f, 0.3f, 0.5f), bright.targetRenderers[0].material.color);
        Assert.Equal(0.5f, light.targetLight.intensity);
        // The shared material keeps start, so the displays write only per-renderer materials.
        Same(start, shared.color);

        foreach (DisplayBase d in all) d.SendMessage("Reset");
        foreach (Renderer r in new[] { alpha.targetRenderer, color.targetRenderers[0], bright.targetRenderers[0] }) Same(start, r.material.color);
        // Reset puts light intensity back to 1.
        Assert.Equal(1f, light.targetLight.intensity);
    }

    /// <summary>
    /// which picks 0 alpha, 1 gradient, 2 brightness. Values are clamped to 0..1: alpha 2 gives 1
    /// and -1 gives 0; gradient 3 gives white and -1 black; brightness 4 gives start unchanged and
    /// -1 zeroes every channel, alpha included.
    /// </summary>
    [Theory]
    [InlineData(0, 2f, "1,0.8,0.6,1")]
    [InlineData(0, -1f, "1,0.8,0.6,0")]
    [InlineData(1, 3f, "1,1,1,1")]
    [InlineData(1, -1f, "0,0,0,1")]
    [InlineData(2, 4f, "1,0.8,0.6,1")]
    [InlineData(2, -1f, "0,0,0,0")]
    public void ValuesOutside0To1AreClamped(int which, float value, string expected)
    {
        var (alpha, color, bright, _, _) = Build();
        DisplayBase d = which == 0 ? alpha : which == 1 ? color : (DisplayBase)bright;
        d.SendMessage("Show", value);
        Renderer r = which == 0 ? alpha.targetRenderer : which == 1 ? color.targetRenderers[0] : bright.targetRenderers[0];
        Same(C(expected), r.material.color);
    }

    /// <summary>The renderers share one material; each gets its own colour and the shared one keeps its.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FloatsStringColoursRenderersAlongTheGradient(bool average)
    {
        var shared = new Material(Shader.Find("Standard")) { color = Color.red };
        var row = new GameObject("row");
        for (int i = 0; i < 3; i++) Rend("r" + i, shared, row.transform);
        var disp = row.AddComponent<DispFloatsStringToColorArray>();
        disp.averageToTarget = average;
        disp.normalizationRatio = 0.1f;
        BlackToWhite(disp.gradient);
        EngineLoop.Frame();

        // With normalizationRatio 0.1, "0,10" gives 0 and 1. Without averaging, r0 gets black and
        // r1 white, and r2, which has no value, keeps red. With averaging, the two values spread
        // over three renderers as black, black, white.
        disp.SendMessage("Show", "0,10");
        Renderer[] r = row.GetComponentsInChildren<Renderer>();
        Same(Color.black, r[0].material.color);
        Same(average ? Color.black : Color.white, r[1].material.color);
        Same(average ? Color.white : Color.red, r[2].material.color);
        Same(Color.red, shared.color);

        disp.SendMessage("Reset");
        // Reset gives every renderer back the shared material's red.
        Assert.All(r, x => Same(Color.red, x.material.color));
    }

    /// <summary>The body is turned 90° about Y, so a relative X goes to world -Z and a relative Z to world X.</summary>
    [Theory]
    [InlineData(false, false, AxisXYZ.X, "6,0,0")]
    [InlineData(false, true, AxisXYZ.Y, "0,6,0")]
    [InlineData(false, true, AxisXYZ.Z, "6,0,0")]
    [InlineData(true, true, AxisXYZ.X, "0,0,-6")]
    [InlineData(true, false, AxisXYZ.Y, "0,6,0")]
    [InlineData(true, false, AxisXYZ.Z, "0,0,6")]
    public void FloatPushesOrTurnsTheBodyOnItsAxis(bool torque, bool relative, AxisXYZ axis, string expected)
    {
        var body = Make<Rigidbody>("body");
        // The expected vectors rely on this 90° turn about Y.
        body.transform.localEulerAngles = new Vector3(0, 90, 0);
        DisplayBase disp;
        if (torque)
        {
            var t = Make<DispFloatToTorque>();
            // The impulse is 2 × 3 = 6 along the chosen axis. A non-relative axis is in world
            // space; a relative X becomes world -Z and a relative Z becomes world X.
            t.targetRigidboy = body; t.relative = relative; t.torqueAxis = axis; t.forceMode = ForceMode.Impulse; t.floatToTorqueScale = 3;
            disp = t;
        }
        else
        {
            var f = Make<DispFloatToForce>();
            f.targetRigidboy = body; f.relative = relative; f.forceAxis = axis; f.forceMode = ForceMode.Impulse; f.floatToForceScale = 3;
            disp = f;
        }
        EngineLoop.Frame();

        disp.SendMessage("Show", 2f);
        // Assert.Single requires exactly one recorded push of the chosen kind, and the other list
        // must stay empty.
        var got = Assert.Single(torque ? body.torques : body.forces);
        DisplayTransformTests.Near(DisplayTransformTests.V(expected), got.value);
        Assert.Equal(ForceMode.Impulse, got.mode);
        Assert.Empty(torque ? body.forces : body.torques);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void WithoutABodyItLogsAndDoesNothing(bool torque)
    {
        // No targetRigidboy is set.
        DisplayBase disp = torque ? Make<DispFloatToTorque>() : (DisplayBase)Make<DispFloatToForce>();
        // The starting event must not fire when there is no body to push.
        var probe = Probe.On(disp.startingEvent, "OnVoid");
        EngineLoop.Frame();

        disp.SendMessage("Show", 1f);
        Assert.True(Logged("没有指定targetRigidboy"));
        Assert.Empty(probe.got);
    }
}
