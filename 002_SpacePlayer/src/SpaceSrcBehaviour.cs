/*
 * Runs one scripted response. Execute shows and hides the listed objects, starts the timeline unit
 * and fires eventTrigger at once. After behaviourTime seconds it fires eventAfterBehaviour, calls
 * the optional done action and sets HaveFinished. Start fixes behaviourTime through
 * ParseBehaviourTime. Update pauses the timeline once the elapsed time reaches that length and
 * keeps progressForTimeLine between 0 and 1 for callers to read.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SpacePlayer
{
    /// <summary>
    /// 空间表现行为基类
    /// </summary>
    public class SpaceSrcBehaviour : MonoBehaviour
    {
        /// <summary>
        /// 时长0：视为由脚本自动对行为进行解析得到时长
        /// </summary>
        [Header("该步骤正确后响应的行为播放所需要的时间，默认值0则视为由脚本自动对行为进行解析得到时间。")]
        public float behaviourTime = 0f;
        /// <summary>
        /// 要执行显示的物体
        /// </summary>
        [Header("触发后要执行的显示或隐藏的物体列表"), Space(10)]
        public Transform[] willShowTransforms;
        /// <summary>
        /// 要执行隐藏的物体
        /// </summary>
        public Transform[] willHideTransforms;
        /// <summary>
        /// 要执行TimeLine行为的单元
        /// </summary>
        [Header("触发后的TimeLine类的行为"), Tooltip("该行为对应的时间线动画单元，一个动画单元由TimeLiness和起止时间点构成")]
        public BehaviourTimeLineUnit timelineUnit;
        /// <summary>
        /// 正在执行TimeLine类的行为
        /// </summary>
        protected bool isPlayingTimeLine = false;
        /// <summary>
        /// TimeLine类的行为执行开始的时间
        /// </summary>
        protected float startTimeForTimeLine = 0;
        /// <summary>
        /// TimeLine类的行为已经执行的进度
        /// </summary>
        internal float progressForTimeLine = 0f;

        /// <summary>
        /// 执行行为完成后的标志，用于引导导出通用行为
        /// </summary>
        internal bool HaveFinished => haveFinished;
        /// <summary>
        /// 触发立即执行的事件
        /// </summary>
        [Space(10), Header("触发立即执行的事件")]
        public UnityEvent eventTrigger;
        /// <summary>
        /// 行为执行完毕后的事件
        /// </summary>
        [Space(10), Header("触发行为执行完毕（behaviourTime秒）后的触发事件")]
        public UnityEvent eventAfterBehaviour;
        
        /// <summary>
        /// 执行行为的标志位
        /// </summary>
        private bool haveFinished;

        protected void Awake()
        {
        }

        protected void Start()
        {
            ParseBehaviourTime();
        }
        /// <summary>
        /// 解析触发行为后执行的动作所需要的执行时间：behaviourTime不为0时取behaviourTime；否则在timeLine有效的情况下自动取动画的时长，最后时间不能小于0.5。
        /// </summary>
        protected void ParseBehaviourTime()
        {
            // Examples: a set time of 0.2 becomes 0.5 and a set time of 3 stays 3. A time of 0
            // with a timeline from 2 to 5 becomes 3, and with equal start and stop times it
            // becomes 0.5.
            if (behaviourTime != 0)
            {
                behaviourTime = Mathf.Max(0.5f, behaviourTime);
                return;
            }
            if (timelineUnit != null)
                behaviourTime = Mathf.Max(behaviourTime, timelineUnit.stopTime - timelineUnit.startTime);
            behaviourTime = Mathf.Max(0.5f, behaviourTime);
        }

        protected void Update()
        {
            if (isPlayingTimeLine && behaviourTime > 0)
            {
                // Progress is elapsed time divided by behaviourTime, so 1.5 seconds into a
                // 3-second behaviour gives 0.5.
                progressForTimeLine = Mathf.Clamp((Time.time - startTimeForTimeLine) / behaviourTime, 0, 1);
                if (progressForTimeLine >= 1)
                {
                    isPlayingTimeLine = false;
                    // Pausing leaves the director where it is when the behaviour time runs out,
                    // even if the timeline itself is longer.
                    timelineUnit.Pause();
                }
            }
        }

        /// <summary>
        /// 执行行为
        /// </summary>
        public virtual void Execute(System.Action doneAction = null)
        {
            // haveFinished is cleared before anything runs, so HaveFinished reads false until the
            // coroutine ends. Calling Execute again while one run is active starts a second
            // coroutine alongside the first.
            haveFinished = false;
            ExecuteShowOrHideObj();
            ExecutePlayAniamtion();
            eventTrigger?.Invoke();
            StartCoroutine(ExecuteAfterResponsing(doneAction));
        }
        /// <summary>
        /// 执行行为
        /// </summary>
        public virtual void Execute()
        {
            // A call with no arguments binds to this overload rather than the one with an optional
            // parameter; it behaves the same, with no done action.
            haveFinished = false;
            ExecuteShowOrHideObj();
            ExecutePlayAniamtion();
            eventTrigger?.Invoke();
            StartCoroutine(ExecuteAfterResponsing(null));
        }
        /// <summary>
        /// 执行显示和隐藏物体的动作
        /// </summary>
        protected void ExecuteShowOrHideObj()
        {
            //将对应的物体设置为active=true状态
            if (willShowTransforms != null)
            {
                foreach (var item in willShowTransforms)
                {
                    // Null entries in either array are skipped by the null-conditional call.
                    item?.gameObject.SetActive(true);
                }
            }
            //将对应的物体设置为active=false状态
            if (willHideTransforms != null)
            {
                foreach (var item in willHideTransforms)
                {
                    item?.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// 执行播放动画的动作
        /// </summary>
        protected void ExecutePlayAniamtion()
        {
            if (timelineUnit != null)
            {
                timelineUnit.Play();
                isPlayingTimeLine = true;
                // Update measures progress from this Time.time value.
                startTimeForTimeLine = Time.time;
            }
        }
        /// <summary>
        /// 以协程的方式直接等待对应的时间，然后操作执行完成后的方案
        /// </summary>
        /// <returns></returns>
        protected System.Collections.IEnumerator ExecuteAfterResponsing(System.Action doneAction = null)
        {
            // After Start, behaviourTime is at least 0.5, so the end-of-frame branch runs only if
            // Execute is called before Start.
            if (behaviourTime > 0)
                yield return new WaitForSeconds(behaviourTime);
            else
                yield return new WaitForEndOfFrame();
            // One more frame passes before the events fire.
            yield return 0;
            eventAfterBehaviour?.Invoke();
            doneAction?.Invoke();
            // The flag is set last, after both callbacks, so once HaveFinished turns true they
            // have already run.
            haveFinished = true;
        }
    }
}
