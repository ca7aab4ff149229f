/*
 * Shows or hides a hierarchy by enabling or disabling its renderers and colliders, leaving
 * GameObjects active, and plays or pauses its video players and audio sources. ParseChildren fills
 * the component caches from the target's hierarchy, leaving out renderers and colliders on
 * excluded transforms. Awake runs it once, and Show and Hide run it again unless
 * childrenCountIsFixed is set. Switch reads the cached state of the first renderer, or else the
 * first collider, to choose between Hide and Show.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Wormhole
{
    /// <summary>
    /// 将指定的一组物体通过里面的Renderer和Collider等组件来实现显示和隐藏（并不是激活与失活GameObject）
    /// </summary>
    public class DispTransformsToShowHide : DisplayBase
    {
        /// <summary>
        /// Caches refreshed by ParseChildren; Switch reads them without refreshing.
        /// </summary>
        List<Renderer> renders = new List<Renderer>();
        List<Collider> colliders = new List<Collider>();
        List<VideoPlayer> videoPlayers = new List<VideoPlayer>();
        List<AudioSource> audioSources = new List<AudioSource>();

        [Header("目标物体，初始化时会自动索引其下所有Renderer和Collider组件，以执行GameObject激活的情况下实现隐藏和显示")]
        public Transform targetTransform;

        [Header("标记子（孙）物体的个数是否是固定的，勾选则只在最初识别一次所有renderer和collier，不勾选则每次调用都要获取一次")]
        public bool childrenCountIsFixed;

        /// <summary>
        /// When set, colliders are neither collected nor touched, so they stay as they are.
        /// </summary>
        [Header("显示隐藏的时候，是否包含碰撞体一起进行激活失活")]
        public bool ignoreColliders;

        /// <summary>
        /// Matches only a component's own transform. Children of an excluded transform are still
        /// affected, and video players and audio sources are never excluded.
        /// </summary>
        [Header("指定不受影响的子物体列表")]
        public Transform[] exludeTransforms;

        private void Awake()
        {
            if (targetTransform == null)
            {
                targetTransform = transform;
            }
            ParseChildren();
        }

        void ParseChildren()
        {
            renders.Clear();
            colliders.Clear();
            videoPlayers.Clear();
            audioSources.Clear();
            // Without includeInactive, components on inactive GameObjects are skipped. Disabled
            // components on active ones are still found, so hidden renderers can be re-enabled.
            Renderer[] _tempRenders = targetTransform.GetComponentsInChildren<Renderer>();
            Collider[] _tempCols = targetTransform.GetComponentsInChildren<Collider>();
            VideoPlayer[] _tempVideos = targetTransform.GetComponentsInChildren<VideoPlayer>();
            AudioSource[] _tempAudioSources = targetTransform.GetComponentsInChildren<AudioSource>();
            if (exludeTransforms != null && exludeTransforms.Length != 0)
            {
                if (_tempRenders != null)
                {
                    for (int i = 0, cnt = _tempRenders.Length; i < cnt; i++)
                    {
                        bool excluded = false;
                        for (int j = 0, cnt2 = exludeTransforms.Length; j < cnt2; j++)
                        {
                            // Linear scan of the exclusion list for each component.
                            if (exludeTransforms[j] == _tempRenders[i].transform)
                            {
                                excluded = true;
                                break;
                            }
                        }
                        if (!excluded)
                        {
                            renders.Add(_tempRenders[i]);
                        }
                    }
                }
                if (!ignoreColliders)
                {
                    if (_tempCols != null)
                    {
                        for (int i = 0, cnt = _tempCols.Length; i < cnt; i++)
                        {
                            bool excluded = false;
                            for (int j = 0, cnt2 = exludeTransforms.Length; j < cnt2; j++)
                            {
                                if (exludeTransforms[j] == _tempCols[i].transform)
                                {
                                    excluded = true;
                                    break;
                                }
                            }
                            if (!excluded)
                            {
                                colliders.Add(_tempCols[i]);
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = 0, cnt = _tempRenders.Length; i < cnt; i++)
                {
                    renders.Add(_tempRenders[i]);
                }
                if (!ignoreColliders)
                {
                    if (_tempCols != null)
                    {
                        for (int i = 0, cnt = _tempCols.Length; i < cnt; i++)
                        {
                            colliders.Add(_tempCols[i]);
                        }
                    }
                }
            }

            // Collected regardless of the exclusion list.
            if (_tempVideos != null)
            {
                videoPlayers.AddRange(_tempVideos);
            }
            if (_tempAudioSources != null)
            {
                audioSources.AddRange(_tempAudioSources);
            }
        }

        public void Show()
        {
            OnStartShow();
            // Activates this component's own GameObject, not the target's, before collecting.
            gameObject.SetActive(true);
            if (!childrenCountIsFixed)
            {
                // Reparsing after activation picks up components under objects that have just
                // become active.
                ParseChildren();
            }
            for (int i = 0, cnt = renders.Count; i < cnt; i++)
            {
                renders[i].enabled = true;
            }
            if (!ignoreColliders)
            {
                for (int i = 0, cnt = colliders.Count; i < cnt; i++)
                {
                    colliders[i].enabled = true;
                }
            }
            for (int i = 0; i < videoPlayers.Count; i++)
            {
                // Every cached video player and audio source is started on each Show.
                videoPlayers[i].Play();
            }
            for (int i = 0; i < audioSources.Count; i++)
            {
                audioSources[i].Play();
            }
            OnEndShow();
        }

        public void Hide()
        {
            // Hide raises no OnStartShow, only OnEndShow at the end.
            if (!childrenCountIsFixed)
            {
                ParseChildren();
            }
            // Only the enabled flags change, so the objects stay active and their scripts keep
            // running.
            for (int i = 0, cnt = renders.Count; i < cnt; i++)
            {
                renders[i].enabled = false;
            }
            if (!ignoreColliders)
            {
                for (int i = 0, cnt = colliders.Count; i < cnt; i++)
                {
                    colliders[i].enabled = false;
                }
            }
            for (int i = 0; i < videoPlayers.Count; i++)
            {
                videoPlayers[i].Pause();
            }
            for (int i = 0; i < audioSources.Count; i++)
            {
                audioSources[i].Pause();
            }
            OnEndShow();
        }

        /// <summary>
        /// Decides from the cached lists without reparsing, so the answer reflects the last Show,
        /// Hide or Awake. If the first renderer is disabled, Show runs. With no renderers and no
        /// usable colliders it does nothing.
        /// </summary>
        public void Switch()
        {
            bool shown = false;
            if (renders.Count > 0)
            {
                if (renders[0].enabled)
                {
                    shown = true;
                }
            }
            else if (colliders.Count > 0 && !ignoreColliders)
            {
                if (colliders[0].enabled)
                {
                    shown = true;
                }
            }
            else
            {
                return;
            }
            if (shown)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
    }
}
