/*
 * Parses an XML string, selects nodes from its root element by targetXmlPath, and fires
 * drivingEventByOut once per node with that node's outer XML. SetXMLContent only forwards to
 * StartTransData. Empty input returns before OnStartTransData, while a parse or path error is
 * logged after it has run.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 解析XML内容，按XMLPath选出节点，以每个节点的XML字符串为参数驱动事件，把XML继续往后传递
    /// （如传给DispXmlTemplateItemTo*Components的ShowContent或下一个虫洞）
    /// </summary>
    public class WmhXmlContentToXmlNode : WormHoleBase
    {
        [Header("要选出的XML节点相对于根节点的XMLPath，留空则传递根节点本身")]
        public string targetXmlPath = "";

        [Header("【参数必须是string类型】以选出的每个XML节点字符串为参数的事件")]
        public UnityEvent drivingEventByOut;

        /// <summary>
        /// 由DispXmlTemplateItemTo*Components传入XML
        /// </summary>
        public void SetXMLContent(string _xmlContent)
        {
            StartTransData(_xmlContent);
        }

        public void StartTransData(string _xmlContent)
        {
            if (string.IsNullOrEmpty(_xmlContent))
            {
                Debug.LogWarning(gameObject.name + "的WmhXmlContentToXmlNode脚本传入空XML，虫洞中断");
                return;
            }
            OnStartTransData();
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                doc.XmlResolver = null;
                doc.LoadXml(_xmlContent);
                // "." selects the root itself, and a path is relative to the root, so for
                // <a><b/><b/></a> the path "b" fires the event twice.
                XmlNodeList nodes = doc.DocumentElement.SelectNodes(string.IsNullOrEmpty(targetXmlPath) ? "." : targetXmlPath);
                foreach (XmlNode node in nodes)
                {
                    DriveEventWithString(drivingEventByOut, node.OuterXml, out drivenByFirstDatum);
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError("XML节点解析失败。" + ex.Message);
            }
        }
    }
}
