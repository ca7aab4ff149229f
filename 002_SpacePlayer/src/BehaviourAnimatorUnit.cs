/*
 * Sets one Animator parameter from text. Play converts value according to paraType and calls the
 * matching Animator setter, so one serialized string field covers float, int, bool and trigger
 * parameters. behaviourTime is only stored here for whatever code schedules the unit.
 */
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// Animator动画行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourAnimatorUnit
    {
        /// <summary>
        /// Animator组件
        /// </summary>
        public Animator animator;
        /// <summary>
        /// Animator组件中设置的参数名称
        /// </summary>
        public string paraName = "";
        /// <summary>
        /// Animator组件参数类型。
        /// （Animator控制器）如果设置和参数类型不同的数值类型，则播放不生效。
        /// </summary>
        public AnimatorControllerParameterType paraType = AnimatorControllerParameterType.Float;
        /// <summary>
        /// Animator组件设置参数值
        /// </summary>
        public string value = "";

        /// <summary>
        /// Animator触发行动的动画播放时长，若为覆盖模式则无效
        /// </summary>
        public float behaviourTime = 1f;

        internal void Play()
        {
            if (animator != null)
            {
                switch (paraType)
                {
                    case AnimatorControllerParameterType.Float:
                        // float.Parse reads value with the current culture and throws a
                        // FormatException when it is not a number, including the empty default.
                        animator.SetFloat(paraName, float.Parse(value));
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(paraName, int.Parse(value));
                        break;
                    case AnimatorControllerParameterType.Bool:
                        // Any casing of "true" gives true; every other text, including an empty
                        // one, gives false.
                        animator.SetBool(paraName, value.ToLower() == "true");
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        // Triggers ignore value entirely.
                        animator.SetTrigger(paraName);
                        break;
                }
            }
        }
    }
}
