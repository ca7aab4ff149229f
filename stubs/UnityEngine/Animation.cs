// Part of the stand-in for the Unity engine: legacy Animation and the Animator as data holders of
// time and speed; no pose is applied. They derive from MonoBehaviour here (Behaviour in Unity) only
// so that EngineLoop sends them Update, where a playing clip or state advances by Time.deltaTime
// times its speed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The host sets the length, as the imported clip would give it.</summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1;
        public float length => clip.length;
    }

    public class Animation : MonoBehaviour
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        AnimationClip defaultClip;

        public AnimationState this[string name] => states.Find(s => s.name == name);

        public bool isPlaying => states.Exists(s => s.enabled);

        /// <summary>The default clip; it has a state of its own, as in the Inspector.</summary>
        public AnimationClip clip
        {
            get => defaultClip;
            set
            {
                defaultClip = value;
                if (value != null && this[value.name] == null) AddClip(value, value.name);
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { clip = clip, name = newName });
        }

        public bool Play() => defaultClip != null && Play(defaultClip.name);

        /// <summary>Stops the other states; a state already playing goes on from its time.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in states)
                if (s != state && s.enabled) Stop(s);
            state.enabled = true;
            return true;
        }

        /// <summary>Stops every state and rewinds it.</summary>
        public void Stop() => states.ForEach(Stop);

        static void Stop(AnimationState s)
        {
            s.enabled = false;
            s.time = 0;
        }

        /// <summary>A playing state that reaches its end stops and rewinds (WrapMode.Once).</summary>
        void Update()
        {
            foreach (AnimationState s in states)
                if (s.enabled && s.speed != 0 && (s.time += Time.deltaTime * s.speed) >= s.length) Stop(s);
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
    }

    /// <summary>
    /// The host fills it as the controller asset would: one state per clip, named by the clip, the
    /// first being the default state, and the declared parameters.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    /// <summary>One layer, no transitions; the current state's normalized time advances with speed.</summary>
    public class Animator : MonoBehaviour
    {
        RuntimeAnimatorController controller;
        float[] values = new float[0];
        int state;
        float normalizedTime;

        public float speed { get; set; } = 1;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                values = parameters.Select(p => p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                    : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultBool ? 1f : 0f).ToArray();
                state = 0;
                normalizedTime = 0;
            }
        }

        public AnimatorControllerParameter[] parameters => controller?.parameters ?? new AnimatorControllerParameter[0];

        AnimationClip[] clips => controller?.animationClips ?? new AnimationClip[0];

        static int Hash(string s) => s.GetHashCode();

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
        public void SetInteger(string name, int value) => Set(name, AnimatorControllerParameterType.Int, value);
        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value ? 1 : 0);
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 1);
        public float GetFloat(string name) => Get(name, AnimatorControllerParameterType.Float);
        public int GetInteger(string name) => (int)Get(name, AnimatorControllerParameterType.Int);
        public bool GetBool(string name) => Get(name, AnimatorControllerParameterType.Bool) != 0;

        /// <summary>
        /// A parameter that is not declared, or is declared with another type, is left alone with a
        /// warning; a trigger is also read and set as a bool, as in Unity.
        /// </summary>
        int Find(string name, AnimatorControllerParameterType type)
        {
            int i = Array.FindIndex(parameters, p => p.name == name);
            if (i < 0) Debug.LogWarning("Parameter '" + name + "' does not exist.");
            else if (parameters[i].type != type && !(type == AnimatorControllerParameterType.Bool && parameters[i].type == AnimatorControllerParameterType.Trigger)) Debug.LogWarning("Parameter '" + name + "' is not of type " + type + ".");
            else return i;
            return -1;
        }

        void Set(string name, AnimatorControllerParameterType type, float value)
        {
            int i = Find(name, type);
            if (i >= 0) values[i] = value;
        }

        float Get(string name, AnimatorControllerParameterType type)
        {
            int i = Find(name, type);
            return i >= 0 ? values[i] : 0;
        }

        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (state >= clips.Length) return default;
            string name = clips[state].name;
            return new AnimatorStateInfo { fullPathHash = Hash("Base Layer." + name), length = clips[state].length, normalizedTime = normalizedTime };
        }

        /// <summary>Goes to the state with that full-path or short-name hash, at normalizedTime when one is given.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int i = Array.FindIndex(clips, c => Hash("Base Layer." + c.name) == stateNameHash || Hash(c.name) == stateNameHash);
            if (i < 0)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            if (!float.IsNegativeInfinity(normalizedTime)) this.normalizedTime = normalizedTime;
            else if (i != state) this.normalizedTime = 0;
            state = i;
        }

        /// <summary>Advances the current state by deltaTime times speed.</summary>
        public void Update(float deltaTime)
        {
            if (state < clips.Length && clips[state].length > 0) normalizedTime += deltaTime * speed / clips[state].length;
        }

        void Update() => Update(Time.deltaTime);
    }
}
