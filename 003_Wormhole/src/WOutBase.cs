using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 保存数据到外部的虫洞的基类
    /// For saving data to external wormholes
    /// </summary>
    public class WOutBase : MonoBehaviour
    {
        /// <summary>
        /// Invoked first by OnStartOut.
        /// </summary>
        [Header("开始输出的时候最先执行的事件")]
        public UnityEvent startingEvent;

        [Header("输出完最后执行")]
        public UnityEvent endedEvent;

        /// <summary>
        /// Virtual so WOutFileBase can resolve its output folder at start; overrides should call
        /// base.Start.
        /// </summary>
        protected virtual void Start() { }

        /// <summary>
        /// 已启用输出虫洞，最初被调用时
        /// </summary>
        internal virtual void OnStartOut()
        {
            startingEvent?.Invoke();
        }

        /// <summary>
        /// 已启用输出虫洞，最后被调用时
        /// </summary>
        internal virtual void OnEndOut()
        {
            endedEvent?.Invoke();
        }
    }
}
