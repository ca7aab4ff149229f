/*
 * Base for components that move data and fire UnityEvents, with transfer progress tracked in
 * protected flags. Start runs Initialize, which calls the OnLoadConfig hook. OnStartTransData
 * begins a transfer and fires startingEvent, EndTransData ends it and fires endingEvent, and Reset
 * clears every flag. While a transfer runs and a subclass has set haveResultData, Update calls
 * OnUpdateDrivingEvent each frame. The static Drive helpers fire an event, either plainly or by
 * sending a typed value to each Inspector-set listener's method by name, and report through an out
 * flag.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    public abstract class WormHoleBase : MonoBehaviour, ITransData
    {
        /// <summary>
        /// LockIn sets this and Reset clears it. Nothing in this class reads it.
        /// </summary>
        protected bool lockIn;

        protected bool haveDataIn;
        protected bool haveResultData;
        /// <summary>
        /// This and drivenByLastDatum are cleared at each transfer start and on Reset. Only
        /// subclasses set them.
        /// </summary>
        protected bool drivenByFirstDatum;
        protected bool transferring;
        protected bool drivenByLastDatum;
        [Header("启动虫洞的函数StartTransData触发事件")]
        public UnityEvent startingEvent;

        [Header("虫洞传输数据结束函数EndTransData的触发事件")]
        public UnityEvent endingEvent;

        // Start is called before the first frame update
        protected virtual void Start()
        {
            Initialize();
        }

        public virtual void Initialize()
        {
            OnLoadConfig();

        }
        protected virtual void OnLoadConfig()
        {

        }

        protected virtual void OnStartTransData()
        {
            // haveResultData starts false, so Update drives nothing until a subclass marks a
            // result ready.
            haveDataIn = true;
            transferring = true;
            haveResultData = false;
            drivenByFirstDatum = false;
            drivenByLastDatum = false;
            startingEvent?.Invoke();
        }

        protected virtual void Update()
        {
            // All three flags must be true. EndTransData clears transferring, which stops the
            // per-frame drive.
            if (haveDataIn && transferring && haveResultData)
                OnUpdateDrivingEvent();
        }

        protected virtual void OnUpdateDrivingEvent()
        {

        }

        public virtual void EndTransData()
        {
            // haveDataIn and haveResultData stay as they were. A new transfer begins through
            // OnStartTransData, and Reset clears them all.
            transferring = false;
            endingEvent?.Invoke();

        }


        /// <summary>
        /// 重置数据体
        /// </summary>
        public virtual void Reset()
        {
            haveDataIn = false;
            transferring = false;
            drivenByFirstDatum = false;
            drivenByLastDatum = false;
            haveResultData = false;
            lockIn = false;
        }

        public void LockIn()
        {
            lockIn = true;
        }

        /// <summary>
        /// A plain invoke reaches both Inspector-set and runtime-added listeners, unlike the typed
        /// helpers below.
        /// </summary>
        protected static void DriveEvent(UnityEvent _unityEvent, out bool _haveDriven)
        {
            _unityEvent?.Invoke();
            _haveDriven = true;
        }

        protected static void DriveEventWithBool(UnityEvent _ue, bool _param, out bool _haveDriven)
        {
            // Only persistent, Inspector-set listeners are counted, so listeners added at runtime
            // are not reached. Each persistent target is expected to be a Component, since its
            // GameObject is taken through that cast.
            for (int a = 0; a < _ue.GetPersistentEventCount(); a++)
            {
                GameObject gb = (_ue.GetPersistentTarget(a) as Component).gameObject;
                if (gb.activeInHierarchy)
                {
                    // SendMessage calls the method of that name on every component of the
                    // GameObject, passing _param in place of any argument stored in the Inspector.
                    gb.SendMessage(_ue.GetPersistentMethodName(a), _param);
                }
            }
            // Set to true even when no listener was active or none exists.
            _haveDriven = true;
        }

        protected static void DriveEventWithString(UnityEvent _ue, string _param, out bool _haveDriven)
        {
            for (int a = 0; a < _ue.GetPersistentEventCount(); a++)
            {
                GameObject gb = (_ue.GetPersistentTarget(a) as Component).gameObject;
                // Listeners on inactive objects are skipped. Because this call requires a
                // receiver, Unity logs an error when no component has the method.
                if (gb != null && gb.activeInHierarchy)
                {
                    gb.SendMessage(_ue.GetPersistentMethodName(a), _param, SendMessageOptions.RequireReceiver);
                }
                else
                {
                    Debug.Log(gb.name + " ==null || activeInHierarchy == false");
                }
            }
            _haveDriven = true;
        }

        protected static void DriveEventWithFloat(UnityEvent _ue, float _param, out bool _haveDriven)
        {
            for (int a = 0; a < _ue.GetPersistentEventCount(); a++)
            {
                // Same walk as DriveEventWithBool, sending a float. Inactive targets are skipped.
                GameObject gb = (_ue.GetPersistentTarget(a) as Component).gameObject;
                if (gb.activeInHierarchy)
                {
                    gb.SendMessage(_ue.GetPersistentMethodName(a), _param);
                }
            }
            _haveDriven = true;
        }

        protected static void DriveEventWithInt(UnityEvent _ue, int _param, out bool _haveDriven)
        {
            for (int a = 0; a < _ue.GetPersistentEventCount(); a++)
            {
                // Same walk, sending an int to each active target's method by name.
                GameObject gb = (_ue.GetPersistentTarget(a) as Component).gameObject;
                if (gb.activeInHierarchy)
                {
                    gb.gameObject.SendMessage(_ue.GetPersistentMethodName(a), _param);
                }
            }
            _haveDriven = true;
        }

        protected static void DriveEventWithAudioClip(UnityEvent _ue, AudioClip _param, out bool _haveDriven)
        {
            for (int a = 0; a < _ue.GetPersistentEventCount(); a++)
            {
                // Same walk, sending the AudioClip reference to each active target.
                GameObject gb = (_ue.GetPersistentTarget(a) as Component).gameObject;
                if (gb.activeInHierarchy)
                {
                    gb.SendMessage(_ue.GetPersistentMethodName(a), _param);
                }
            }
            _haveDriven = true;
        }

        protected static void DriveEventWithTexture2D(UnityEvent _ue, Texture2D _param, out bool _haveDriven)
        {
            for (int a = 0; a < _ue.GetPersistentEventCount(); a++)
            {
                // Same walk, sending the Texture2D reference to each active target.
                GameObject gb = (_ue.GetPersistentTarget(a) as Component).gameObject;
                if (gb.activeInHierarchy)
                {
                    gb.SendMessage(_ue.GetPersistentMethodName(a), _param);
                }
            }
            _haveDriven = true;
        }
    }
}
