/*
 * Base Unity component for display controllers, whose hooks fire Inspector-set events at the start
 * and end of a display; subclasses override them and Reset.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Wormhole
{
    /// <summary>
    /// 所有虫洞Display 组件的基类
    /// </summary>
    public class DisplayBase : MonoBehaviour
    {
        [Header("显示的时候最先执行的事件")]
        public UnityEvent startingEvent;

        [Header("显示完最后执行")]
        public UnityEvent endedEvent;

        protected bool lockIn;

        /// <summary>
        /// 已启用显示控制器，最初被调用时
        /// </summary>
        internal virtual void OnStartShow()
        {
            // The null-conditional skips a field left null, and an event with no listeners does
            // nothing.
            startingEvent?.Invoke();
        }

        /// <summary>
        /// 已启用显示控制器，最后被调用时
        /// </summary>
        internal virtual void OnEndShow()
        {
            endedEvent?.Invoke();
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public virtual void Reset() { }
    }
}
