/*
 * Fills an array of Renderers with image files from one folder, choosing which files go in and in
 * what order by creation time or at random according to fileFilterType. Start must run first: it
 * records the renderer count, resolves the folder path and creates the folder. Show builds the
 * list of chosen paths and starts a coroutine that loads them one per frame into the renderers'
 * main textures, reusing textures already loaded from the same path. The inherited lockIn flag is
 * shared by Show, both coroutines and OnDisable: it is raised while a load runs so that
 * overlapping Show calls are refused.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.IO;
using System.Linq;
using System.Collections;  // 不可缺；IEnumerator
using System.Collections.Generic;  // 不可缺；Dictionary, List, Func<>等

namespace Wormhole
{
    public class DispTexturesDirectoryToRenderers : DisplayBase
    {
        [Header("从outDirType指定的文件夹根路径下的文件夹到最终保存的文件夹名称连成的路径，与WOut……脚本指定的MiddlePath一致")]
        public string middlePath = "WormholeOut";
        [Header("要展示的目标文件夹的路径的类型")]
        public DirType outDirType;
        [Header("文件筛选类型，RandomAfterLatest(1，2,3)-最新(1,2,3)个文件后随机，RandomAfterEarliest(1，2,3)-最老(1,2,3)个文件后随机，Random-随机, FromLatestToEarly-最新优先, FromEarliestToLate-最老优先")]
        public FileFilterSortType fileFilterType;
        [Header("要改成Texture贴图的目标Renderer")]
        public Renderer[] target;
        /// <summary>
        /// Copy of target.Length taken in Start. The selection logic and OnDisable read this copy
        /// instead of the array, so resizing target after Start goes unseen.
        /// </summary>
        private int targetCount;
        [Header("标记是否在Start的时候显示，不勾选的话就只在UnityEvent调用的时候再显示")]
        public bool showAtStart;
        [Header("预置一些空图片，填充那些没有被足够的图片占满的空格")]
        public Texture2D[] nullTextures;

        /// <summary>
        /// Resolved folder path, set once in Start; Show reads it without resolving it again.
        /// </summary>
        internal string targetDirFullPath = "";
        /// <summary>
        /// Paths chosen by the latest ParseTextureUrlsList, in the order they are assigned to
        /// target[0], target[1] and so on.
        /// </summary>
        List<string> targetTexPath = new List<string>();
        /// <summary>
        /// Cache from file path to loaded texture. Entries are only ever added, so a file shown
        /// again is not re-read even if its contents changed, and every loaded texture stays
        /// referenced for the component's lifetime.
        /// </summary>
        Dictionary<string, Texture2D> dicFromPathToTex2D = new Dictionary<string, Texture2D>();
        void Start()
        {
            targetCount = target.Length;
            if (targetCount == 0)
            {
                // With no renderers the lock is raised here and OnDisable never lowers it, so Show
                // always refuses.
                lockIn = true;
            }
            // Only the StreamingAssets type prefers a main folder supplied by a parent
            // WormholeSrc. Every other type, and a missing parent or an empty parent folder, falls
            // back to GeneralUtility.GetTargetDirPath.
            if (outDirType == DirType.StreamingAssets)
            {
                WormholeSrc w = GetComponentInParent<WormholeSrc>();
                if (w != null)
                {
                    string parDir = w.GetMainDirPath();
                    if (!string.IsNullOrEmpty(parDir))
                    {
                        targetDirFullPath = System.IO.Path.Combine(parDir, middlePath);
                    }
                    else
                    {
                        targetDirFullPath = GeneralUtility.GetTargetDirPath(outDirType, middlePath);
                    }
                }
                else
                {
                    targetDirFullPath = GeneralUtility.GetTargetDirPath(outDirType, middlePath);
                }
            }
            else
            {
                targetDirFullPath = GeneralUtility.GetTargetDirPath(outDirType, middlePath);
            }
            //创建文件夹
            DirectoryInfo directory = new DirectoryInfo(targetDirFullPath);
            if (!directory.Exists)
            {
                directory.Create();
            }
            if (showAtStart)
            {
                Show();
            }
        }

        public void Show()
        {
            // Refuses while a load is running, or permanently when no renderers exist. The caller
            // gets only a log message, and nothing is queued for retry.
            if (lockIn)
            {
                Debug.LogError("调用过于平凡，请稍后再试");
                return;
            }
            OnStartShow();
            // Selection happens synchronously, but textures arrive later because the coroutine
            // yields between slots, so OnEndShow below runs before most images are applied.
            // StartCoroutine runs the coroutine up to its first yield at once, which raises lockIn
            // before Show returns.
            ParseTextureUrlsList();
            StartCoroutine(LoadImagesFromDir(targetTexPath, target));
            OnEndShow();
            
        }

        private void ParseTextureUrlsList()
        {
            List<string> imageFiles = GetImageFiles(targetDirFullPath);

            // Pairs each path with its file-system creation time, which every ordering below sorts
            // on.
            List<(string filePath, DateTime CreationTime)> files = new List<(string filePath, DateTime CreationTime)>();
            foreach (var item in imageFiles)
            {
                FileInfo fileInfo = new FileInfo(item);
                files.Add((item, fileInfo.CreationTime));
            }
            // When the folder holds no images, the previous targetTexPath is kept rather than
            // cleared, so the coroutine reapplies the last selection.
            if (files.Count == 0)
            {
                return;
            }
            targetTexPath.Clear();

            // Each RandomAfter case sorts newest-first (Latest) or oldest-first (Earliest), keeps
            // the first N files in fixed slots and fills the remaining slots with a random pick
            // from the rest. Example: with six files, four renderers and RandomAfterLatest2, the
            // two newest go to target[0] and target[1], and two of the other four are picked at
            // random for target[2] and target[3].
            switch (fileFilterType)
            {
                case FileFilterSortType.RandomAfterLatest1:
                    files.Sort((x, y) => y.CreationTime.CompareTo(x.CreationTime));
                    {
                        string topFile = files.First().filePath;
                        targetTexPath.Add(topFile);
                        // With one renderer or a single file, only the newest file is used.
                        if (targetCount > 1 && files.Count > 1)
                        {
                            List<(string filePath, DateTime CreationTime)> subFiles = files.Skip(1).ToList();
                            List<string> cFile = RandomSelectFiles(subFiles, Mathf.Min(files.Count - 1, targetCount - 1));
                            targetTexPath.AddRange(cFile);
                        }
                    }
                    break;
                case FileFilterSortType.RandomAfterLatest2:
                    files.Sort((x, y) => y.CreationTime.CompareTo(x.CreationTime));
                    // Renderer counts at or below the number of fixed slots just take that many
                    // leading files. The count checks guard against folders with fewer files than
                    // fixed slots.
                    if (targetCount == 1)
                    {
                        string topFile = files.First().filePath;
                        targetTexPath.Add(topFile);
                    }
                    else if (targetCount == 2)
                    {
                        targetTexPath.Add(files[0].filePath);
                        if (files.Count > 1)
                        {
                            targetTexPath.Add(files[1].filePath);
                        }
                    }
                    else
                    {
                        {
                            targetTexPath.Add(files[0].filePath);
                            if (files.Count > 1)
                            {
                                targetTexPath.Add(files[1].filePath);
                            }
                            if (files.Count > 2)
                            {
                                List<(string filePath, DateTime CreationTime)> subFiles = files.Skip(2).ToList();
                                // Min keeps the random request within both the remaining files and
                                // the remaining renderers, which RandomSelectFiles needs because
                                // it cannot pick more files than it is given.
                                List<string> cFile = RandomSelectFiles(subFiles, Mathf.Min(files.Count - 2, targetCount - 2));
                                targetTexPath.AddRange(cFile);
                            }
                        }
                    }
                    break;
                case FileFilterSortType.RandomAfterLatest3:
                    files.Sort((x, y) => y.CreationTime.CompareTo(x.CreationTime));
                    if (targetCount == 1)
                    {
                        string topFile = files.First().filePath;
                        targetTexPath.Add(topFile);
                    }
                    else if (targetCount == 2)
                    {
                        targetTexPath.Add(files[0].filePath);
                        if (files.Count > 1)
                        {
                            targetTexPath.Add(files[1].filePath);
                        }
                    }
                    else if (targetCount == 3)
                    {
                        targetTexPath.Add(files[0].filePath);
                        if (files.Count > 1)
                        {
                            targetTexPath.Add(files[1].filePath);
                        }
                        if (files.Count > 2)
                        {
                            targetTexPath.Add(files[2].filePath);
                        }
                    }
                    else
                    {
                        {
                            targetTexPath.Add(files[0].filePath);
                            if (files.Count > 1)
                            {
                                targetTexPath.Add(files[1].filePath);
                            }
                            if (files.Count > 2)
                            {
                                targetTexPath.Add(files[2].filePath);
                            }
                            if (files.Count > 3)
                            {
                                List<(string filePath, DateTime CreationTime)> subFiles = files.Skip(3).ToList();
                                List<string> cFile = RandomSelectFiles(subFiles, Mathf.Min(files.Count - 3, targetCount - 3));
                                targetTexPath.AddRange(cFile);
                            }
                        }
                    }
                    break;
                case FileFilterSortType.RandomAfterEarliest1:
                    // The Earliest variants mirror the Latest ones with an ascending sort, so the
                    // oldest files take the fixed slots.
                    files.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                    {
                        string topFile = files.First().filePath;
                        targetTexPath.Add(topFile);
                        if (targetCount > 1 && files.Count > 1)
                        {
                            List<(string filePath, DateTime CreationTime)> subFiles = files.Skip(1).ToList();
                            List<string> cFile = RandomSelectFiles(subFiles, Mathf.Min(files.Count - 1, targetCount - 1));
                            targetTexPath.AddRange(cFile);
                        }
                    }
                    break;
                case FileFilterSortType.RandomAfterEarliest2:
                    files.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                    if (targetCount == 1)
                    {
                        string topFile = files.First().filePath;
                        targetTexPath.Add(topFile);
                    }
                    else if (targetCount == 2)
                    {
                        targetTexPath.Add(files[0].filePath);
                        if (files.Count > 1)
                        {
                            targetTexPath.Add(files[1].filePath);
                        }
                    }
                    else
                    {
                        {
                            targetTexPath.Add(files[0].filePath);
                            if (files.Count > 1)
                            {
                                targetTexPath.Add(files[1].filePath);
                            }
                            if (files.Count > 2)
                            {
                                List<(string filePath, DateTime CreationTime)> subFiles = files.Skip(2).ToList();
                                List<string> cFile = RandomSelectFiles(subFiles, Mathf.Min(files.Count - 2, targetCount - 2));
                                targetTexPath.AddRange(cFile);
                            }
                        }
                    }
                    break;
                case FileFilterSortType.RandomAfterEarliest3:
                    files.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                    if (targetCount == 1)
                    {
                        string topFile = files.First().filePath;
                        targetTexPath.Add(topFile);
                    }
                    else if (targetCount == 2)
                    {
                        targetTexPath.Add(files[0].filePath);
                        if (files.Count > 1)
                        {
                            targetTexPath.Add(files[1].filePath);
                        }
                    }
                    else if (targetCount == 3)
                    {
                        targetTexPath.Add(files[0].filePath);
                        if (files.Count > 1)
                        {
                            targetTexPath.Add(files[1].filePath);
                        }
                        if (files.Count > 2)
                        {
                            targetTexPath.Add(files[2].filePath);
                        }
                    }
                    else
                    {
                        {
                            targetTexPath.Add(files[0].filePath);
                            if (files.Count > 1)
                            {
                                targetTexPath.Add(files[1].filePath);
                            }
                            if (files.Count > 2)
                            {
                                targetTexPath.Add(files[2].filePath);
                            }
                            if (files.Count > 3)
                            {
                                List<(string filePath, DateTime CreationTime)> subFiles = files.Skip(3).ToList();
                                List<string> cFile = RandomSelectFiles(subFiles, Mathf.Min(files.Count - 3, targetCount - 3));
                                targetTexPath.AddRange(cFile);
                            }
                        }
                    }
                    break;
                case FileFilterSortType.FromLatestToEarly:
                    files.Sort((x, y) => y.CreationTime.CompareTo(x.CreationTime));
                    {
                        // The plain ordered cases take the first targetCount files with no
                        // randomness. They assign a new list to targetTexPath instead of filling
                        // the cleared one.
                        List<(string filePath, DateTime CreationTime)> cFile = files.Take(Mathf.Min(targetCount, files.Count)).ToList();
                        targetTexPath = cFile.Select(x => x.filePath).ToList();
                    }
                    break;
                case FileFilterSortType.FromEarliestToLate:
                    files.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                    {
                        List<(string filePath, DateTime CreationTime)> cFile = files.Take(Mathf.Min(targetCount, files.Count)).ToList();
                        targetTexPath = cFile.Select(x => x.filePath).ToList();
                    }
                    break;
                default:
                    {
                        // Any filter value without its own case picks up to targetCount files at
                        // random from the whole folder, so the slot order is random too.
                        List<string> cFile = RandomSelectFiles(files, Mathf.Min(targetCount, files.Count));
                        targetTexPath.AddRange(cFile);
                    }
                    break;
            }
            
        }

        List<string> GetImageFiles(string folderPath)
        {
            List<string> imageFiles = new List<string>();

            string[] extensions = { ".png", ".jpg", ".jpeg" };

            // Directory.GetFiles lists only the top level of the folder, so images in subfolders
            // are not found. The extension test ignores case, so .PNG and .Jpg match.
            string[] files = Directory.GetFiles(folderPath);

            foreach (var file in files)
            {
                foreach (var extension in extensions)
                {
                    if (file.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        imageFiles.Add(file);
                        break; // 不再继续匹配其他拓展名
                    }
                }
            }

            return imageFiles;
        }

        // 辅助方法：从文件列表中随机选择指定数量的文件
        List<string> RandomSelectFiles(List<(string filePath, DateTime CreationTime)> files, int count)
        {
            List<string> selectedFiles = new List<string>();
            // Works on a copy so the caller's list stays untouched. Each pass picks an index below
            // the shrinking count n and removes that entry, so no file is picked twice. Example
            // with three files and count 2: Next(3) picks one of three, then Next(2) picks one of
            // the remaining two. count must not exceed files.Count, which every caller ensures
            // with Mathf.Min.
            List<(string filePath, DateTime CreationTime)> tempFiles = new List<(string filePath, DateTime CreationTime)>(files);
            System.Random random = new System.Random();
            int n = tempFiles.Count;
            for (int i = 0; i < count; i++)
            {
                int k = random.Next(n--);
                selectedFiles.Add(tempFiles[k].filePath);
                tempFiles.RemoveAt(k);
            }
            return selectedFiles;
        }

        IEnumerator LoadImagesFromDir(List<string> imagesList, Renderer[] _targetRenderers)
        {
            // A second coroutine started while one runs exits at once, leaving the first in charge
            // of the renderers.
            if (lockIn)
            {
                yield break;
            }
            else
            {
                lockIn = true;
                //设置空图片
                if (imagesList.Count < _targetRenderers.Length && nullTextures.Length > 0)
                {
                    for (int i = _targetRenderers.Length - 1; i >= imagesList.Count; i--)
                    {
                        int rand = UnityEngine.Random.Range(0, nullTextures.Length);
                        _targetRenderers[i].material.mainTexture = nullTextures[rand];
                    }
                }
                //分步加载i次
                for (int i = 0; i < imagesList.Count && i < _targetRenderers.Length; i++)
                {
                    string imgUrlTemp = imagesList[i];
                    // A cached path is applied in the same frame without a request; only the yield
                    // at the end of the loop separates it from the next slot.
                    if (dicFromPathToTex2D.ContainsKey(imgUrlTemp))
                    {
                        if (_targetRenderers[i] != null)
                        {
                            _targetRenderers[i].material.mainTexture = dicFromPathToTex2D[imgUrlTemp];
                        }
                    }
                    else
                    {
                        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(imagesList[i]))
                        {
                            yield return uwr.SendWebRequest();

                            if (uwr.result == UnityWebRequest.Result.Success)
                            {
                                // 创建一个新的纹理
                                Texture2D texture = new Texture2D(16, 16);
                                // 将下载的图片数据加载到纹理中
                                ImageConversion.LoadImage(texture, uwr.downloadHandler.data);
                                //将还没有的路径和贴图缓存住
                                dicFromPathToTex2D.Add(imgUrlTemp, texture);
                                // 设置Renderer的材质贴图为从URL获取的图片
                                if (_targetRenderers[i] != null)
                                {
                                    _targetRenderers[i].material.mainTexture = texture;
                                }
                            }
                            else
                            {
                                // A failed load only logs. That renderer keeps its previous
                                // texture, and later slots still load.
                                Debug.Log("图片(" + imagesList[i] + ")加载出错." + uwr.error);
                            }
                        }
                    }
                    // Waits one frame after each slot, cached or not, which spreads the work
                    // across frames.
                    yield return 0;
                }
                // Only released once every slot is processed; an exception before here would leave
                // the component locked (a deactivation releases it in OnDisable).
                lockIn = false;
            }
        }

        void OnDisable()
        {
            // Deactivation stops a running load before it releases the lock, so release it here
            // (a component without renderers stays locked).
            if (targetCount > 0)
            {
                lockIn = false;
            }
        }
        /// <summary>
        /// Loads a single path into a single renderer under the same lock, without reading or
        /// filling the cache. The lock stays raised for one extra frame after the texture is set.
        /// </summary>
        IEnumerator LoadImage(string imagePath, Renderer targetRenderer)
        {
            if (lockIn)
            {
                yield break;
            }
            else
            {
                lockIn = true;
                using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(imagePath))
                {
                    yield return uwr.SendWebRequest();

                    if (uwr.result == UnityWebRequest.Result.Success)
                    {
                        // 创建一个新的纹理
                        Texture2D texture = new Texture2D(16, 16);

                        // 将下载的图片数据加载到纹理中
                        ImageConversion.LoadImage(texture, uwr.downloadHandler.data);

                        // 设置Renderer的材质贴图为从URL获取的图片
                        if (targetRenderer != null)
                        {
                            targetRenderer.material.mainTexture = texture;
                        }
                    }
                    else
                    {
                        Debug.Log("图片加载出错." + uwr.error);
                    }
                }
                yield return 0;
                lockIn = false;
            }
        }
    }
}
