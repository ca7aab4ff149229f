// Stand-in for DOTween (DG.Tweening): tweens of a getter/setter pair over a duration with
// DOTween's default OutQuad ease, advanced each frame by a hidden MonoBehaviour, with onComplete.
// Only the shortcuts the project calls.
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Ignore, Full3D, TopDown2D, Sideways2D }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        internal object target;
        internal float duration, elapsed;
        internal bool killed;

        public bool IsComplete() => killed;

        public void Kill() => killed = true;

        /// <summary>Moves the tween on by dt; true when it has ended.</summary>
        internal bool Advance(float dt)
        {
            if (killed) return true;
            elapsed += dt;
            float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
            Apply(t * (2 - t));
            if (t < 1) return false;
            killed = true;
            onComplete?.Invoke();
            return true;
        }

        internal abstract void Apply(float eased);
    }

    public class Tweener : Tween
    {
        readonly Action<float> apply;
        internal Tweener(float duration, Action<float> apply)
        {
            this.duration = duration;
            this.apply = apply;
            DOTweenComponent.Add(this);
        }
        internal override void Apply(float eased) => apply(eased);
    }

    /// <summary>The hidden object that advances every tween once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent instance;
        readonly List<Tween> tweens = new List<Tween>();

        internal static void Add(Tween t)
        {
            if (instance == null) instance = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            instance.tweens.Add(t);
        }

        internal static int Kill(object target)
        {
            int killed = 0;
            if (instance != null)
                foreach (Tween t in instance.tweens)
                    if (t.target == target && !t.killed) { t.Kill(); killed++; }
            return killed;
        }

        void Update()
        {
            foreach (Tween t in tweens.ToArray())
                if (t.Advance(Time.deltaTime)) tweens.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        static Tweener To(Transform target, Vector3 from, Vector3 to, float duration, Action<Vector3> set)
            => new Tweener(duration, e => set(Vector3.LerpUnclamped(from, to, e))) { target = target };

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => To(target, target.position, endValue, duration, v => target.position = v);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => To(target, target.localScale, endValue, duration, v => target.localScale = v);

        /// <summary>Rotates each euler angle the short way round to the end value.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.eulerAngles;
            Vector3 to = new Vector3(from.x + Delta(from.x, endValue.x), from.y + Delta(from.y, endValue.y), from.z + Delta(from.z, endValue.z));
            return To(target, from, to, duration, v => target.rotation = Quaternion.Euler(v));
        }

        /// <summary>Kills the target's running tweens where they are, without onComplete; gives how many.</summary>
        public static int DOKill(this Component target) => DOTweenComponent.Kill(target);

        static float Delta(float from, float to)
        {
            float d = Mathf.Repeat(to - from, 360);
            return d > 180 ? d - 360 : d;
        }

        /// <summary>Moves the target in local space from where it is through the path's waypoints, at even speed.</summary>
        public static Tweener DOLocalPath(this Transform target, Path path, float duration, PathMode pathMode = PathMode.Full3D)
        {
            var points = new List<Vector3> { target.localPosition };
            points.AddRange(path.wps);
            var lengths = new float[points.Count];
            for (int i = 1; i < points.Count; i++) lengths[i] = lengths[i - 1] + Vector3.Distance(points[i - 1], points[i]);
            float total = lengths[points.Count - 1];
            return new Tweener(duration, e =>
            {
                float d = e * total;
                int i = 1;
                while (i < points.Count - 1 && lengths[i] < d) i++;
                float segment = lengths[i] - lengths[i - 1];
                target.localPosition = segment <= 0 ? points[i] : Vector3.LerpUnclamped(points[i - 1], points[i], (d - lengths[i - 1]) / segment);
            });
        }
    }

    /// <summary>A path set in the Inspector: its waypoints and duration.</summary>
    public class DOTweenPath : MonoBehaviour
    {
        public float duration = 1;
        public List<Vector3> wps = new List<Vector3>();
    }
}

namespace DG.Tweening.Plugins { }

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
        internal readonly Vector3[] wps;

        public Path(PathType type, Vector3[] waypoints, int subdivisionsXSegment, Color? gizmoColor = null)
        {
            wps = waypoints;
        }
    }
}
