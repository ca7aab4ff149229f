/*
 * Checks the space player's behaviour pieces on the emulated scene. SpaceSrcBehaviour shows and
 * hides objects and plays a timeline segment for its computed time. The timeline, animation, path
 * and animator units are checked, along with the viewer that SpacePlayerManager builds with a
 * video player, a render texture and a fading panel. Director makes a 10 s PlayableDirector at a
 * given time. Player builds the canvases, panels and video resource, which the manager finds by
 * name on its first frame. Tests step time with EngineLoop and compare states, colors and
 * callbacks after each step.
 */
using System.Collections.Generic;
using DG.Tweening;
using SpacePlayer;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>Scene behaviours, behaviour units, and the player viewer with its video and fading panels.</summary>
public class SpacePlayerTests : SceneTest
{
    static PlayableDirector Director(double time = 0)
    {
        var director = Make<PlayableDirector>("timeline");
        director.duration = 10;
        director.time = time;
        return director;
    }

    [Fact]
    public void ExecuteShowsHidesPlaysTheSegmentAndFinishesAfterItsTime()
    {
        Transform shown = Make<Transform>("shown"), hidden = Make<Transform>("hidden"), both = Make<Transform>("both");
        shown.gameObject.SetActive(false);
        var behaviour = Make<SpaceSrcBehaviour>();
        behaviour.willShowTransforms = new[] { shown, both };
        // The object named both sits in both lists and must end up hidden, so hiding has to run
        // after showing.
        behaviour.willHideTransforms = new[] { hidden, both };
        // A segment from 1 s to 1.6 s with no given time means the behaviour is expected to last
        // 0.6 s.
        behaviour.timelineUnit = new BehaviourTimeLineUnit { playableDirector = Director(), startTime = 1, stopTime = 1.6f };
        Probe trigger = Probe.On(behaviour.eventTrigger, "OnVoid"), after = Probe.On(behaviour.eventAfterBehaviour, "OnVoid");
        EngineLoop.Frame();

        bool done = false;
        float start = Time.time;
        // Execute acts at once: it shows and hides, seeks the director to startTime and fires
        // eventTrigger. eventAfterBehaviour and the callback wait for the behaviour time to pass.
        behaviour.Execute(() => done = true);
        Assert.True(shown.gameObject.activeSelf);
        Assert.False(hidden.gameObject.activeSelf || both.gameObject.activeSelf);
        Assert.Equal(1, behaviour.timelineUnit.playableDirector.time);
        Assert.Single(trigger.got);
        Assert.Empty(after.got);

        Assert.True(EngineLoop.RunUntil(() => behaviour.HaveFinished, 3));
        Assert.True(done);
        Assert.Single(after.got);
        // The range is 0.6 s of segment plus room for frame steps.
        Assert.InRange(Time.time - start, 0.6f, 1f);
        Assert.Equal(PlayState.Paused, behaviour.timelineUnit.playableDirector.state);
        // The director is expected to be paused near stopTime; frame overshoot allows a little
        // past 1.6 s.
        Assert.InRange(behaviour.timelineUnit.playableDirector.time, 1.55, 1.9);
    }

    /// <summary>
    /// With no given time and an empty 0 to 0 segment, the result is the 0.5 s floor. A given 0.2 s
    /// is raised to 0.5. With no given time, the 1 to 3 segment gives 2. A given 1.5 is already
    /// above the floor and wins over the 3 s segment.
    /// </summary>
    [Theory]
    [InlineData(0f, 0f, 0f, 0.5f)]
    [InlineData(0.2f, 0f, 3f, 0.5f)]
    [InlineData(0f, 1f, 3f, 2f)]
    [InlineData(1.5f, 0f, 3f, 1.5f)]
    public void BehaviourTimeIsTheGivenTimeOrTheSegmentAtLeastHalfASecond(float given, float start, float stop, float expected)
    {
        var behaviour = Make<SpaceSrcBehaviour>();
        behaviour.behaviourTime = given;
        behaviour.timelineUnit.startTime = start;
        behaviour.timelineUnit.stopTime = stop;
        // The value is expected to be settled on the first frame, not when the fields are
        // assigned.
        EngineLoop.Frame();
        Assert.Equal(expected, behaviour.behaviourTime);
    }

