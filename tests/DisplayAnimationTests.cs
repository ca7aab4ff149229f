/*
 * Tests drive the animation displays by SendMessage and step the engine loop so they can apply.
 * Each test builds a target (Animation, Animator or PlayableDirector), wires a display to it and
 * runs one frame so it can initialise. It then checks time, speed and play state after Show and
 * Reset. The two timeline tests share the Timeline helper, which builds a display with a value
 * ratio of 2.
 */
using UnityEngine;
using UnityEngine.Playables;
using Wormhole;
using Xunit;

/// <summary>Displays that seek Animation, Animator and Timeline time, or play a stretch of a timeline.</summary>
public class DisplayAnimationTests : SceneTest
{
    [Fact]
    public void FloatSeeksTheClipAndHoldsItUntilReset()
    {
        var anim = Make<Animation>("figure");
        anim.AddClip(new AnimationClip { name = "wave", length = 2 }, "wave");
        var disp = Make<DispFloatToAnimation>();
        disp.targetAnimation = anim;
        disp.targetClipName = "wave";
        // Clip time is the shown value times valueRatio, clamped to the clip length. Show 0.5
        // gives 1 second; Show 5 would give 10 but stops at the length of 2.
        disp.valueRatio = 2;
        EngineLoop.Frame();

        disp.SendMessage("Show", 0.5f);
        EngineLoop.Run(0.05f);
        Assert.Equal(1f, anim["wave"].time);
        Assert.True(anim.isPlaying);
        disp.SendMessage("Show", 5f);
        EngineLoop.Run(0.05f);
        Assert.Equal(2f, anim["wave"].time);

        // Reset leaves the clip stopped, at time 0 and at speed 1, so a seek cannot leave it
        // frozen.
        disp.SendMessage("Reset");
        Assert.False(anim.isPlaying);
        Assert.Equal(0f, anim["wave"].time);
        Assert.Equal(1f, anim["wave"].speed);

        // A clip name the Animation lacks makes Show log the asserted message; the space before
        // the bracket is part of the expected text.
        disp.targetClipName = "none";
        disp.SendMessage("Show", 0.5f);
        Assert.True(Logged("targetAnimation[targetClipName ] != null"));
    }

    [Fact]
    public void FloatSeeksTheAnimatorStateAndFreezesItUntilReset()
    {
        var animator = Make<Animator>("figure");
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "walk", length = 2 } } };
        var disp = Make<DispFloatToAnimator>();
        disp.targetAnimator = animator;
        // With ratio 0.5 and a 2-second clip, Show 1.2 gives 0.6 seconds, normalized 0.3; Show 10
        // gives 5 seconds, clamped to normalized 1.
        disp.valueRatio = 0.5f;
        EngineLoop.Frame();

        disp.SendMessage("Show", 1.2f);
        EngineLoop.Run(0.05f);
        Assert.Equal(0.3f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 4);
        // Speed 0 is what holds the state at the sought point.
        Assert.Equal(0f, animator.speed);
        disp.SendMessage("Show", 10f);
        Assert.Equal(1f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime, 4);

        // After Reset the speed is back to 1, and 0.05 seconds later the normalized time is past
        // 1, so playback goes on from the held point rather than restarting.
        disp.SendMessage("Reset");
        EngineLoop.Run(0.05f);
        Assert.Equal(1f, animator.speed);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1f);
    }

    /// <summary>
    /// Builds a display with ratio 2 on the given director and runs one frame so it is ready before
    /// the first Show.
    /// </summary>
    DispFloatToTimeline Timeline(PlayableDirector director)
    {
        var disp = Make<DispFloatToTimeline>();
        disp.playableDirector = director;
        disp.valueRatio = 2;
        EngineLoop.Frame();
        return disp;
    }

    [Fact]
    public void FloatSeeksTheTimelineAndHoldsItUntilReset()
    {
        var director = Make<PlayableDirector>("timeline");
        director.duration = 10;
        DispFloatToTimeline disp = Timeline(director);

        disp.SendMessage("Show", 1.5f);
        EngineLoop.Run(0.05f);
        // 1.5 × 2 = 3 seconds. The director stays Playing while its root playable has speed 0,
        // which holds the frame.
        Assert.Equal(3, director.time, 6);
        Assert.Equal(PlayState.Playing, director.state);
        Assert.Equal(0, director.playableGraph.GetRootPlayable(0).GetSpeed());
        disp.SendMessage("Show", 8f);
        // 8 × 2 = 16 is clamped to the duration of 10.
        Assert.Equal(10, director.time, 6);

        disp.SendMessage("Reset");
        Assert.Equal(0, director.time);
        Assert.Equal(PlayState.Paused, director.state);
    }

    [Fact]
    public void ShowPlaysFromTheStartTimeToTheEndTimeThenPauses()
    {
        var director = Make<PlayableDirector>("timeline");
        director.duration = 10;
        DispFloatToTimeline disp = Timeline(director);
        // Show with no value plays from the start time to the end time at speed 1 and then pauses.
        // The asserted range allows overshoot of up to one frame past 1.3.
        disp.SetTimeOfStarting(1);
        disp.SetTimeOfEnding(1.3f);

        disp.SendMessage("Show");
        Assert.Equal(1, director.time, 6);
        Assert.Equal(1, director.playableGraph.GetRootPlayable(0).GetSpeed());
        Assert.True(EngineLoop.RunUntil(() => director.state == PlayState.Paused, 3));
        Assert.InRange(director.time, 1.29, 1.7);
        // Once paused, the director holds its time; a later Play from outside still resumes it.
        double paused = director.time;
        EngineLoop.Run(0.05f);
        Assert.Equal(paused, director.time);
        director.Play();
        EngineLoop.Run(0.05f);
        Assert.Equal(PlayState.Playing, director.state);
    }
}
