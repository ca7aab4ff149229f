/*
 * Parses an XML string and, for each child of the root element, instantiates the prefab of every
 * XMLNodePrefab entry whose nodeName equals the child's name, then feeds that child to the new
 * instance. Depending on the entry's show type, the child's text is either shown directly or used
 * as a path to load an image, text, video, audio clip or AssetBundle. Otherwise the child's text
 * or XML is passed on through SendMessage or to nested XML scripts. Show and ShowContent both go
 * through ParseXMLItems to ShowContentToContainer. There the xmlChanged flag decides whether old
 * instances are destroyed and rebuilt or only reactivated, and Hide just deactivates them.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

namespace Wormhole
{
    /// <summary>
    /// Inspector entry that binds one XML element name to a prefab, a parent, a display type and a
    /// folder type used to resolve resource paths.
    /// </summary>
    [System.Serializable]
    public class XMLNodePrefab
    {
        [Header("XML节点资源的呈现类型,即该资源要显示在什么组件上")]
        public ExtendSrcShowType xmlNodeTargetSrcShowType;
        [Header("目标资源的地址类型，完整地址由这个类型对应的文件夹地址加xml节点InnerText组合而成")]
        public DirType targetDirType;

        [Header("该条目对应的资源生成的原型Prefab")]
        public Transform typePrefab;
        /// <summary>
        /// ShowContentToContainer needs both this and typePrefab to be set; an entry with either
        /// one null is logged and skipped for every matching child.
        /// </summary>
        [Header("该条目对应的资源生成的模型的父物体，置空则统一服从该脚本统一指定的targetContainerTransfrom")]
        public Transform prefabsParent;


        [Header("勾选会在生成的typePrefab物体及其下寻找的WmhXmlContentToXmlNode或WmhXmlNodeToGameObjectOrder脚本，把XML传给它们继续往后传递")]
        public bool continueTransXmlNode = false;

        /// <summary>
        /// Compared with == against the child's Name, so matching is exact and case-sensitive, and
        /// several entries with the same name each create their own instance.
        /// </summary>
        [Header("节点名称")]
        public string nodeName = "";
    }

    /// <summary>
    /// 根据XML根节点下各子节点的名称，按xmlNodePrefabList中的定义实例化对应的Prefab，
    /// 并将节点内容或节点指向的资源（图片、文本、视频、声音、AssetBundle）显示到生成物体的对应组件上，
    /// 或将节点内容继续传递给生成物体上的脚本
    /// </summary>
    public class DispXmlTemplateItemToDynamicComponents : DisplayBase
    {
        [Header("XML节点字符串，设置则为静态，不设置则可以通过Show方法直接调用")]
        [TextArea(1, 50)]
        public string xmlContent = "";

        [Header("XML资源类型定义列表")]
        public XMLNodePrefab[] xmlNodePrefabList;

        /// <summary>
        /// Starts true so the first Show builds instances; the XmlContent setter, used by
        /// ShowContent, sets it again.
        /// </summary>
        private bool xmlChanged = true;

        /// <summary>
        /// Objects created by the last rebuild, in creation order; the next rebuild destroys them,
        /// while Hide and the reuse branch only switch their active state.
        /// </summary>
        private List<Transform> transformInstances = new List<Transform>();
        /// <summary>
        /// Setting through the property, even to identical text, marks the content as changed so
        /// the next parse rebuilds every instance, but writing the field directly does not.
        /// </summary>
        public string XmlContent
        {
            get
            {
                return xmlContent;
            }
            set
            {
                xmlContent = value;
                xmlChanged = true;
            }
        }

        /// <summary>
        /// Since xmlChanged is reset after a rebuild, only the first Show builds instances, and
        /// later calls only reactivate them unless new content was set through XmlContent.
        /// </summary>
        public void Show()
        {
            if (string.IsNullOrEmpty(xmlContent))
            {
                Debug.Log("xmlContent为空，没有指定XML内容可供显示"); return;
            }

            OnStartShow();

            if (xmlContent == "")
            {
                Debug.Log("没有xmlContent供显示");
            }
            else
            {
                ParseXMLItems(xmlContent);
            }

            OnEndShow();
        }

        /// <summary>
        /// Always rebuilds, because the assignment through XmlContent raises xmlChanged before
        /// parsing.
        /// </summary>
        public void ShowContent(string _xmlNodeContetn)
        {
            if (string.IsNullOrEmpty(_xmlNodeContetn))
            {
                Debug.Log("_xmlContetn参数为空，没有指定XML内容可供显示"); return;
            }
            OnStartShow();

            this.XmlContent = _xmlNodeContetn;
            ParseXMLItems(xmlContent);
            
            OnEndShow();
        }

        /// <summary>
        /// Only deactivates the instances; they stay in transformInstances and are reactivated by
        /// the next Show whose content has not changed.
        /// </summary>
        public void Hide()
        {

            if (xmlNodePrefabList == null || xmlNodePrefabList.Length == 0)
            {
                Debug.Log("没有指定XML内容可供显示");
                return;
            }

            for (int i = 0, n = transformInstances.Count; i < n; i++)
            {
                transformInstances[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 解析XML字符串，并将其根节点交给ShowContentToContainer生成显示内容
        /// </summary>
        /// <param name="content"></param>
        private void ParseXMLItems(string content)
        {
            // Malformed XML or any exception thrown while building is caught and logged; instances
            // made before the exception are kept, and xmlChanged stays set, so the next call
            // rebuilds.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(content);

                // DocumentElement is the single top-level element, and its direct children are the
                // items that get matched.
                XmlNode rootNode = doc.DocumentElement;

                if (rootNode != null)
                {
                    ShowContentToContainer(rootNode);
                }
                else
                {
                    Debug.LogError("XML根节点不存在");
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("XML节点解析失败。" + e.Message);
            }
        }

        /// <summary>
        /// 将XML文件的item节点解析到容器中
        /// </summary>
        /// <param name="rootNode"></param>
        private void ShowContentToContainer(XmlNode rootNode)
        {
            Debug.Log("ShowContentToContainer:" + rootNode.InnerXml);

            // Rebuild branch: first destroy every earlier instance, then create new ones from the
            // current root.
            if (xmlChanged)//如果换节点了就清空容器实例化列表
            {
                if (transformInstances != null && transformInstances.Count > 0)
                {
                    for (int i = 0, n = transformInstances.Count; i < n; i++)
                    {
                        // Destroy takes effect at the end of the frame, so for the rest of this
                        // frame the old objects still exist alongside the new ones.
                        Destroy(transformInstances[i].gameObject);
                    }
                    transformInstances.Clear();
                }

                // Every child is compared with every entry, so one instance is made per matching
                // child and entry pair, ordered by document position first and list position
                // second.
                for (int i = 0; i < rootNode.ChildNodes.Count; i++)
                {
                    for (int j = 0, n = xmlNodePrefabList.Length; j < n; j++)//遍历XML资源类型定义列表
                    {
                        if (rootNode.ChildNodes[i].Name == xmlNodePrefabList[j].nodeName)//找到XML节点中名称相同的XmlNodePrefab节点
                        {
                            XMLNodePrefab tempNodePrefab = xmlNodePrefabList[j];

                            XmlElement tempElement = rootNode.ChildNodes[i] as XmlElement;


                            if (xmlNodePrefabList[j].typePrefab == null || xmlNodePrefabList[j].prefabsParent == null)
                            {
                                Debug.Log(this.transform.name + "的脚本DispXmlTempateToDynamicComponents的xmlNodePrefabList【" + (j + 1) + "】的typePrefab或prefabsParent为空，无法生成");
                                continue;
                            }
                            // Instantiate keeps the prefab's own active state, so the instance is
                            // switched on explicitly, and it is recorded before any loading so a
                            // later rebuild or Hide still reaches it even if loading fails.
                            Transform instanceTransform = Instantiate<Transform>(xmlNodePrefabList[j].typePrefab, xmlNodePrefabList[j].prefabsParent);
                            transformInstances.Add(instanceTransform);
                            instanceTransform.gameObject.SetActive(true);

                            // Hands the element's full XML, including its own tag, to the first
                            // WmhXmlContentToXmlNode and the first WmhXmlNodeToGameObjectOrder
                            // found on the instance or its children, in addition to the show-type
                            // handling below.
                            if (tempNodePrefab.continueTransXmlNode)
                            {
                                WmhXmlContentToXmlNode findXmlContentToXmlNode = instanceTransform.GetComponentInChildren<WmhXmlContentToXmlNode>();

                                if (findXmlContentToXmlNode != null)
                                {
                                    findXmlContentToXmlNode.SetXMLContent(tempElement.OuterXml);
                                }
                                WmhXmlNodeToGameObjectOrder findXmlNodeOrder = instanceTransform.GetComponentInChildren<WmhXmlNodeToGameObjectOrder>();

                                if (findXmlNodeOrder != null)
                                {
                                    findXmlNodeOrder.SetXMLContent(tempElement.OuterXml);
                                }
                            }


                            // Stays empty for the three text types unless the element text starts
                            // with '@', which is how the text cases below tell literal text from a
                            // file reference.
                            string srcFullPath = "";

                            if (tempNodePrefab.xmlNodeTargetSrcShowType == ExtendSrcShowType.TextMesh ||
                                tempNodePrefab.xmlNodeTargetSrcShowType == ExtendSrcShowType.TMPText ||
                                tempNodePrefab.xmlNodeTargetSrcShowType == ExtendSrcShowType.UIText)
                            {
                                // Example: '@intro/a.txt' drops the '@' and loads intro/a.txt from
                                // targetDirType's folder, while 'Hello' leaves srcFullPath empty
                                // and is written to the component unchanged.
                                if (tempElement.InnerText.StartsWith("@"))
                                {

                                    // A WormholeProject entry uses the main folder of the nearest
                                    // WormholeSrc in the parents when that folder is non-empty;
                                    // otherwise GeneralUtility.GetTargetFilePath resolves the
                                    // path.
                                    if (tempNodePrefab.targetDirType == DirType.WormholeProject)
                                    {

                                        WormholeSrc WormholeSrc = GetComponentInParent<WormholeSrc>();
                                        if (WormholeSrc != null)
                                        {
                                            string exihibitsDir = WormholeSrc.GetMainDirPath();
                                            if (!string.IsNullOrEmpty(exihibitsDir))
                                            {
                                                srcFullPath = System.IO.Path.Combine(exihibitsDir, tempElement.InnerText.Remove(0, 1));
                                            }
                                            else
                                            {
                                                srcFullPath = GeneralUtility.GetTargetFilePath(tempNodePrefab.targetDirType, tempElement.InnerText.Remove(0, 1));
                                            }
                                        }
                                        else
                                        {
                                            srcFullPath = GeneralUtility.GetTargetFilePath(tempNodePrefab.targetDirType, tempElement.InnerText.Remove(0, 1));
                                        }
                                    }
                                    else
                                    {
                                        srcFullPath = GeneralUtility.GetTargetFilePath(tempNodePrefab.targetDirType, tempElement.InnerText.Remove(0, 1));
                                    }
                                }
                            }
                            else
                            {

                                // Non-text types always treat the whole element text as a path,
                                // with no '@' prefix, resolved by the same folder rules.
                                if (tempNodePrefab.targetDirType == DirType.WormholeProject)
                                {

                                    WormholeSrc WormholeSrc = GetComponentInParent<WormholeSrc>();
                                    if (WormholeSrc != null)
                                    {
                                        string exihibitsDir = WormholeSrc.GetMainDirPath();
                                        if (!string.IsNullOrEmpty(exihibitsDir))
                                        {
                                            srcFullPath = System.IO.Path.Combine(exihibitsDir, tempElement.InnerText);
                                        }
                                        else
                                        {
                                            srcFullPath = GeneralUtility.GetTargetFilePath(tempNodePrefab.targetDirType, tempElement.InnerText);
                                        }
                                    }
                                    else
                                    {
                                        srcFullPath = GeneralUtility.GetTargetFilePath(tempNodePrefab.targetDirType, tempElement.InnerText);
                                    }
                                }
                                else
                                {
                                    srcFullPath = GeneralUtility.GetTargetFilePath(tempNodePrefab.targetDirType, tempElement.InnerText);
                                }
                            }
                            Debug.Log(i + "的地址srcFullPath：" + srcFullPath);


                            // The loading cases start coroutines here, so components can receive
                            // their content after this method has returned.
                            switch (xmlNodePrefabList[j].xmlNodeTargetSrcShowType)
                            {
                                case ExtendSrcShowType.Renderer:
                                    Renderer targetRenderer = instanceTransform.GetComponentInChildren<Renderer>();
                                    if (targetRenderer != null)
                                    {
                                        // Reading material gives this renderer its own material
                                        // instance, so the loaded texture does not alter the
                                        // shared material of other renderers.
                                        StartCoroutine(GeneralUtility.LoadImage(srcFullPath, t2D => { targetRenderer.material.mainTexture = t2D; }, //成功加载
                                                                        (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));//加载不产生纹理数据
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在Renderer组件");
                                    }
                                    break;

                                case ExtendSrcShowType.UIImage:
                                    Image targetImage = instanceTransform.GetComponentInChildren<Image>();
                                    if (targetImage != null)
                                    {
                                        // The sprite covers the whole texture, with its pivot at
                                        // the bottom-left corner given by Vector2.zero.
                                        StartCoroutine(GeneralUtility.LoadImage(srcFullPath, t2D => { targetImage.sprite = Sprite.Create(t2D, new Rect(0, 0, t2D.width, t2D.height), Vector2.zero); }, //成功加载
                                                                         (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));//加载不产生纹理数据

                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在Image组件");
                                    }
                                    break;

                                case ExtendSrcShowType.UIRawImage:
                                    RawImage targetRawImage = instanceTransform.GetComponentInChildren<RawImage>();
                                    if (targetRawImage != null)
                                    {
                                        StartCoroutine(GeneralUtility.LoadImage(srcFullPath, t2D => { targetRawImage.texture = t2D; }, //成功加载
                                                                        (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));//加载不产生纹理数据
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在RawImage组件");
                                    }
                                    break;

                                case ExtendSrcShowType.TextMesh:
                                    TextMesh targetTextMesh = instanceTransform.GetComponentInChildren<TextMesh>();
                                    if (targetTextMesh != null)
                                    {
                                        if (string.IsNullOrEmpty(srcFullPath))
                                        {
                                            targetTextMesh.text = tempElement.InnerText;
                                        }
                                        else
                                        {

                                            // Loaded file text replaces the component text whole,
                                            // without any line splitting.
                                            StartCoroutine(GeneralUtility.LoadText(srcFullPath,
                                            content =>
                                            {
                                                targetTextMesh.text = content;

                                            }, //成功加载
                                             (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));
                                        }
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在TextMesh组件");
                                    }
                                    break;
                                case ExtendSrcShowType.TMPText:
                                    TMP_Text targetTMPText = instanceTransform.GetComponentInChildren<TMP_Text>();
                                    if (targetTMPText != null)
                                    {
                                        if (string.IsNullOrEmpty(srcFullPath))
                                        {
                                            targetTMPText.text = tempElement.InnerText;
                                        }
                                        else
                                        {
                                            StartCoroutine(GeneralUtility.LoadText(srcFullPath,
                                            content =>
                                            {

                                                targetTMPText.text = content;

                                            }, //成功加载
                                            (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));
                                        }
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在TMP_Text组件");
                                    }
                                    break;
                                case ExtendSrcShowType.UIText:
                                    Text targetText = instanceTransform.GetComponentInChildren<Text>();
                                    if (targetText != null)
                                    {
                                        if (string.IsNullOrEmpty(srcFullPath))
                                        {
                                            targetText.text = tempElement.InnerText;
                                        }
                                        else
                                        {
                                            StartCoroutine(GeneralUtility.LoadText(srcFullPath,
                                            content =>
                                            {

                                                targetText.text = content;

                                            }, //成功加载
                                            (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));
                                        }

                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在Text组件");
                                    }
                                    break;

                                case ExtendSrcShowType.Video:
                                    VideoPlayer targetVideoPlayer = instanceTransform.GetComponentInChildren<VideoPlayer>();
                                    if (targetVideoPlayer != null)
                                    {
                                        // No coroutine is used here: the player is pointed at the
                                        // resolved path and started at once.
                                        targetVideoPlayer.url = srcFullPath;
                                        targetVideoPlayer.Play();
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在VideoPlayer组件");
                                    }
                                    break;

                                case ExtendSrcShowType.Audio:
                                    AudioSource targetAudioSource = instanceTransform.GetComponentInChildren<AudioSource>();
                                    if (targetAudioSource != null)
                                    {
                                        // Only a '.wav' extension, in any letter case, selects
                                        // WAV, and every other extension, for example '.mp3' or
                                        // '.ogg', is requested as MPEG.
                                        string extension = System.IO.Path.GetExtension(srcFullPath);
                                        StartCoroutine(GeneralUtility.LoadAudioClip(srcFullPath, string.Equals(extension, ".wav", System.StringComparison.OrdinalIgnoreCase) ? AudioType.WAV : AudioType.MPEG,
                                        content =>
                                        {
                                            targetAudioSource.clip = content;
                                            targetAudioSource.Play();
                                        }, //成功加载
                                        (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent上不存在AudioSource组件");
                                    }
                                    break;

                                case ExtendSrcShowType.AssetBundle:
                                    if (instanceTransform != null)
                                    {
                                        StartCoroutine(GeneralUtility.LoadAssetBundle(srcFullPath, content =>
                                        {
                                            // Every asset in the bundle is loaded as a GameObject
                                            // and instantiated under the instance, in the order
                                            // GetAllAssetNames returns the names.
                                            string[] assetNames = content.GetAllAssetNames();
                                            for (int k = 0, kn = assetNames.Length; k < kn; k++)
                                            {
                                                Instantiate(content.LoadAsset<GameObject>(assetNames[k]), instanceTransform);
                                            }

                                        },
                                         (str) => Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "加载出错" + str)));

                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent不存在");
                                    }
                                    break;

                                case ExtendSrcShowType.TransformOrder:
                                    if (instanceTransform != null)
                                    {
                                        // Calls a method named after the node on the scripts of
                                        // the instance's GameObject, passing the element text; for
                                        // example, a node named Rotate calls Rotate(string), and
                                        // SendMessage logs an error if no script has that method.
                                        instanceTransform.SendMessage(xmlNodePrefabList[j].nodeName, tempElement.InnerText);
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent不存在");
                                    }
                                    break;

                                case ExtendSrcShowType.WmhXMLNode:
                                    if (instanceTransform != null)
                                    {
                                        // Passes the element's outer XML to any StartTransData
                                        // method on the instance's own GameObject; children are
                                        // not searched.
                                        instanceTransform.SendMessage("StartTransData", tempElement.OuterXml);
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent不存在");
                                    }
                                    break;

                                case ExtendSrcShowType.DispXMLNode:
                                    if (instanceTransform != null)
                                    {
                                        // A DispXmlTemplateItemToDynamicComponents on the instance
                                        // answers this call by building its own items from this
                                        // element's children, which nests templates.
                                        instanceTransform.SendMessage("ShowContent", tempElement.OuterXml);
                                    }
                                    else
                                    {
                                        Debug.Log(this.transform.name + "的DispXmlTemplateItemToDynamicComponents脚本的条目" + i + "对应的targetContainerTransfrom或prefabsParent不存在");
                                    }
                                    break;


                            }

                        }
                    }
                }
                // Cleared only after a complete pass, so the next parse with unchanged content
                // takes the reuse branch below.
                xmlChanged = false;
            }
            else
            {
                // Reuse branch: the XML has been parsed but is not read, and existing instances
                // are reactivated with the content they already hold.
                if (transformInstances != null && transformInstances.Count > 0)
                {
                    for (int i = 0, n = transformInstances.Count; i < n; i++)
                    {
                        transformInstances[i].gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
