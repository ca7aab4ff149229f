/*
 * Turns physics collisions on this object, which carries a Rigidbody, into UnityEvents. Each
 * contact is sorted by the other object's name into a listed (right) or unlisted (wrong) case.
 * Enter, stay and exit each have their own event pair; stay and exit share FireByName, while enter
 * also wraps the check in the start and end hooks. The name list can be replaced at run time with
 * a single name or cleared, and with no names every callback only logs.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 检测目标物体进入预设区域或离开预设区域（必须为物体添加刚体组件和碰撞器，刚体要去除重力）
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class DispObjCollisionToEvent : DisplayBase
    {
        /// <summary>
        /// Matching uses C# string equality, which is exact and case-sensitive; the name checked is
        /// that of collision.transform, the object that was hit.
        /// </summary>
        [Header("要检测的Trigger区域的物体名称，只有进入区域的名称与该名称列表中一个相符才会触发")]
        public string[] targetObjsNames;

        [Header("目标物体进入预设区域的时候触发的事件")]
        public UnityEvent collisionEnterEvent;

        [Header("目标物体保持在预设区域里面的时候触发的事件")]
        public UnityEvent stayEvent;

        [Header("目标物体离开预设区域的时候触发的事件")]
        public UnityEvent collisionExitEvent;

        [Header("刚体进入非预设区域Trigger中的时候触发的事件")]
        public UnityEvent collisionEnterWrongEvent;

        [Header("刚体保持在非预设区域Trigger中的时候触发的事件")]
        public UnityEvent stayWrongEvent;

        [Header("刚体离开非预设区域Trigger中的时候触发的事件")]
        public UnityEvent collisionExitWrongEvent;


        /// <summary>
        /// Replaces the whole list with one name; null or empty leaves an empty list, which mutes
        /// all the events.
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
        /// Same as SetTargetObjs but takes the name from a GameObject; renaming that object later
        /// does not update the stored name.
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

        /// <summary>
        /// Runs once when a contact begins; both objects need colliders, and this one needs the
        /// Rigidbody the attribute adds.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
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
                if (targetObjsNames[i] == collision.transform.name)
                {
                    collisionEnterEvent?.Invoke();
                    break;
                }
                //判断是否属于wrong
                else if (i == j - 1)
                {
                    collisionEnterWrongEvent?.Invoke();
                }
            }
            OnEndShow();
        }

        /// <summary>
        /// Unity calls this every physics step while the contact lasts, so the right or wrong event
        /// fires repeatedly.
        /// </summary>
        private void OnCollisionStay(Collision collision) => FireByName(collision, stayEvent, stayWrongEvent);

        private void OnCollisionExit(Collision collision) => FireByName(collision, collisionExitEvent, collisionExitWrongEvent);

        /// <summary>
        /// Stay and exit: a listed name fires the right event once, any other the wrong event once.
        /// </summary>
        private void FireByName(Collision collision, UnityEvent rightEvent, UnityEvent wrongEvent)
        {
            if (targetObjsNames == null || targetObjsNames.Length == 0)
            {
                Debug.Log("未设置触发目标物体的名字的列表");
                return;
            }
            for (int i = 0, j = targetObjsNames.Length; i < j; i++)
            {
                //优先判断进入right
                if (targetObjsNames[i] == collision.transform.name)
                {
                    rightEvent?.Invoke();
                    break;
                }
                //判断是否属于wrong
                else if (i == j - 1)
                {
                    wrongEvent?.Invoke();
                }
            }
        }
    }
}
