/*
 * Tests build spawners and arrangers through Built, so their fields are in place before Awake,
 * then read the children's local positions. Card makes a renderer whose bounds give the cell size
 * and can be offset from the pivot. AllNear checks space-separated "x,y" or "x,y,z" positions
 * against the children in order. Count and numbered spawning, row ranking, show/hide, following
 * and tweening are covered, with destroyed objects counted only after a frame.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Wormhole;
using Xunit;

/// <summary>Displays that spawn copies of prefabs and arrange, show, hide and move existing objects.</summary>
public class DisplaySpawnArrangeTests : SceneTest
{
    /// <summary>
    /// Positions count as equal within 0.001.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
        => Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);

    static Vector3 V(string s)
    {
        float[] f = s.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        // Two-value strings get z = 0.
        return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0);
    }

    /// <summary>A component whose fields are set before Awake, as a scene file gives them.</summary>
    static T Built<T>(string name, Action<T> set, Transform parent = null) where T : Component
    {
        // The object stays inactive while set runs, so Awake sees the fields as a scene load would
        // supply them.
        var g = new GameObject(name);
        g.SetActive(false);
        g.transform.SetParent(parent, false);
        T c = g.AddComponent<T>();
        set(c);
        g.SetActive(true);
        return c;
    }

    /// <summary>An object with a renderer of the given size whose centre is shifted from the pivot.</summary>
    static Transform Card(string name, Vector3 size, Vector3 shift, bool active = true, Transform parent = null)
    {
        MeshRenderer r = Make<MeshRenderer>(name, parent);
        // The bounds are centred at the pivot plus shift. Their size is what the layouts read as
        // the cell's width and height.
        r.bounds = new Bounds(r.transform.position + shift, size);
        r.gameObject.SetActive(active);
        return r.transform;
    }

    static void AllNear(string expected, Transform parent)
    {
        Vector3[] want = expected.Split(' ').Select(V).ToArray();
        // The child count must match as well, so extra or missing copies fail.
        Assert.Equal(want.Length, parent.childCount);
        for (int i = 0; i < want.Length; i++) Near(want[i], parent.GetChild(i).localPosition);
    }

    DispIntToPrefabCountSpawn CountSpawner(Transform prefab, AlignType align, bool delta, Transform spawnParent = null, float scale = 1)
        => Built<DispIntToPrefabCountSpawn>("spawner", s =>
        {
            s.targetPrefab = prefab;
            s.scaleRatio = scale;
            s.spawnParent = spawnParent;
            s.alignType = align;
            s.showAsDelta = delta;
            // maxCount 5, two per row, gap 0.5, written by serialized field name.
            JsonUtility.FromJsonOverwrite("{\"maxCount\":5,\"maxInARow\":2,\"gap\":0.5}", s);
        });

    [Fact]
    public void CountSpawnCopiesTheHiddenPrefabOntoTheGridAndResetDestroysThem()
    {
        // The prefab is hidden, 2 wide and 1 tall, with its centre 0.5 above the pivot. Scale 2
        // makes each copy a 4 × 2 cell with a 1-unit shift.
        Transform prefab = Card("card", new Vector3(2, 1, 1), new Vector3(0, 0.5f, 0), false);
        var spawner = CountSpawner(prefab, AlignType.TopLeft, false, null, 2);
        EngineLoop.Frame();

        // Show is not a delta here, so a second Show 3 keeps three copies, not six.
        spawner.SendMessage("Show", 3);
        spawner.SendMessage("Show", 3);
        EngineLoop.Frame();
        Assert.Equal(3, spawner.transform.childCount);
        Transform first = spawner.transform.GetChild(0);
        Assert.True(first.gameObject.activeSelf && first.name == "card(Clone)" && first.GetComponent<Renderer>() != null);
        Assert.False(prefab.gameObject.activeSelf);
        // TopLeft, first copy: x = half width 2 + gap 0.5 = 2.5; y = -(1 + 0.5) - shift 1 = -2.5.
        // The second copy is one width plus a gap to the right, at 7. The third is one height plus
        // a gap lower, at -5.
        Near(V("2.5,-2.5"), first.localPosition);
        Near(V("7,-2.5"), spawner.transform.GetChild(1).localPosition);
        Near(V("2.5,-5"), spawner.transform.GetChild(2).localPosition);

        // 9 is capped at maxCount 5. The first copy is destroyed, so the copies are rebuilt on
        // each Show.
        spawner.SendMessage("Show", 9);
        EngineLoop.Frame();
        Assert.Equal(5, spawner.transform.childCount);
        Assert.True(first == null);

        spawner.SendMessage("Reset");
        EngineLoop.Frame();
        Assert.Equal(0, spawner.transform.childCount);
    }

    /// <summary>
    /// For a 2 × 1 card and gap 0.5, Left starts at 1.5 and steps 2.5 across. Center spreads the
    /// two-wide row as ±1.25 and the single last copy at 0. Top starts at -1, Middle splits rows at
    /// ±0.75, and Bottom stacks upward from 1.
    /// </summary>
    [Theory]
    [InlineData(AlignType.TopLeft, "1.5,-1 4,-1 1.5,-2.5")]
    [InlineData(AlignType.TopCenter, "-1.25,-1 1.25,-1 0,-2.5")]
    [InlineData(AlignType.TopRight, "-1.5,-1 -4,-1 -1.5,-2.5")]
    [InlineData(AlignType.MiddleLeft, "1.5,-0.75 4,-0.75 1.5,0.75")]
    [InlineData(AlignType.MiddleCenter, "-1.25,-0.75 1.25,-0.75 0,0.75")]
    [InlineData(AlignType.MiddleRight, "-1.5,-0.75 -4,-0.75 -1.5,0.75")]
    [InlineData(AlignType.BottomLeft, "1.5,1 4,1 1.5,2.5")]
    [InlineData(AlignType.BottomCenter, "-1.25,1 1.25,1 0,2.5")]
    [InlineData(AlignType.BottomRight, "-1.5,1 -4,1 -1.5,2.5")]
    public void ThreeCopiesTwoInARowAreSpacedByWidthAcrossAndHeightDown(AlignType align, string expected)
    {
        var spawner = CountSpawner(Card("card", new Vector3(2, 1, 1), Vector3.zero, false), align, false);
        spawner.Show(3);
        AllNear(expected, spawner.transform);
    }

    /// <summary>
    /// As deltas, 1 gives one centred copy, +2 gives three, +4 caps at five, and -3 leaves two
    /// relaid as one row at y 0. The copies go under the given holder, and no error is logged.
    /// </summary>
    [Fact]
    public void DeltaCountsAddUpToMaxCountAndRelayTheCopiesUnderAnotherParent()
    {
        Transform holder = Make<Transform>("holder");
        var spawner = CountSpawner(Card("card", new Vector3(2, 1, 1), Vector3.zero, false), AlignType.MiddleCenter, true, holder);
        spawner.Show(1);
        Near(Vector3.zero, holder.GetChild(0).localPosition);
        spawner.Show(2);
        AllNear("-1.25,-0.75 1.25,-0.75 0,0.75", holder);
        spawner.Show(4);
        Assert.Equal(5, holder.childCount);
        spawner.Show(-3);
        EngineLoop.Frame();
        AllNear("-1.25,0 1.25,0", holder);
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void NumSpawnCopiesPrefabIAtTheReferencePoseHidesAndResets()
    {
        Transform cube = Card("cube", Vector3.one, Vector3.zero, false);
        Transform ball = Card("ball", Vector3.one, Vector3.zero, false);
        Transform reference = Make<Transform>("ref");
        reference.position = new Vector3(1, 2, 3);
        reference.eulerAngles = new Vector3(0, 90, 0);
        reference.localScale = Vector3.one * 2;
        var spawner = Built<DispIntToPrefabNumSpawn>("spawner", s =>
        {
            s.targetPrefabs = new[] { cube, ball };
            s.refTransform = reference;
            s.maxCount = 3;
        });
        var started = Probe.On(spawner.startingEvent, "OnVoid");
        EngineLoop.Frame();

        // Each Show copies targetPrefabs at that index at the reference position, rotation and
        // scale, so the children are ball then cube.
        spawner.SendMessage("Show", 1);
        spawner.SendMessage("Show", 0);
        Transform copy = spawner.transform.GetChild(0);
        Assert.Equal(new[] { "ball(Clone)", "cube(Clone)" }, spawner.transform.Cast<Transform>().Select(t => t.name));
        Assert.True(copy.gameObject.activeSelf);
        Near(reference.position, copy.position);
        Near(reference.forward, copy.forward);
        Near(reference.localScale, copy.localScale);

        // Hide 0 turns off the renderer of the first child, the ball copy, and leaves the cube
        // copy shown.
        spawner.SendMessage("Hide", 0);
        Assert.False(copy.GetComponent<Renderer>().enabled);
        Assert.True(spawner.transform.GetChild(1).GetComponent<Renderer>().enabled);

        spawner.SendMessage("Show", 2);
        // Index 2 is out of range and logs. The starting event still counted three Shows,
        // including this one.
        Assert.True(Logged("超出数组容量"));
        Assert.Equal(3, started.got.Count);

        spawner.SendMessage("Reset");
        EngineLoop.Frame();
        Assert.Equal(0, spawner.transform.childCount);
    }

    /// <summary>
    /// The shows spawn ball, cube, ball, and 7 adds none. With deletion the oldest ball goes,
    /// leaving cube then ball; without it the third is refused and ball then cube remain.
    /// </summary>
    [Theory]
    [InlineData(true, "cube(Clone) ball(Clone)")]
    [InlineData(false, "ball(Clone) cube(Clone)")]
    public void NumSpawnAtMaxCountDropsTheOldestOrStops(bool deleteWhenOverMax, string kept)
    {
        var spawner = Built<DispIntToPrefabNumSpawn>("spawner", s =>
        {
            s.targetPrefabs = new[] { Card("cube", Vector3.one, Vector3.zero), Card("ball", Vector3.one, Vector3.zero) };
            s.maxCount = 2;
            s.deleteWhenOverMax = deleteWhenOverMax;
        });
        foreach (int i in new[] { 1, 0, 1, 7 }) spawner.Show(i);
        EngineLoop.Frame();
        Assert.Equal(kept, string.Join(" ", spawner.transform.Cast<Transform>().Select(t => t.name)));
    }

    /// <summary>
    /// With unit cards, maxInARow 2 and gap 0.5, a sits at (1,-1). b's cell centre is 2.5, but its
    /// bounds are shifted 0.2, so its pivot goes to 2.3. c starts row two at -1 - 1.5 = -2.5. The
    /// inactive child is skipped and left at zero.
    /// </summary>
    [Fact]
    public void RowRankLaysOutTheActiveChildrenAndFollowsNewOnes()
    {
        var rank = Built<DispTransformsToRowRank>("rank", r =>
        {
            JsonUtility.FromJsonOverwrite("{\"maxInARow\":2,\"gap\":0.5,\"autoUpdate\":true}", r);
        });
        Transform a = Card("a", Vector3.one, Vector3.zero, true, rank.transform);
        Transform hidden = Card("hidden", Vector3.one, Vector3.zero, false, rank.transform);
        Transform b = Card("b", Vector3.one, new Vector3(0.2f, 0, 0), true, rank.transform);
        Transform c = Card("c", Vector3.one, Vector3.zero, true, rank.transform);
        EngineLoop.Frame();
        EngineLoop.Frame();

        Near(V("1,-1"), a.localPosition);
        Near(V("2.3,-1"), b.localPosition);
        Near(V("1,-2.5"), c.localPosition);
        Near(Vector3.zero, hidden.localPosition);

        // With autoUpdate on, a newly added child takes the next free slot, and earlier children
        // keep their places.
        Transform d = Card("d", Vector3.one, Vector3.zero, true, rank.transform);
        EngineLoop.Frame();
        EngineLoop.Frame();
        Near(V("2.5,-2.5"), d.localPosition);
        Near(V("2.3,-1"), b.localPosition);

        foreach (Transform t in new[] { a, hidden, b, c, d }) UnityEngine.Object.Destroy(t.gameObject);
        for (int i = 0; i < 5; i++) EngineLoop.Frame();
        // After every child is destroyed, the asserted message is logged only once over five
        // frames.
        Assert.Single(logs, l => l.Contains("没有合适的targetTransfroms来排布"));
    }

    [Fact]
    public void RowRankFitScalesEachChildIntoItsCellAndKeepsTheScaleOnTheNextShow()
    {
        // The rank itself is scaled by 2, and forceFixToSpace scales each child to fit its cell.
        var rank = Built<DispTransformsToRowRank>("rank", r => { r.forceFixToSpace = true; r.transform.localScale = Vector3.one * 2; });
        Transform big = Card("big", new Vector3(2, 4, 1), new Vector3(0.4f, 0, 0), true, rank.transform);
        Make<Transform>("empty", rank.transform);
        rank.Show();
        // A second Show leaves the scale at 0.5 instead of shrinking it again.
        rank.Show();
        Near(Vector3.one * 0.5f, big.localScale);
        Near(V("0.4,-0.5"), big.localPosition);
        // The child with no Renderer cannot be sized and is reported as the second object.
        Assert.True(Logged("第2个物体下面没有Renderer组件无法计算大小"));
    }

    [Fact]
    public void ShowHideSwitchesRenderersCollidersVideoAndAudioButNotTheExcluded()
    {
        Transform root = Make<Transform>("root");
        Transform kept = Card("kept", Vector3.one, Vector3.zero, true, root);
        Transform screen = Card("screen", Vector3.one, Vector3.zero, true, root);
        screen.gameObject.AddComponent<Collider>();
        var video = screen.gameObject.AddComponent<VideoPlayer>();
        var audio = screen.gameObject.AddComponent<AudioSource>();
        audio.clip = AudioClip.Create("sound", 44100, 1, 44100, false);
        var disp = Built<DispTransformsToShowHide>("showHide", d =>
        {
            d.targetTransform = root;
            d.exludeTransforms = new[] { kept };
        });

        disp.SendMessage("Hide");
        // Hide turns off renderers and colliders and stops video and audio on every non-excluded
        // object under root. The excluded one is not touched.
        Assert.False(screen.GetComponent<Renderer>().enabled || screen.GetComponent<Collider>().enabled || video.isPlaying || audio.isPlaying);
        Assert.True(kept.GetComponent<Renderer>().enabled);

        // Switch from hidden shows everything again and restarts video and audio.
        disp.SendMessage("Switch");
        Assert.True(screen.GetComponent<Renderer>().enabled && screen.GetComponent<Collider>().enabled && video.isPlaying && audio.isPlaying);

        // With ignoreColliders on, Switch changes renderers but leaves colliders enabled.
        disp.ignoreColliders = true;
        disp.SendMessage("Switch");
        Assert.False(screen.GetComponent<Renderer>().enabled);
        Assert.True(screen.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void FollowKeepsTheOffsetPoseLookingAtTheTargetUntilStopped()
    {
        Transform target = Make<Transform>("target");
        target.position = new Vector3(5, 0, 0);
        target.eulerAngles = new Vector3(0, 90, 0);
        Transform cam = Make<Transform>("cam");
        var follow = Make<DispTransformToFollow>("follow");
        // Speed 0 snaps at once. The offset (0,1,-2), turned with the target's 90° about Y,
        // becomes (-2,1,0), so cam lands at (3,1,0) and looks toward the target along (2,-1,0).
        JsonUtility.FromJsonOverwrite("{\"sourceTransformName\":\"cam\",\"targetFollowedTransformName\":\"target\",\"speed\":0,\"posOffset\":{\"x\":0,\"y\":1,\"z\":-2}}", follow);
        EngineLoop.Frame();

        Near(new Vector3(3, 1, 0), cam.position);
        Near(new Vector3(2, -1, 0).normalized, cam.forward);

        // A non-zero speed moves only part of the way each frame, then closes in on the new offset
        // position within 5 seconds.
        follow.speed = 5;
        target.position = new Vector3(5, 0, 10);
        EngineLoop.Frame();
        Assert.True(cam.position.z > 0 && cam.position.z < 10);
        Assert.True(EngineLoop.RunUntil(() => (cam.position - new Vector3(3, 1, 10)).magnitude < 0.01f, 5));

        // After Stop, target moves no longer move cam.
        follow.SendMessage("Stop");
        Vector3 stopped = cam.position;
        target.position = Vector3.zero;
        EngineLoop.Frame();
        Near(stopped, cam.position);
    }

    [Fact]
    public void TargetTakesThePoseAtOnceOrTweensToItOverTheDuration()
    {
        Transform goal = Make<Transform>("goal");
        goal.position = new Vector3(1, 2, 3);
        goal.eulerAngles = new Vector3(0, 45, 0);
        goal.localScale = Vector3.one * 3;
        Transform cube = Make<Transform>("cube");
        var disp = Make<DispTransformToTarget>("disp");
        // With alignRot and alighScale set, position, rotation and scale are all taken. With the
        // default duration the pose is taken at once, and endedEvent fires once.
        JsonUtility.FromJsonOverwrite("{\"targetTransformName\":\"cube\",\"alignRot\":true,\"alighScale\":true}", disp);
        Probe ended = Probe.On(disp.endedEvent, "OnVoid");
        EngineLoop.Frame();

        disp.SendMessage("Show", goal);
        Near(goal.position, cube.position);
        Near(goal.forward, cube.forward);
        Near(goal.localScale, cube.localScale);

        disp.SendMessage("Reset");
        // After Reset and with a 0.3 s duration, Show starts from the origin and moves partway
        // each frame. endedEvent fires a second time only when the pose is reached.
        disp.duration = 0.3f;
        disp.SendMessage("Show", goal);
        Near(Vector3.zero, cube.position);
        EngineLoop.Frame();
        Assert.True(cube.position.x > 0 && cube.position.x < 1);
        Assert.Single(ended.got);
        Assert.True(EngineLoop.RunUntil(() => cube.position == goal.position, 3));
        Assert.Equal(2, ended.got.Count);
    }
}
