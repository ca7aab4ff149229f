/*
 * Parses an XML node and sends each child element to the target object as a SendMessage call,
 * named by the element and taking its inner text as the argument. A root with no child elements is
 * sent as one call itself. Empty input returns before OnStartTransData, and parse errors are
 * caught and logged.
 */
using System.Xml;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 把XML节点转成对目标物体的指令：节点的每个子元素以元素名为方法名、InnerText为参数，
    /// 通过SendMessage发给目标物体上的脚本；没有子元素时节点本身就是一条指令
    /// </summary>
    public class WmhXmlNodeToGameObjectOrder : WormHoleBase
    {
        [Header("接收指令的目标物体，置空则为本物体")]
        public GameObject targetGameObject;

        /// <summary>
        /// 由DispXmlTemplateItemTo*Components传入XML
        /// </summary>
        public void SetXMLContent(string _xmlContent)
        {
            StartTransData(_xmlContent);
        }

        public void StartTransData(string _xmlNode)
        {
            if (string.IsNullOrEmpty(_xmlNode))
            {
                Debug.LogWarning(gameObject.name + "的WmhXmlNodeToGameObjectOrder脚本传入空XML，虫洞中断");
                return;
            }
            OnStartTransData();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(_xmlNode);
                // "*" takes only direct child elements, so <o><Move>1</Move><Hide/></o> sends
                // Move("1") and then Hide("").
                XmlNodeList orders = doc.DocumentElement.SelectNodes("*");
                if (orders.Count == 0)
                {
                    // For <Show>x</Show>, which has no child elements, the root itself sends
                    // Show("x").
                    orders = doc.DocumentElement.SelectNodes(".");
                }
                GameObject target = targetGameObject != null ? targetGameObject : gameObject;
                foreach (XmlNode order in orders)
                {
                    target.SendMessage(order.Name, order.InnerText);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("XML节点解析失败。" + ex.Message);
            }
        }
    }
}
