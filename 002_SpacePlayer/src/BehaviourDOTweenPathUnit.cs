/*
 * Moves a transform along the waypoints stored on a DOTweenPath component. Each call to Play
 * builds a fresh linear path from them rather than playing the component's own tween.
 */
using DG.Tweening;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 位移动画行为单元
    /// </summary>
    [System.Serializable]
    public class BehaviourDOTweenPathUnit
    {
        /// <summary>
        /// 进行位移动画的目标物体
        /// </summary>
        public Transform targetTran;
        /// <summary>
        /// 控制位移动画的组件 DOTweenPath
        /// </summary>
        public DOTweenPath targetPath;

        public void Play()
        {
            if (targetTran != null && targetPath != null)
            {
                // The waypoints are copied into an array because the Path constructor takes
                // Vector3[].
                Vector3[] pathVectors = new Vector3[targetPath.wps.Count];
                for (var i = 0; i < targetPath.wps.Count; i++)
                {
                    pathVectors[i] = targetPath.wps[i];
                }
                // Uses linear segments with 10 subdivisions each; the red colour is only used for
                // drawing the path.
                Path path = new Path(PathType.Linear, pathVectors, 10, Color.red);
                // The tween runs in local space over the component's duration, so the waypoints
                // are read as positions relative to the target's parent.
                targetTran.DOLocalPath(path, targetPath.duration, PathMode.Full3D);
            }
        }
    }
}
