/*
 * Drives a PlayableDirector in two modes. Show(float) scales and clamps the input into a time,
 * jumps the director there and freezes it at speed 0. Show() plays from timeOfStarting at normal
 * speed and arms a timer that Update uses to pause after timeOfEnding minus timeOfStarting
 * seconds. Reset rewinds to 0, restores speed 1 and stops the director.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Wormhole
{
    /// <summary>
    /// 将Float值转换成Timeline的定位信号
    /// 官方PlayableDirectorExample.cs中 instance.time = localTime;表现为当float=0时
    /// 第一次调用Timeline的第一帧效果，当float=1时，转到第二次调用，第一帧能呈现效果
    /// </summary>
    public class DispFloatToTimeline : DisplayBase
    {
        [Header("要定位控制的Timeline组件（PlayableDirector）")]
        public PlayableDirector playableDirector;

        [Header("传入的值是否要缩放，这个是缩放比例（仅对数值驱动时有效）")]
        public float valueRatio = 1.0f;

        /// <summary>
        /// 不用数值驱动时，指定起始时间（单位：秒）
        /// </summary>
        [Header("不用数值驱动时，指定起始时间(单位：秒）")]
        public float timeOfStarting;

        /// <summary>
        /// 数值驱动时，记录定位到的时间
        /// </summary>
        private float value;

        public float TimeOfStarting { get => timeOfStarting; set => timeOfStarting = value; }
        public void SetTimeOfStarting(float f)
        {
            timeOfStarting = f;
        }


        /// <summary>
        /// 不用数值驱动时，指定终止时间（单位：秒）
        /// </summary>
        [Header("不用数值驱动时，指定终止时间(单位：秒）")]
        public float timeOfEnding;

        public float TimeOfEnding { get => timeOfEnding; set => timeOfEnding = value; }
        public void SetTimeOfEnding(float f)
        {
            timeOfEnding = f;
        }

        /// <summary>
        /// Show后，要播放东西的话，需要继续播放起来
        /// </summary>
        private bool isPlaying;
        /// <summary>
        /// Show后，播放东西的持续时间
        /// </summary>
        private float length;
        /// <summary>
        /// 开始播放的开始时间
        /// </summary>
        private float startTime;

        /// <summary>
        /// 不用数值驱动时，自动跑动一段时间。
        /// </summary>
        public void Show()
        {
            OnStartShow();

            if (playableDirector != null)
            {
                //在指定长度结束后不会自动停止 = Hold on
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                
                playableDirector.initialTime = timeOfStarting; //赋值，并确定起始位置
                playableDirector.time = timeOfStarting;//赋值，并确定起始位置
                // Evaluate applies the frame at the new time at once rather than on the next
                // director update.
                playableDirector.Evaluate();
                playableDirector.Play(); //CAUTION!! 如果找不到Timeline Playable，这个会报空引用错误。
                // The speed is set after Play on the root of the director's graph; setting it to 1
                // here undoes a freeze left by Show(float).
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);

                //跑一段后要停止
                isPlaying = true;
                // Start 2 and end 5 give a length of 3, so Update pauses about 3 seconds of game
                // time later; if end is not after start, the pause comes on the next Update.
                length = timeOfEnding - timeOfStarting;
                startTime = Time.time;
            }

            OnEndShow();
        }

        /// <summary>
        /// 收到传来的值后，将Timeline定位到对应时间并保持不动
        /// </summary>
        /// <param name="_value">float值，用于定位指定时间</param>
        public void Show(float _value)
        {
            OnStartShow();

            if (playableDirector != null)
            {
                //将传来的值域，进行等比例转换
                value = Mathf.Clamp(_value * valueRatio, 0f, (float)playableDirector.duration);

                //在指定长度结束后不会自动停止 = Hold on
                playableDirector.extrapolationMode = DirectorWrapMode.Hold;

                // With valueRatio 10 and a duration of 8, an input of 0.5 lands at 5s, and an
                // input of 1 would be 10 but is clamped to 8.
                playableDirector.initialTime = value;
                playableDirector.time = value;
                playableDirector.Evaluate();
                playableDirector.Play();
                // Speed 0 keeps the graph at the evaluated frame instead of advancing it. This
                // mode does not clear isPlaying, so a timer armed by Show() can still call Pause
                // later.
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
            }
            OnEndShow();
        }

        /// <summary>
        /// Once the set length has elapsed, the timeline is paused once.
        /// </summary>
        protected void Update()
        {
            if (isPlaying)
            {
                // Time.time follows scaled game time, so changing Time.timeScale stretches or
                // shortens the run.
                if (Time.time - startTime >= length)
                {
                    playableDirector.extrapolationMode = DirectorWrapMode.Hold;
                    playableDirector.Pause();
                    isPlaying = false;
                }
            }
        }

        /// <summary>
        /// 重置状态到训练开始状态
        /// </summary>
        public override void Reset()
        {
            if (playableDirector != null)
            {
                //重置归零状态
                playableDirector.initialTime = 0;//赋值0，并确定起始位置
                playableDirector.time = 0;//赋值0，并确定起始位置
                playableDirector.Evaluate();
                // Restores normal speed, undoing any freeze from Show(float), before Stop ends
                // playback.
                playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
                playableDirector.Stop();
                isPlaying = false;
            }
            else
            {Debug.Log("条件（playableDirector != null ）不满足"); }

        }
    }
}
