/*
 * Turns trigger contacts into UnityEvents, sorting the other collider by its GameObject name into
 * a listed (right) or unlisted (wrong) case. Enter, stay and exit each fire their own event pair,
 * and only enter is wrapped in the start and end hooks. The name list can be replaced at run time
 * by one name or emptied, and an empty list makes every callback log and return.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 检测目标物体进入预设区域或离开预设区域（必须为物体添加刚体组件和碰撞器，刚体要去除重力）
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class DispObjEnterToEvent : DisplayBase
    {
        /// <summary>
        /// Names are compared with exact, case-sensitive string equality against the collider's
        /// GameObject name, so a child collider reports its own name, not its parent's.
        /// </summary>
        [Header("要检测的Trigger区域的物体名称，只有进入区域的名称与该名称列表中一个相符才会触发")]
        public string[] targetObjsNames;

        [Header("刚体进入预设区域的时候触发的事件")]
        public UnityEvent enterEvent;

        [Header("刚体保持在预设区域里面的时候触发的事件")]
        public UnityEvent stayEvent;

        [Header("刚体离开预设区域的时候触发的事件")]
        public UnityEvent exitEvent;

        [Header("刚体进入非预设区域Trigger中的时候触发的事件")]
        public UnityEvent enterWronrEvent;

        [Header("刚体保持在非预设区域Trigger中的时候触发的事件")]
        public UnityEvent stayWrongEvent;

        [Header("刚体离开非预设区域Trigger中的时候触发的事件")]
        public UnityEvent exitWronrEvent;


        /// <summary>
        /// Called by Unity when a trigger overlap begins, which needs at least one of the two
        /// colliders marked as a trigger.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {


            if (targetObjsNames == null || targetObjsNames.Length == 0)
            {
                Debug.Log("未设置触发目标物体的名字的列表");
                return;
            }
            OnStartShow();
            // A name in the list fires the right event once; a name matching none fires the wrong
            // event once.
            for (int i = 0, j = targetObjsNames.Length; i < j; i++)
            {
                //优先判断进入tag
                if (targetObjsNames[i] == other.name)
                {
                    enterEvent?.Invoke();
                    break;
                }
                //判断是否属于wrong
                else if (i == j - 1)
                {
                    enterWronrEvent?.Invoke();
                }
            }
            OnEndShow();
        }

        /// <summary>
        /// Runs every physics step during the overlap, so these events can fire many times in a
        /// row.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (targetObjsNames == null || targetObjsNames.Length == 0)
            {
                Debug.Log("未设置触发目标物体的名字的列表");
                return;
            }
            for (int i = 0, j = targetObjsNames.Length; i < j; i++)
            {
                //优先判断进入right
                if (targetObjsNames[i] == other.name)
                {
                    stayEvent?.Invoke();
                    break;
                }
                //判断是否属于wrong
                else if (i == j - 1)
                {
                    stayWrongEvent?.Invoke();
                }
            }
        }

        /// <summary>
        /// Fires once as the overlap ends, using the same right and wrong split as enter but
        /// without the hooks.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (targetObjsNames == null || targetObjsNames.Length == 0)
            {
                Debug.Log("未设置触发目标物体的名字的列表");
                return;
            }
            for (int i = 0, j = targetObjsNames.Length; i < j; i++)
            {
                //优先判断进入right
                if (targetObjsNames[i] == other.name)
                {
                    exitEvent?.Invoke();
                    break;
                }
                //判断是否属于wrong
                else if (i == j - 1)
                {
                    exitWronrEvent?.Invoke();
                }
            }
        }

        /// <summary>
        /// Replaces the list with one name; null or empty clears it and silences every event.
        /// </summary>
        public void SetTargetObjs(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                targetObjsNames = new string[0];
                return;
            }
            targetObjsNames = new string[] { name };
        }

        /// <summary>
        /// Stores the GameObject's name as it is now; a later rename of that object is not
        /// followed.
        /// </summary>
        public void SetTargetObjsByGameObject(GameObject obj)
        {
            if (obj == null)
            {
                targetObjsNames = new string[0];
                return;
            }
            targetObjsNames = new string[] { obj.name };
        }
    }
}
