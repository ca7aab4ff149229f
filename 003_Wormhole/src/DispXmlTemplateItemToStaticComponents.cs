/*
 * Fills scene components (renderers, UI images and texts, TextMesh and TextMeshPro text, video,
 * audio, asset-bundle prefabs, message receivers) from one XML string, using a list of templates
 * that each map a path under the document root to one target transform. Show and ShowContent run
 * the same chain: OnStartShow, ParseXMLItems storing one matched element per template,
 * ShowContentToContainer, then OnEndShow. The shared xmlChanged flag picks the kind of pass: after
 * new XML, the element text is resolved to a file path and loaded, mostly through coroutines.
 * Otherwise, components that Hide switched off or paused are only switched back on. Hide never
 * reloads or destroys content, so the data from the last full pass stays in place.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using UnityEngine.Video;
using TMPro;

namespace Wormhole
{
	/// <summary>
	/// 以XML节点内容对各类显示组件进行赋值
	/// </summary>
	public class DispXmlTemplateItemToStaticComponents : DisplayBase
	{
		/// <summary>
		/// Each template pairs targetXmlPath with a show type, a targetViewerTransform and a
		/// targetDirType. ParseXMLItems writes the matched element into the template's
		/// itemXmlElement, and both later passes read the entries in array order.
		/// </summary>
		[Header("XML要显示的条目模板条目")]
		public XMLItemTemplate[] xmlTemplateItems;
		/// <summary>
		/// Show reads this field as it stands. Writing the field directly, as the inspector does,
		/// leaves xmlChanged unchanged, so only a write through XmlContent forces the next pass to
		/// reload.
		/// </summary>
		[Header("XML节点字符串，设置则为静态，不设置则可以通过Show方法直接调用")]
		[TextArea(1, 50)]
		public string xmlContent = "";
		/// <summary>
		/// The setter raises xmlChanged even when the new string equals the old one, so ShowContent
		/// with identical XML still reloads every file.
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
		/// Starts true so the first display of any content takes the full loading pass. Only the
		/// end of a full pass in ShowContentToContainer clears it.
		/// </summary>
		bool xmlChanged = true;

		/// <summary>
		/// Parses again on every call but never touches xmlChanged. Once a full pass has run, later
		/// calls re-match elements yet take the re-enable branch, unless XmlContent was assigned in
		/// between. With empty content it returns before OnStartShow, so neither hook fires.
		/// </summary>
		public void Show()
		{
            if (string.IsNullOrEmpty(xmlContent))
			{
                Debug.Log("xmlContent为空，没有指定XML内容可供显示");
                return;
			}
			// OnEndShow runs right after the loads are started. Coroutine-based loads (images,
			// text files, audio, bundles) therefore complete after it.
			OnStartShow();
			ParseXMLItems(xmlContent);

			ShowContentToContainer();
			OnEndShow();
		}

		/// <summary>
		/// 显示指定的XML字符串
		/// </summary>
		public void ShowContent(string _xmlContetn)
		{
			if (string.IsNullOrEmpty(_xmlContetn))
			{
				Debug.Log("_xmlContetn参数为空，没有指定XML内容可供显示");
				return;
			}
            OnStartShow();
			// Assigned through the property so xmlChanged is raised and ShowContentToContainer
			// does the full loading pass, not the re-enable one.
			XmlContent = _xmlContetn;
			ParseXMLItems(xmlContent);
			ShowContentToContainer();
			OnEndShow();
		}
		
		/// <summary>
		/// 隐藏内容
		/// </summary>
		public void Hide()
		{
			// Without templates there is nothing to switch off, so the method only logs and
			// returns.
			if (xmlTemplateItems == null || xmlTemplateItems.Length == 0)
			{
				Debug.Log("没有指定XML内容可供显示");
				return;
			}
			// Counterpart of the re-enable loop in ShowContentToContainer: each component is
			// disabled or paused, never cleared, so a later Show without new XML brings back the
			// same content. DispXMLNode has no case here and is left as it is.
			for (int i = 0, len = xmlTemplateItems.Length; i < len; i++)
			{
				XMLItemTemplate xmlTemplateItem = xmlTemplateItems[i];
				ExtendSrcShowType currentExtendType = xmlTemplateItem.xmlNodeTargetSrcShowType;
				switch (currentExtendType)
				{
					case ExtendSrcShowType.Renderer:
						Renderer rendererComp = xmlTemplateItem.targetViewerTransform.GetComponent<Renderer>();
						if (rendererComp != null)
							rendererComp.enabled = false;
						break;
					case ExtendSrcShowType.UIImage:
						Image imageComp = xmlTemplateItem.targetViewerTransform.GetComponent<Image>();
						if (imageComp != null)
							imageComp.enabled = false;
						break;
					case ExtendSrcShowType.UIRawImage:
						RawImage rawImageComp = xmlTemplateItem.targetViewerTransform.GetComponent<RawImage>();
						if (rawImageComp != null)
							rawImageComp.enabled = false;
						break;
					case ExtendSrcShowType.TextMesh:
						TextMesh textMeshComp = xmlTemplateItem.targetViewerTransform.GetComponent<TextMesh>();
						// A TextMesh draws through the Renderer on the same object, so that
						// Renderer is what gets hidden.
						if (textMeshComp != null)
							textMeshComp.GetComponent<Renderer>().enabled = false;
						break;
					case ExtendSrcShowType.TMPText:
						TMP_Text tmpComp = xmlTemplateItem.targetViewerTransform.GetComponent<TMP_Text>();
						// A UI TextMeshPro has no Renderer; the component itself is switched then.
						if (tmpComp != null && tmpComp.GetComponent<Renderer>() != null)
							tmpComp.GetComponent<Renderer>().enabled = false;
						else if (tmpComp != null)
							tmpComp.enabled = false;
						break;
					case ExtendSrcShowType.UIText:
						Text textComp = xmlTemplateItem.targetViewerTransform.GetComponent<Text>();
						if (textComp != null)
							textComp.enabled = false;
						break;
					case ExtendSrcShowType.Video:
						VideoPlayer vpComp = xmlTemplateItem.targetViewerTransform.GetComponent<VideoPlayer>();
						if (vpComp != null)
						{
							// Pausing keeps the playback position for the Play call in the
							// re-enable loop. GetComponentsInChildren also returns a Renderer on
							// the player's own object.
							vpComp.Pause();
							Renderer[] vpRenderers = vpComp.GetComponentsInChildren<Renderer>();
							if (vpRenderers != null && vpRenderers.Length > 0)
							{
								for (int j = 0, len0 = vpRenderers.Length; j < len0; j++)
								{
									vpRenderers[j].enabled = false;
								}
							}
						}
						break;
					case ExtendSrcShowType.Audio:
						AudioSource audioComp = xmlTemplateItem.targetViewerTransform.GetComponent<AudioSource>();
						if (audioComp != null)
							audioComp.Pause();
						break;
					case ExtendSrcShowType.AssetBundle:
						Transform targetTransform = xmlTemplateItem.targetViewerTransform;
						if (targetTransform != null)
						{
							// Only the child named "AssetBundle" from an earlier load is
							// deactivated, and the target transform stays active.
							Transform bundleObjTransform = targetTransform.Find("AssetBundle");
							if (bundleObjTransform != null)
								bundleObjTransform.gameObject.SetActive(false);
						}
						break;
					// These two types only forward data by message, so there is nothing to hide.
					case ExtendSrcShowType.TransformOrder:
						break;
					case ExtendSrcShowType.WmhXMLNode:
						break;
				}
			}
		}

		/// <summary>
		/// Left empty, so resetting clears neither the templates, the stored elements nor
		/// xmlChanged.
		/// </summary>
		public override void Reset()
		{

		}

		/// <summary>
		/// 解析XML字符串内容并赋值，按顺序赋值
		/// </summary>
		void ParseXMLItems(string content)
		{
			// Any failure here is only logged. If LoadXml throws, the loop never runs and every
			// template keeps the element from the previous successful parse.
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// With no resolver, external DTDs and entities referenced by the XML are not
				// fetched.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(content);
				XmlNode xmlDocRoot = xmlDoc.DocumentElement;
				if (xmlDocRoot != null)
				{
					for (int i = 0, len = xmlTemplateItems.Length; i < len; i++)
					{
						// The path is evaluated relative to the document root. An entry whose path
						// matches nothing gets no element, so it is skipped rather than shown
						// again from an earlier parse.
						XmlNode xmlNode = xmlDocRoot.SelectSingleNode(xmlTemplateItems[i].targetXmlPath);
						if (xmlNode != null)
						{
							// The cast yields null when the path selects an attribute or text
							// node, so such a template behaves like a path that matched nothing.
							xmlTemplateItems[i].itemXmlElement = xmlNode as XmlElement;
						}
						else
						{
							xmlTemplateItems[i].itemXmlElement = null;
						}
					}
				}
				else
				{
					Debug.LogError("XML根节点不存在");
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("XML节点解析失败。" + ex.Message);
			}
		}

		/// <summary>
		/// 以指定的XML节点，对指定SRC类型的组件设置值
		/// </summary>
		void ShowContentToContainer()
		{
			// Same guard as Hide: an unset or empty template array ends the pass with a log.
			if (xmlTemplateItems == null || xmlTemplateItems.Length == 0)
			{
				Debug.Log("没有指定XML内容可供显示");
				return;
			}
			// Full pass after new XML. Otherwise control drops to the loop at the end, which only
			// re-enables.
			if (xmlChanged)
			{
				for (int i = 0, len = xmlTemplateItems.Length; i < len; i++)
				{
					// Templates whose path matched nothing are skipped one by one, while the rest
					// of the array is still processed.
					if (xmlTemplateItems[i] == null || xmlTemplateItems[i].itemXmlElement == null)
					{
						Debug.Log("xmlTemplateItems[" + i + "]或其对应的XMLElement为空");
						continue;
					}
					XMLItemTemplate xmlItemTemplate = xmlTemplateItems[i];
					XmlElement xmlElement = xmlItemTemplate.itemXmlElement;
					// Extra forwarding that runs as well as the show-type switch below. The first
					// matching component anywhere under the target gets the element's OuterXml,
					// including its own tag.
					if(xmlItemTemplate.continueTransXmlNode)
					{
						WmhXmlContentToXmlNode contentNode = xmlItemTemplate.targetViewerTransform.GetComponentInChildren<WmhXmlContentToXmlNode>();
						if (contentNode != null)
						{
							contentNode.SetXMLContent(xmlElement.OuterXml);
						}
						WmhXmlNodeToGameObjectOrder orderNode = xmlItemTemplate.targetViewerTransform.GetComponentInChildren<WmhXmlNodeToGameObjectOrder>();
						if (orderNode != null)
						{
							orderNode.SetXMLContent(xmlElement.OuterXml);
						}
					}
					// Stays empty unless a path is resolved. For the three text types, empty means
					// the element text is shown as literal text.
					string srcFullPath = "";
					// 如果该显示类型是UI.Text或者是TextMesh则为了兼容文本直接赋值和文本地址赋值两种情况需要特别限制
					if (xmlItemTemplate.xmlNodeTargetSrcShowType == ExtendSrcShowType.TextMesh
						|| xmlItemTemplate.xmlNodeTargetSrcShowType == ExtendSrcShowType.TMPText
						|| xmlItemTemplate.xmlNodeTargetSrcShowType == ExtendSrcShowType.UIText)
                    {
						// Text types treat the content as a file only with a leading "@". For
						// example "@texts/intro.txt" loads "texts/intro.txt", while "Hello" leaves
						// the path empty and "Hello" is displayed.
						if (xmlElement.InnerText.StartsWith("@"))
						{
							// For WormholeProject, a WormholeSrc parent with a non-empty main
							// directory takes priority; otherwise the shared utility resolves the
							// path by directory type.
							if (xmlItemTemplate.targetDirType == DirType.WormholeProject)
                            {
                                WormholeSrc currP = GetComponentInParent<WormholeSrc>();
                                if (currP != null)
                                {
                                    string mainDirAccess = currP.GetMainDirPath();
                                    if (!string.IsNullOrEmpty(mainDirAccess))
                                    {
										// Remove(0, 1) drops the "@" marker before the path is
										// combined.
										srcFullPath = Path.Combine(mainDirAccess, xmlElement.InnerText.Remove(0, 1));
                                    }
                                    else
                                    {
                                        srcFullPath = GeneralUtility.GetTargetFilePath(xmlItemTemplate.targetDirType, xmlElement.InnerText.Remove(0, 1));
                                    }
								}
                                else
                                {
                                    srcFullPath = GeneralUtility.GetTargetFilePath(xmlItemTemplate.targetDirType, xmlElement.InnerText.Remove(0, 1));
                                }
                            }
                            else
                            {
                                srcFullPath = GeneralUtility.GetTargetFilePath(xmlItemTemplate.targetDirType, xmlElement.InnerText.Remove(0, 1));
                            }
						}
					}
                    else
                    {
						// Every non-text type always reads its element text as a file path, with
						// the same WormholeSrc-first lookup as above.
						if (xmlItemTemplate.targetDirType == DirType.WormholeProject)
						{
							WormholeSrc currP = GetComponentInParent<WormholeSrc>();
							if (currP != null)
							{
								string mainDirAccess = currP.GetMainDirPath();
								if (!string.IsNullOrEmpty(mainDirAccess))
								{
									// For example, main directory "Data" and text "img/a.png" give
									// "Data/img/a.png", with the platform's separator. If the text
									// is an absolute path, Path.Combine returns it unchanged.
									srcFullPath = Path.Combine(mainDirAccess, xmlElement.InnerText);
								}
								else
								{
									srcFullPath = GeneralUtility.GetTargetFilePath(xmlItemTemplate.targetDirType, xmlElement.InnerText);
								}
							}
							else
							{
								srcFullPath = GeneralUtility.GetTargetFilePath(xmlItemTemplate.targetDirType, xmlElement.InnerText);
							}
						}
						else
                        {
							srcFullPath = GeneralUtility.GetTargetFilePath(xmlItemTemplate.targetDirType, xmlElement.InnerText);
						}
					}
                    // Logs every resolved path, including the empty one left for literal text.
                    Debug.Log(i + "的地址srcFullPath：" + srcFullPath);
					switch (xmlItemTemplate.xmlNodeTargetSrcShowType)
					{
						case ExtendSrcShowType.Renderer:
							Renderer renderer = xmlItemTemplate.targetViewerTransform.GetComponent<Renderer>();
							if (renderer != null)
							{
                                // The renderer is switched on only inside the success callback, so
                                // after a failed load it keeps whatever enabled state it had.
                                // renderer.material gives this renderer its own material instance.
                                StartCoroutine(GeneralUtility.LoadImage(srcFullPath, (t2D) => {
                                    renderer.enabled = true;
                                    renderer.material.mainTexture = t2D;
                                }, (string str) => {
                                    Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                }));
                            }
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在Renderer组件");
							}
							break;
						case ExtendSrcShowType.UIImage:
							Image imageComp = xmlItemTemplate.targetViewerTransform.GetComponent<Image>();
							if (imageComp != null)
							{
                                StartCoroutine(GeneralUtility.LoadImage(srcFullPath, (t2D) => {
                                    imageComp.enabled = true;
                                    // The sprite covers the whole texture, and new Vector2() puts
                                    // the pivot at the bottom-left corner. A 512×256 image gives
                                    // Rect(0, 0, 512, 256).
                                    imageComp.sprite = Sprite.Create(t2D, new Rect(0, 0, t2D.width, t2D.height), new Vector2());
                                }, (string str) => {
                                    Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                }));
                            }
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在Image组件");
							}
							break;
						case ExtendSrcShowType.UIRawImage:
							RawImage rawImageComp = xmlItemTemplate.targetViewerTransform.GetComponent<RawImage>();
							if (rawImageComp != null)
							{
                                StartCoroutine(GeneralUtility.LoadImage(srcFullPath, (t2D) => {
                                    rawImageComp.enabled = true;
                                    rawImageComp.texture = t2D;
                                }, (string str) => {
                                    Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                }));
                            }
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在RawImage组件");
							}
							break;
						case ExtendSrcShowType.TextMesh:
							TextMesh textMeshComp = xmlItemTemplate.targetViewerTransform.GetComponent<TextMesh>();
							if (textMeshComp != null)
							{
								// Visibility is switched on at once, while text loaded from a file
								// arrives later through the coroutine, so the old text shows until
								// then.
								textMeshComp.GetComponent<Renderer>().enabled = true;
								if (string.IsNullOrEmpty(srcFullPath))
								{
									textMeshComp.text = xmlElement.InnerText;
								}
								else
								{
                                    StartCoroutine(GeneralUtility.LoadText(srcFullPath, (content) => {
                                        textMeshComp.text = content;
                                    }, (string str) => {
                                        Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                    }));
                                }
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在TextMesh组件");
							}
							break;
						case ExtendSrcShowType.TMPText:
							TMP_Text tmpComp = xmlItemTemplate.targetViewerTransform.GetComponent<TMP_Text>();
							if (tmpComp != null)
							{
								// A TextMeshPro object with a Renderer is shown through that
								// Renderer; a UI one without it is shown by enabling the
								// component.
								if (tmpComp.GetComponent<Renderer>() != null)
									tmpComp.GetComponent<Renderer>().enabled = true;
								else
									tmpComp.enabled = true;
								if (string.IsNullOrEmpty(srcFullPath))
								{
									tmpComp.text = xmlElement.InnerText;
								}
								else
								{
                                    StartCoroutine(GeneralUtility.LoadText(srcFullPath, (content) => {
                                        tmpComp.text = content;
                                    }, (string str) => {
                                        Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                    }));
                                }
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在TMP_Text组件");
							}
							break;
						case ExtendSrcShowType.UIText:
							Text textComp = xmlItemTemplate.targetViewerTransform.GetComponent<Text>();
							if (textComp != null)
							{
								textComp.enabled = true;
								if (string.IsNullOrEmpty(srcFullPath))
								{
									textComp.text = xmlElement.InnerText;
								}
								else
								{
                                    StartCoroutine(GeneralUtility.LoadText(srcFullPath, (content) => {
                                        textComp.text = content;
                                    }, (string str) => {
                                        Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                    }));
                                }
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在Text组件");
							}
							break;
						case ExtendSrcShowType.Video:
							VideoPlayer videoPlayerComp = xmlItemTemplate.targetViewerTransform.GetComponent<VideoPlayer>();
							if (videoPlayerComp != null)
							{
								videoPlayerComp.enabled = true;
								// The player is given the path as its URL and started here without
								// a coroutine, so its renderers are switched on before any frame
								// has decoded.
								videoPlayerComp.url = srcFullPath;
								videoPlayerComp.Play();
								Renderer[] vpRenderers = videoPlayerComp.GetComponentsInChildren<Renderer>();
								if (vpRenderers != null && vpRenderers.Length > 0)
								{
									for (int j = 0, len0 = vpRenderers.Length; j < len0; j++)
									{
										vpRenderers[j].enabled = true;
									}
								}
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在VideoPlayer组件");
							}
							break;
						case ExtendSrcShowType.Audio:
							AudioSource audioComp = xmlItemTemplate.targetViewerTransform.GetComponent<AudioSource>();
							if (audioComp != null)
							{
								// The decoder is picked by extension only: "clip.WAV" lowers to
								// ".wav" and loads as WAV, while any other extension, ".ogg"
								// included, is requested as MPEG.
								string fileExten = Path.GetExtension(srcFullPath).ToLower();
                                // Enabling, assigning the clip and playing all wait for the
                                // successful load.
                                StartCoroutine(GeneralUtility.LoadAudioClip(srcFullPath, fileExten == ".wav" ? AudioType.WAV : AudioType.MPEG, (content) => {
                                    audioComp.enabled = true;
                                    audioComp.clip = content;
                                    audioComp.Play();
                                }, (string str) => {
                                    Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                }));
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform上不存在AudioSource组件");
							}
							break;
						case ExtendSrcShowType.AssetBundle:
							Transform targetTransform = xmlItemTemplate.targetViewerTransform;
							if (targetTransform != null)
							{
								string fileExtension = Path.GetExtension(srcFullPath);
								// Each full pass replaces the copy named "AssetBundle", which Hide
								// and the re-enable path find by that name.
								StartCoroutine(GeneralUtility.LoadAssetBundle(srcFullPath, (content) => {
                                    targetTransform.gameObject.SetActive(true);
                                    string[] aNames = content.GetAllAssetNames();
                                    if (aNames != null && aNames.Length > 0)
                                    {
                                        Transform oldBundleObj = targetTransform.Find("AssetBundle");
                                        if (oldBundleObj != null)
                                        {
                                            // Detached so that Find sees the new copy before the
                                            // old one is gone at the end of the frame.
                                            oldBundleObj.SetParent(null);
                                            Destroy(oldBundleObj.gameObject);
                                        }
                                        // Only the first asset name is loaded, as a GameObject,
                                        // and parented under the target. The fixed name lets Hide
                                        // and the re-enable loop find this copy later.
                                        GameObject instantiateObj = GameObject.Instantiate(content.LoadAsset<GameObject>(aNames[0]), targetTransform);
                                        instantiateObj.name = "AssetBundle";
                                    }
                                }, (string str) => {
                                    Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "加载出错" + str);
                                }));
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform不存在");
							}
							break;
						case ExtendSrcShowType.TransformOrder:
							if (xmlItemTemplate.targetViewerTransform != null)
							{
								// The element's tag becomes the method name. For example
								// <SetScale>2</SetScale> calls SetScale("2") on every component of
								// the target's GameObject that has it.
								xmlItemTemplate.targetViewerTransform.SendMessage(xmlElement.Name, xmlElement.InnerText);
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform不存在");
							}
							break;
						case ExtendSrcShowType.WmhXMLNode:
							if (xmlItemTemplate.targetViewerTransform != null)
							{
								// The whole element, tag and children included, is sent as one
								// string to any StartTransData method on the target.
								xmlItemTemplate.targetViewerTransform.SendMessage("StartTransData", xmlElement.OuterXml);
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform不存在");
							}
							break;
						case ExtendSrcShowType.DispXMLNode:
							if (xmlItemTemplate.targetViewerTransform != null)
							{
								// The target is activated first because SendMessage does not reach
								// inactive objects. A receiver with ShowContent(string), such as
								// another instance of this class, then displays the element's
								// subtree.
								xmlItemTemplate.targetViewerTransform.gameObject.SetActive(true);
								xmlItemTemplate.targetViewerTransform.SendMessage("ShowContent", xmlElement.OuterXml);
							}
							else
							{
								Debug.Log(transform.name + "的DispXmlTemplateItemToStaticComponents脚本的条目" + i + "对应的targetViewerTransform不存在");
							}
							break;
					}
				}
				// Cleared only after the whole array is processed. The return keeps the re-enable
				// loop below from also running in this call.
				xmlChanged = false;
				return;
			}
			// Re-enable pass: nothing is parsed into components or loaded here, and entries whose
			// element is null are switched on too. DispXMLNode has no case in this loop either.
			for (int i = 0, len = xmlTemplateItems.Length; i < len; i++)
			{
				XMLItemTemplate xmlTemplateItem = xmlTemplateItems[i];
				ExtendSrcShowType currentExtendType = xmlTemplateItem.xmlNodeTargetSrcShowType;
				switch (currentExtendType)
				{
					case ExtendSrcShowType.Renderer:
						Renderer rendererComp = xmlTemplateItem.targetViewerTransform.GetComponent<Renderer>();
						if (rendererComp != null)
							rendererComp.enabled = true;
						break;
					case ExtendSrcShowType.UIImage:
						Image imageComp = xmlTemplateItem.targetViewerTransform.GetComponent<Image>();
						if (imageComp != null)
							imageComp.enabled = true;
						break;
					case ExtendSrcShowType.UIRawImage:
						RawImage rawImageComp = xmlTemplateItem.targetViewerTransform.GetComponent<RawImage>();
						if (rawImageComp != null)
							rawImageComp.enabled = true;
						break;
					case ExtendSrcShowType.TextMesh:
						TextMesh textMeshComp = xmlTemplateItem.targetViewerTransform.GetComponent<TextMesh>();
						if (textMeshComp != null)
							textMeshComp.GetComponent<Renderer>().enabled = true;
						break;
					case ExtendSrcShowType.TMPText:
						TMP_Text tmpComp = xmlTemplateItem.targetViewerTransform.GetComponent<TMP_Text>();
						if (tmpComp != null && tmpComp.GetComponent<Renderer>() != null)
							tmpComp.GetComponent<Renderer>().enabled = true;
						else if (tmpComp != null)
							tmpComp.enabled = true;
						break;
					case ExtendSrcShowType.UIText:
						Text textComp = xmlTemplateItem.targetViewerTransform.GetComponent<Text>();
						if (textComp != null)
							textComp.enabled = true;
						break;
					case ExtendSrcShowType.Video:
						VideoPlayer vpComp = xmlTemplateItem.targetViewerTransform.GetComponent<VideoPlayer>();
						if (vpComp != null)
						{
							vpComp.enabled = true;
							// Play continues a video paused by Hide, and its renderers are
							// switched back on to match.
							vpComp.Play();
							Renderer[] vpRenderers = vpComp.GetComponentsInChildren<Renderer>();
							if (vpRenderers != null && vpRenderers.Length > 0)
							{
								for (int j = 0, len0 = vpRenderers.Length; j < len0; j++)
								{
									vpRenderers[j].enabled = true;
								}
							}
						}
						break;
					case ExtendSrcShowType.Audio:
						AudioSource audioComp = xmlTemplateItem.targetViewerTransform.GetComponent<AudioSource>();
						if (audioComp != null)
						{
							audioComp.enabled = true;
							audioComp.Play();
						}
						break;
					case ExtendSrcShowType.AssetBundle:
						Transform targetTransform = xmlTemplateItem.targetViewerTransform;
						if (targetTransform != null)
						{
							// Reactivates the bundle copy that Hide deactivated; with no earlier
							// successful load there is no such child and nothing happens.
							Transform bundleObjTransform = targetTransform.Find("AssetBundle");
							if (bundleObjTransform != null)
								bundleObjTransform.gameObject.SetActive(true);
						}
						break;
					case ExtendSrcShowType.TransformOrder:
						break;
					case ExtendSrcShowType.WmhXMLNode:
						break;
				}
			}
		}
	}
}