    [Fact]
    public void UnitsPlayTheirSegmentClipAndPath()
    {
        var director = Director(7);
        var segment = new BehaviourTimeLineUnit { playableDirector = director, startTime = 2, stopTime = 4 };
        director.Play();
        // Played and then paused at 7 s, the director must be both sought back to the segment
        // start and resumed by segment.Play.
        director.Pause();
        segment.Play();
        Assert.Equal(2, director.time);
        Assert.Equal(PlayState.Playing, director.state);
        segment.Pause();
        Assert.Equal(PlayState.Paused, director.state);
        // Stop returns the director to the segment start, 2, not to 0.
        segment.Stop();
        Assert.Equal(2, director.time);

        var anim = Make<Animation>("figure");
        anim.clip = new AnimationClip { name = "idle", length = 5 };
        anim.AddClip(new AnimationClip { name = "wave", length = 5 }, "wave");
        // With no clipName, the default clip plays; a named clip then replaces it rather than
        // playing beside it.
        new BehaviourAnimationUnit { animation = anim }.Play();
        Assert.True(anim["idle"].enabled);
        new BehaviourAnimationUnit { animation = anim, clipName = "wave" }.Play();
        Assert.True(anim["wave"].enabled && !anim["idle"].enabled);

        Transform parent = Make<Transform>("parent"), target = Make<Transform>("target", parent);
        parent.position = new Vector3(10, 0, 0);
        var path = Make<DOTweenPath>("path");
        path.duration = 0.1f;
        path.wps.AddRange(new[] { new Vector3(1, 0, 0), new Vector3(1, 2, 0) });
        // The waypoints are local: after 0.3 s of a 0.1 s path, the target sits at (1,2,0) under a
        // parent at x 10, so its world x is 11.
        new BehaviourDOTweenPathUnit { targetTran = target, targetPath = path }.Play();
        EngineLoop.Run(0.3f);
        Assert.Equal(new Vector3(1, 2, 0), target.localPosition);
        Assert.Equal(new Vector3(11, 2, 0), target.position);
    }

    /// <summary>
    /// Float and Int take the parsed text over their default of 9. "True" sets the bool. "yes"
    /// leaves it false even though its default is true. A Trigger is set whatever the text is. No
    /// warning may be logged in any case.
    /// </summary>
    [Theory]
    [InlineData(AnimatorControllerParameterType.Float, "2.5", 2.5f)]
    [InlineData(AnimatorControllerParameterType.Int, "3", 3f)]
    [InlineData(AnimatorControllerParameterType.Bool, "True", 1f)]
    [InlineData(AnimatorControllerParameterType.Bool, "yes", 0f)]
    [InlineData(AnimatorControllerParameterType.Trigger, "", 1f)]
    public void AnimatorUnitSetsTheParameterOfItsTypeFromItsString(AnimatorControllerParameterType type, string value, float expected)
    {
        var animator = Make<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController
        {
            parameters = new[] { new AnimatorControllerParameter { name = "p", type = type, defaultBool = type == AnimatorControllerParameterType.Bool, defaultFloat = 9, defaultInt = 9 } },
        };
        new BehaviourAnimatorUnit { animator = animator, paraName = "p", paraType = type, value = value }.Play();
        float got = type == AnimatorControllerParameterType.Float ? animator.GetFloat("p")
            : type == AnimatorControllerParameterType.Int ? animator.GetInteger("p") : animator.GetBool("p") ? 1 : 0;
        Assert.Equal(expected, got);
        Assert.DoesNotContain(logs, l => l.StartsWith("Warning"));
    }

    /// <summary>The scene's canvases and panels, the "VideoPlayer" resource and the player with its space.</summary>
    static SpacePlayerManager Player(bool inPlayer)
    {
        // Layer 8 gets the name Screen, and the video object is expected to be put on that layer.
        LayerMask.layerNames[8] = "Screen";
        var source = new GameObject("VideoPlayerPrefab", typeof(VideoPlayer), typeof(AudioSource));
        // The prefab's audio starts disabled, so the later check proves PlayVideo enables it.
        source.GetComponent<AudioSource>().enabled = false;
        Resources.Register("VideoPlayer", source);
        Canvas extend = Make<Canvas>("ExtendCanvas"), control = Make<Canvas>("ControlCanvas");
        Make<RawImage>("VideoPanel", extend.transform).gameObject.SetActive(false);
        Make<Image>("FadingPanel", extend.transform).color = new Color(0, 0, 0, 0);
        // The panels carry the names the manager looks up: VideoPanel and FadingPanel under the
        // extend canvas, and RootPanel/BG under the control canvas.
        Make<Transform>("BG", Make<Transform>("RootPanel", control.transform));
        var space = Make<BaseSpace>("Space");
        // With a width of 3840, the render texture is expected at 3840 by 1080 and the camera
        // aspect at 3840/1080.
        space.pixelWidth = 3840;
        var manager = Make<SpacePlayerManager>("Player");
        manager.space = space;
        manager.inPlayer = inPlayer;
        manager.extendCanvas = extend;
        manager.controlCanvas = control;
        EngineLoop.Frame();
        return manager;
    }

