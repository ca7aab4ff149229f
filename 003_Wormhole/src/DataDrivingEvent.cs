using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Wormhole
{
    /// <summary>
    /// 保存一条驱动事件的数据的类
    /// </summary>
    [Serializable]
    public class DataDrivingEvent
    {
        /// <summary>
        /// 一条驱动事件的数据的类型,当虫洞数据体的类型为下列相应类型的时候，使目标驱动事件对象生效
        /// </summary>
        [Header("数据的驱动类型")]
        public DrivingType drivingType;

        /// <summary>
        /// 一条驱动事件,一条驱动驱动事件作为一个扳机，内含了一条数据的类型和一个指定执行的事件，意思是：当后继传入的IWormholeData数据体的数据类型和drivingType一致的时候，执行targetEvent.
        /// </summary>
        [Header("数据的驱动类型")]
        public UnityEvent targetEvent;
    }
}
