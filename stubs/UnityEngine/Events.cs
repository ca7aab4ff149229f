// Stand-in for the Unity engine: UnityEvent with persistent calls (target, method name, optional
// static argument) as the Inspector saves them, and runtime listeners. UnityEventTools adds
// persistent calls the way the editor does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public object argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Each entry here is resolved by name and argument fit when the event fires. Unity's
        /// UnityEvent does not catch exceptions from listeners, so one that throws stops the calls
        /// after it, while here a throwing persistent method is logged and the rest still run.
        /// </summary>
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount() => persistentCalls.Count;
        public Object GetPersistentTarget(int index) => persistentCalls[index].target;
        public string GetPersistentMethodName(int index) => persistentCalls[index].methodName;

        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null || string.IsNullOrEmpty(call.methodName)) continue;
                object[] args = call.mode == PersistentListenerMode.Void ? new object[0]
                    : call.mode == PersistentListenerMode.EventDefined ? eventArgs
                    : new[] { call.argument };
                MethodInfo m = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == call.methodName && x.GetParameters().Length == args.Length
                        && x.GetParameters().Select(p => p.ParameterType).Zip(args, Fits).All(ok => ok));
                if (m == null)
                {
                    Debug.LogError("Invalid method " + call.methodName + " on " + call.target.name);
                    continue;
                }
                try { m.Invoke(call.target, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        static bool Fits(Type t, object value) => value == null ? !t.IsValueType : t.IsInstanceOfType(value);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        /// <summary>
        /// List.Remove drops only the first copy of a delegate added more than once, unlike Unity,
        /// which removes every registered copy.
        /// </summary>
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    /// <summary>Adds persistent calls to an event as the editor's Inspector does.</summary>
    public static class UnityEventTools
    {
        static void Add(UnityEventBase ev, Delegate call, PersistentListenerMode mode, object argument)
        {
            if (!(call.Target is UnityEngine.Object target))
                throw new ArgumentException("A persistent call needs a method of a UnityEngine.Object");
            ev.persistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, mode = mode, argument = argument });
        }

        public static void AddPersistentListener(UnityEvent ev, UnityAction call) => Add(ev, call, PersistentListenerMode.Void, null);
        public static void AddPersistentListener<T0>(UnityEvent<T0> ev, UnityAction<T0> call) => Add(ev, call, PersistentListenerMode.EventDefined, null);
        public static void AddVoidPersistentListener(UnityEventBase ev, UnityAction call) => Add(ev, call, PersistentListenerMode.Void, null);
        public static void AddIntPersistentListener(UnityEventBase ev, UnityAction<int> call, int argument) => Add(ev, call, PersistentListenerMode.Int, argument);
        public static void AddFloatPersistentListener(UnityEventBase ev, UnityAction<float> call, float argument) => Add(ev, call, PersistentListenerMode.Float, argument);
        public static void AddStringPersistentListener(UnityEventBase ev, UnityAction<string> call, string argument) => Add(ev, call, PersistentListenerMode.String, argument);
        public static void AddBoolPersistentListener(UnityEventBase ev, UnityAction<bool> call, bool argument) => Add(ev, call, PersistentListenerMode.Bool, argument);

        public static void AddObjectPersistentListener<T>(UnityEventBase ev, UnityAction<T> call, T argument) where T : UnityEngine.Object
            => Add(ev, call, PersistentListenerMode.Object, argument);
    }
}