    [Fact]
    public void ThePlayerStartsItsViewerThatPlaysVideoAndFadesBetweenScreens()
    {
        SpacePlayerManager manager = Player(true);
        var viewer = manager.viewer;
        Assert.NotNull(viewer.GetComponent<Head>());
        Transform extend = manager.extendCanvas.transform;
        var panel = extend.Find("VideoPanel").GetComponent<RawImage>();
        var fading = extend.Find("FadingPanel").GetComponent<Image>();
        GameObject bg = manager.controlCanvas.transform.Find("RootPanel/BG").gameObject, space = manager.space.gameObject;
        var video = viewer.transform.Find("VideoPlayer").GetComponent<VideoPlayer>();
        var audio = video.GetComponent<AudioSource>();
        var texture = (RenderTexture)panel.texture;
        Assert.Same(texture, video.targetTexture);
        Assert.Equal((3840, 1080), (texture.width, texture.height));
        Assert.Equal(8, video.gameObject.layer);
        var camera = Make<Camera>();
        viewer.SetRendererCameraParam(camera);
        Assert.Equal(3840f / 1080, camera.aspect);

        var lengths = new List<float>();
        // The registered URLs report lengths of 12 and 30 s, which the callbacks receive in play
        // order after a frame.
        VideoPlayer.RegisterUrl("file:///videos/a.mp4", 12);
        VideoPlayer.RegisterUrl("file:///videos/b.mp4", 30);
        viewer.PlayVideo("file:///videos/a.mp4", lengths.Add);
        audio.Play();
        Assert.True(video.isPlaying && audio.enabled);
        Assert.Equal("file:///videos/a.mp4", video.url);
        EngineLoop.Frame();
        // StopVideo must also stop the audio that the test started by hand.
        viewer.StopVideo();
        Assert.False(video.isPlaying || audio.isPlaying);

        viewer.PlayVideo("file:///videos/b.mp4", lengths.Add);
        EngineLoop.Frame();
        Assert.Equal(new[] { 12f, 30f }, lengths);
        // Fading out from the 3D screen brings the fading alpha to 1, then hides the space and
        // leaves the panel shown.
        viewer.FadeOutFrom3DSourceScreen(0.1f);
        Assert.True(EngineLoop.RunUntil(() => !space.activeSelf, 2));
        Assert.Equal(1, fading.color.a);
        Assert.True(fading.gameObject.activeSelf);

        // Fading in to video hides BG and shows the video panel at once, then fades the alpha to 0
        // and hides the fading panel.
        viewer.FadeInToVideoScreen(0.1f);
        Assert.False(bg.activeSelf);
        Assert.True(panel.gameObject.activeSelf && fading.gameObject.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => !fading.gameObject.activeSelf, 2));
        Assert.Equal(0, fading.color.a);

        // The video keeps playing through the fade out; it stops and the panel hides only when the
        // fade ends, with the panel at opaque black.
        viewer.FadeOutFromVideoScreen(0.1f);
        Assert.True(fading.gameObject.activeSelf && video.isPlaying);
        Assert.True(EngineLoop.RunUntil(() => !panel.gameObject.activeSelf, 2));
        Assert.False(video.isPlaying);
        Assert.Equal(new Color(0, 0, 0, 1), fading.color);

        // A stray white half-alpha color is set first, which shows that FadeInTo3DSourceScreen
        // resets to opaque black before fading to clear.
        fading.color = new Color(1, 1, 1, 0.5f);
        viewer.FadeInTo3DSourceScreen(0.1f);
        Assert.True(space.activeSelf);
        Assert.Equal(new Color(0, 0, 0, 1), fading.color);
        Assert.True(EngineLoop.RunUntil(() => !fading.gameObject.activeSelf, 2));
        Assert.Equal(new Color(0, 0, 0, 0), fading.color);
    }

    [Fact]
    public void OutsideThePlayerNoVideoIsMadeButThePanelsAreFound()
    {
        // Outside the player no video object or texture is made, yet the fade still works on the
        // panels found by name.
        SpacePlayerManager manager = Player(false);
        Assert.Null(manager.viewer.transform.Find("VideoPlayer"));
        Assert.Null(manager.extendCanvas.transform.Find("VideoPanel").GetComponent<RawImage>().texture);
        manager.viewer.FadeOutFrom3DSourceScreen(0.05f);
        Assert.True(EngineLoop.RunUntil(() => !manager.space.gameObject.activeSelf, 2));
    }
}
