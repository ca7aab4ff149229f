/*
 * Splits a text into lines and writes them in order into arrays of TMP_Text, UI Text and TextMesh
 * components. The text comes from a TextAsset set in the inspector. When that is empty, it comes
 * from a file whose full path is built from dirType and pathInDir and read with a UnityWebRequest
 * coroutine. Start builds the path and, if startAtBeginning is set, shows the text at once. Show
 * and ShowFile do the same on demand, and ShowFile first replaces the path through the PathInDir
 * setter. Every route ends in ShowText, which fills each component array on its own from one
 * shared array of lines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace Wormhole
{
    /// <summary>
    /// 将txt文件通过空格分行并填充到指定的Text组件上。
    /// 可取代打字机组件PrintingTextShow
    /// </summary>
    public class DispTxtFileToTextComponents : DisplayBase
    {
        /// <summary>
        /// When this is assigned, Start skips building the path and Show uses this text directly,
        /// but ShowFile ignores it and always loads from file.
        /// </summary>
        [Header("如果是静态的指定的txt文本，直接赋值此项则会初始化时完成显示,该值指定则屏蔽下两个参数")]
        public TextAsset txtAsset;
 
        [Header("（动态加载文件（txtAsset为空时有效)）的文本所在的路径类型")]
        public DirType dirType = DirType.MulDisc;

        [Header("（动态加载文件（txtAsset为空时有效)）从dirType指定的文件夹根路径下的文件夹到最终保存的文件夹名称连成的路径，与WOut……脚本指定的MiddlePath一致，如WormholeOut/XXX/YYY.txt")]
        public string pathInDir = "";


        [Header("是否已启动就直接显示")]
        public bool startAtBeginning = false;

        [Header("文本头部优先标记，勾选则从第一段对第一个Text组件依次向后对应，不勾选则最后一段对应最后一个Text组件依次向前对应")]
        public bool headIsPriority = true;

        /// <summary>
        /// Stays empty until Start runs with no txtAsset or PathInDir is assigned, and Show loads
        /// nothing while it is empty.
        /// </summary>
        internal string targetFileFullPath = "";

        /// <summary>
        /// Lines from the latest ShowText call, replaced on each call and shared by all three
        /// component loops.
        /// </summary>
        private string[] sourceStrings;

        [Header("字符串显示的载体，TMP_Text专用，不用则留空即可")]
        public TMP_Text[] targetTMPTexts;

        [Header("字符串显示的载体，UI_Text专用，不用则留空即可")]
        public Text[] targetUITexts;

        [Header("字符串显示的载体，TextMesh专用，不用则留空即可")]
        public TextMesh[] targetTextMeshs;

        /// <summary>
        /// Assigning rebuilds targetFileFullPath at once with the same rules as Start, so a load
        /// can follow immediately.
        /// </summary>
        public string PathInDir
        {
            get
            {
                return pathInDir;
            }
            set
            {
                pathInDir = value;
                // For WormholeProject the nearest WormholeSrc among the parents supplies the base
                // folder; without one, or when it returns an empty folder,
                // GeneralUtility.GetTargetFilePath builds the path as for every other dirType.
                if (dirType == DirType.WormholeProject)
                {

                    WormholeSrc WormholeSrc = GetComponentInParent<WormholeSrc>();
                    if (WormholeSrc != null)
                    {
                        string exihibitsDir = WormholeSrc.GetMainDirPath();
                        if (!string.IsNullOrEmpty(exihibitsDir))
                        {
                            // Path.Combine appends pathInDir to the base folder, and a rooted
                            // pathInDir replaces the folder entirely.
                            targetFileFullPath = System.IO.Path.Combine(exihibitsDir, pathInDir);
                        }
                        else
                        {
                            targetFileFullPath = GeneralUtility.GetTargetFilePath(dirType, pathInDir);
                        }
                    }
                    else
                    {
                        targetFileFullPath = GeneralUtility.GetTargetFilePath(dirType, pathInDir);
                    }
                }
                else
                {
                    targetFileFullPath = GeneralUtility.GetTargetFilePath(dirType, pathInDir);
                }
            }
        }

        void Start()
        {
            // With a TextAsset set, path building is skipped, so targetFileFullPath stays empty.
            if (txtAsset == null)
            {
                if (dirType == DirType.WormholeProject)
                {

                    WormholeSrc WormholeSrc = GetComponentInParent<WormholeSrc>();
                    if (WormholeSrc != null)
                    {
                        string exihibitsDir = WormholeSrc.GetMainDirPath();
                        if (!string.IsNullOrEmpty(exihibitsDir))
                        {
                             targetFileFullPath = System.IO.Path.Combine(exihibitsDir, pathInDir);
                        }
                        else
                        {
                             targetFileFullPath = GeneralUtility.GetTargetFilePath(dirType, pathInDir);
                        }
                    }
                    else
                    {
                        targetFileFullPath = GeneralUtility.GetTargetFilePath(dirType, pathInDir);
                    }
                }
                else
                {
                    targetFileFullPath = GeneralUtility.GetTargetFilePath(dirType, pathInDir);
                }
            }

            if (startAtBeginning)
            {
                if (txtAsset != null)
                {
                    ShowText(txtAsset.text);
                }
                else
                {
                    // The file loads in a coroutine, so the text appears some frames after Start
                    // rather than within it.
                    StartCoroutine(LoadSourceTxt(ShowText));
                }
            }
        }

        public void Show()
        {
            // OnStartShow and OnEndShow run synchronously around the call, so when the text comes
            // from a file, OnEndShow runs before the coroutine has delivered it.
            OnStartShow();
            
            if (txtAsset != null)
            {
                ShowText(txtAsset.text);
            }
            else
            {
                if (!string.IsNullOrEmpty(this.targetFileFullPath))
                {
                    StartCoroutine(LoadSourceTxt(ShowText));
                }
            }


            OnEndShow();
        }

        /// <summary>
        /// Treats _url as pathInDir, resolved against dirType's folder, and starts no load between
        /// the two callbacks if the resolved path is empty.
        /// </summary>
        public void ShowFile(string _url)
        {
            PathInDir = _url;

            OnStartShow();

            if (!string.IsNullOrEmpty(this.targetFileFullPath))
            {
                StartCoroutine(LoadSourceTxt(ShowText));
            }

            OnEndShow();
        }

        /// <summary>
        /// Sends a GET for the resolved path and passes the response text to doneAction only on
        /// success; on failure it logs the error and doneAction is never called, and the using
        /// block disposes the request when the coroutine ends.
        /// </summary>
        IEnumerator LoadSourceTxt(System.Action<string> doneAction)
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(this.targetFileFullPath))
            {
                yield return uwr.SendWebRequest();
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    doneAction(uwr.downloadHandler.text);
                }
                else
                {
                   Debug.Log("加载出错。" + uwr.error);
                }
            }
        }

        private void ShowText(string value)
        {
            // Null or empty input leaves every component unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Only '\n' splits and empty entries are kept, but a final line end ends the last line
            // rather than starting an empty one: "a\r\n\nb\n" gives "a\r", "" and "b".
            this.sourceStrings = (value.EndsWith("\n") ? value.Remove(value.Length - 1) : value).Split(new char[] { '\n' }, System.StringSplitOptions.None);

            if (sourceStrings.Length != 0)
            {
                // Each array is filled separately from the same lines, so all three kinds show the
                // same text at matching positions, and each loop stops at the shorter of
                // components and lines, leaving extra components as they were.
                if (targetTMPTexts != null && targetTMPTexts.Length != 0)
                {
                    if (headIsPriority)
                    {
                        for (int i = 0, j = 0; i < this.targetTMPTexts.Length && j < this.sourceStrings.Length; i++, j++)
                        {
                            this.targetTMPTexts[i].text = this.sourceStrings[j];
                        }
                    }
                    else
                    {
                        for (int i = this.targetTMPTexts.Length - 1, j = this.sourceStrings.Length - 1; i >= 0 && j >= 0; i--, j--)
                        {
                            this.targetTMPTexts[i].text = this.sourceStrings[j];
                        }
                    }
                }

                if (targetTextMeshs != null && targetTextMeshs.Length != 0)
                {
                    if (headIsPriority)
                    {
                        for (int i = 0, j = 0; i < this.targetTextMeshs.Length && j < this.sourceStrings.Length; i++, j++)
                        {
                            this.targetTextMeshs[i].text = this.sourceStrings[j];
                        }
                    }
                    else
                    {
                        for (int i = this.targetTextMeshs.Length - 1, j = this.sourceStrings.Length - 1; i >= 0 && j >= 0; i--, j--)
                        {
                            this.targetTextMeshs[i].text = this.sourceStrings[j];
                        }
                    }
                }
                if (targetUITexts != null && targetUITexts.Length != 0)
                {
                    if (headIsPriority)
                    {
                        for (int i = 0, j = 0; i < this.targetUITexts.Length && j < this.sourceStrings.Length; i++, j++)
                        {
                            this.targetUITexts[i].text = this.sourceStrings[j];
                        }
                    }
                    else
                    {
                        for (int i = this.targetUITexts.Length - 1, j = this.sourceStrings.Length - 1; i >= 0 && j >= 0; i--, j--)
                        {
                            this.targetUITexts[i].text = this.sourceStrings[j];
                        }
                    }
                }
            }
            else
            {
                Debug.Log("目标内容中没有可以显示的字符串内容。");
            }
        }
    }
}
