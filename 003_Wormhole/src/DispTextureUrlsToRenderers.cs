/*
 * Downloads images from URLs and puts them on a fixed array of renderers, one image per renderer
 * index. Start loads the inspector list. Show splits a string into new URLs, puts them at the
 * front of the stored list and loads only those. One load coroutine runs at a time, guarded by the
 * inherited lockIn flag. When fewer images arrive than there are renderers, old textures shift
 * along or the spare slots get placeholders, and then each URL is fetched in turn. Downloaded
 * textures that no renderer still shows are destroyed at the end. OnDisable releases the lock, and
 * Reset reloads the stored list or fills placeholders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Wormhole
{
    public class DispTextureUrlsToRenderers : DisplayBase
    {
        [Header("要改成Texture贴图的目标Renderer")]
        public Renderer[] targetRenderers;
        /// <summary>
        /// Renderer count cached in Start. OnDisable releases the lock only when this is above
        /// zero.
        /// </summary>
        int targetCount = 0;

        [Header("要显示的Texture的URL地址列表，也可以为空通过Show方法动态设置")]
        public List<string> targetTexturePaths;

        [Header("新图片少于目标Renderer数量的情况下，勾选这个进来将附加（之前的保留）,不勾选则替换（之前的清除）")]
        public bool newTextureWillAdd = true;

        [Header("预置一些空图片，填充那些没有被足够的图片占满的空格")]
        public Texture2D[] nullTextures;

        Vector3 oriValue = Vector3.zero;

        /// <summary>
        /// Textures downloaded here; each load ends by destroying those no renderer shows any more.
        /// </summary>
        List<Texture2D> loadedTextures = new List<Texture2D>();

        private void Start()
        {
            targetCount = targetRenderers.Length;
            if (targetCount == 0)
            {
                // Without renderers the lock stays set, so every Show call is refused and every
                // load coroutine exits at once.
                lockIn = true;
            }
            
            if (targetTexturePaths != null && targetTexturePaths.Count > 0)
            {
                // ToArray copies the list, so later Show calls that edit targetTexturePaths do not
                // change the array this load walks.
                StartCoroutine(LoadImagesFromDir(targetTexturePaths.ToArray(), targetRenderers));
            }
        }

        public void Show(string pathsString)
        {
            // lockIn is held while a load coroutine runs, so a Show during a load is logged and
            // dropped rather than queued.
            if (lockIn)
            {
                Debug.LogError("调用过于平凡，请稍后再试");
                return;
            }
            OnStartShow();
            // Entries may be split by '|' or by a newline, so "a.png|b.png\nc.png" yields three
            // URLs.
            string[] paths = pathsString.Split(new char[2] { '|', '\n' });
            if (paths.Length == 0)
            {
                return;
            }

            // In both modes the new URLs go to the front, matching the coroutine, which puts new
            // images on the first renderers.
            if (newTextureWillAdd)
            {
                //添加的排前面
                targetTexturePaths.InsertRange(0, paths);
            }
            else
            {
                targetTexturePaths.Clear();    //清空现有的，然后再添加
                targetTexturePaths.InsertRange(0, paths);
            }

            //把多余的去掉
            if (targetTexturePaths.Count > targetRenderers.Length)
            {
                // The list keeps at most one entry per renderer. With 4 renderers, 3 stored
                // entries and 2 new URLs in add mode, the 5th entry is dropped.
                targetTexturePaths.RemoveRange(targetRenderers.Length, targetTexturePaths.Count - targetRenderers.Length);
            }

            // Only the new URLs are downloaded. In add mode the older images reach their new slots
            // through the texture shift in the coroutine, not by downloading again.
            StartCoroutine(LoadImagesFromDir(paths, targetRenderers));
        }

        IEnumerator LoadImagesFromDir(string[] _newImagesList, Renderer[] _targetRenderers)
        {
            if (lockIn)
            {
                yield break;
            }
            // Set before the first yield, so a second call started in the same frame already sees
            // the lock.
            lockIn = true;

            if (_newImagesList.Length < _targetRenderers.Length)
            {
                if (newTextureWillAdd)
                {
                    // Walks from the last renderer down, so each source slot is read before it is
                    // overwritten. With 5 renderers and 2 new images, renderer 4 takes renderer
                    // 2's texture, 3 takes 1's and 2 takes 0's; renderers 0 and 1 then get the
                    // downloads.
                    for (int i = _targetRenderers.Length - 1; i - _newImagesList.Length >= 0; i--)
                    {
                        // A source slot with no texture gives its destination a placeholder
                        // instead.
                        if (_targetRenderers[i - _newImagesList.Length].material.mainTexture != null)
                        {
                            _targetRenderers[i].material.mainTexture = _targetRenderers[i - _newImagesList.Length].material.mainTexture;
                        }
                        else
                        {
                            if (nullTextures.Length != 0)
                            {
                                // Random.Range with ints excludes the upper bound, so the index
                                // stays inside nullTextures.
                                int randomPosi = Random.Range(0, nullTextures.Length);
                                _targetRenderers[i].material.mainTexture = nullTextures[randomPosi];
                            }
                            else
                            {
                                // With no placeholders set, Unity's built-in white texture is
                                // used.
                                _targetRenderers[i].material.mainTexture = Texture2D.whiteTexture;
                            }
                        }
                    }
                }
                else
                {
                    // In replace mode every renderer past the new images gets a placeholder,
                    // dropping what it showed.
                    for (int k = _newImagesList.Length; k < _targetRenderers.Length; k++)
                    {
                        if (nullTextures.Length != 0)
                        {
                            int randomPosi = Random.Range(0, nullTextures.Length);
                            _targetRenderers[k].material.mainTexture = nullTextures[randomPosi];
                        }
                        else
                        {
                            _targetRenderers[k].material.mainTexture = Texture2D.whiteTexture;
                        }
                    }
                }
            }

            // Downloads run one after another, and URLs beyond the renderer count are never
            // fetched.
            for (int i = 0, cnt = _newImagesList.Length, cnt2 = _targetRenderers.Length; i < cnt && i < cnt2; i++)
            {
                var imgUrlTemp = _newImagesList[i];
                using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(imgUrlTemp))
                {
                    yield return uwr.SendWebRequest();
                    if (uwr.result == UnityWebRequest.Result.Success)
                    {
                        // The 16x16 size is only a starting point; LoadImage resizes the texture
                        // to the decoded image.
                        Texture2D texture = new Texture2D(16,16);
                        texture.LoadImage(uwr.downloadHandler.data);
                        // Kept so the cleanup below can destroy it once no renderer shows it.
                        loadedTextures.Add(texture);

                        if (_targetRenderers[i] != null)
                        {
                            _targetRenderers[i].material.mainTexture = texture;
                        }
                    }
                    else
                    {
                        // A failed download is only logged, and that renderer keeps whatever it
                        // showed, shifted or old.
                        Debug.Log("图片(" + imgUrlTemp + ")加载出错." + uwr.error);
                    }
                }
                // Waits one more frame before the next URL.
                yield return 0;
            }

            // Downloaded textures that were replaced or shifted out are destroyed, so repeated
            // loads do not keep piling up texture memory.
            for (int k = loadedTextures.Count - 1; k >= 0; k--)
            {
                if (!System.Array.Exists(_targetRenderers, r => r != null && r.material.mainTexture == loadedTextures[k]))
                {
                    Destroy(loadedTextures[k]);
                    loadedTextures.RemoveAt(k);
                }
            }

            // The lock drops only after cleanup and OnEndShow, and only then can the next Show
            // start a load.
            OnEndShow();
            lockIn = false;
        }

        private void OnDisable()
        {
            // Deactivation stops a running load before it releases the lock, so release it here
            // (a component without renderers stays locked).
            if (targetCount > 0)
            {
                lockIn = false;
            }
        }

        public override void Reset()
        {
            if (targetRenderers != null)
            {
                if (targetTexturePaths != null && targetTexturePaths.Count > 0)
                {
                    // The stored list is reloaded as it stands, not shifted in as new images; the
                    // coroutine reads newTextureWillAdd before its first yield.
                    bool willAdd = newTextureWillAdd;
                    newTextureWillAdd = false;
                    // If a load holds the lock, this coroutine exits at once and the stored list
                    // is not reloaded.
                    StartCoroutine(LoadImagesFromDir(targetTexturePaths.ToArray(), targetRenderers));
                    newTextureWillAdd = willAdd;
                }
                else
                {
                    // With no stored URLs, every renderer gets a placeholder or the white texture.
                    for (int i = 0, cnt = targetRenderers.Length; i < cnt; i++)
                    {
                        if (nullTextures.Length != 0)
                        {
                            int randomPosi = Random.Range(0, nullTextures.Length);
                            targetRenderers[i].material.mainTexture = nullTextures[randomPosi];
                        }
                        else
                        {
                            targetRenderers[i].material.mainTexture = Texture2D.whiteTexture;
                        }
                    }
                }
            }
        }
    }
}
