/*
 * Turns the fetched JSON node into one string and delivers it by SendMessage to each persistent
 * listener of drivingEvent, so the argument set on the listener itself is never used.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

namespace SpacePlayer
{
    /// <summary>
    /// 数据驱动器的基类：数据抓取器把数据节点放进 valueNode 后调用 DriveStatus，驱动事件的各个方法收到节点的值
    /// </summary>
    public class BaseDatumDriver : MonoBehaviour
    {
        /// <summary>
        /// 抓取到的数据节点
        /// </summary>
        public JSONNode valueNode;

        [Header("【方法参数必须是string值】节点的值驱动的事件，对象和数组节点传其Json文本")]
        public UnityEvent drivingEvent;

        /// <summary>
        /// 用当前节点的值驱动事件：把值以SendMessage发给每个持久监听的对象的方法
        /// </summary>
        public virtual void DriveStatus()
        {
            string value = valueNode is JSONObject || valueNode is JSONArray ? valueNode.ToString() : valueNode.Value;
            // Only persistent listeners are counted, and each target must be a Component, because
            // a GameObject target casts to null.
            for (int i = 0; i < drivingEvent.GetPersistentEventCount(); i++)
            {
                (drivingEvent.GetPersistentTarget(i) as Component).SendMessage(drivingEvent.GetPersistentMethodName(i), value);
            }
        }
    }
}
