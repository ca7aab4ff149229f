/*
 * Scene singleton that, on Start, builds a child object with a SpaceViewer for the assigned space
 * and initializes it, while also holding request base parameters and the two canvases. Instance is
 * set in Awake and cleared on destroy only if it still points here, so a newer manager stays
 * registered.
 */
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 空间播放器管理器：场景中的单例，保存当前播放的空间、网络请求的基础参数和播放器的画布
    /// </summary>
    public class SpacePlayerManager : MonoBehaviour
    {
        public static SpacePlayerManager Instance { get; private set; }

        [Header("当前播放的空间")]
        public BaseSpace space;

        [Header("前后台网络交互的基础参数，每次请求都会带上")]
        public RequestParamKeyValue[] webRequestBaseParams;

        [Header("是否在播放器中运行")]
        public bool inPlayer = true;

        [Header("扩展屏的画布")]
        public Canvas extendCanvas;

        [Header("控制屏的画布")]
        public Canvas controlCanvas;

        /// <summary>
        /// 当前空间的播放器视窗，在Start中创建
        /// </summary>
        public SpacePlayerViewer viewer { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// 播放器的起点：为当前空间创建视窗并初始化
        /// </summary>
        private void Start()
        {
            viewer = new GameObject("SpacePlayerViewer").AddComponent<SpaceViewer>();
            // Passing false keeps the new object's local position, rotation and scale unchanged
            // under the manager.
            viewer.transform.SetParent(transform, false);
            viewer.InitializeViewer(space);
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
