/*
 * Serializable inspector settings that tie one XML element, found by a path relative to the root,
 * to an existing object and describe how its content is shown there. itemXmlElement is internal,
 * so Unity does not serialize it and it holds only a runtime value.
 */
using System.Xml;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// XML节点资源的生成模板，它封装了将XML节点资源显示到目标组件物体上所需的参数：
    /// 资源的呈现类型、资源的地址类型、目标组件物体、是否继续向后传递XML，以及目标XML节点的XMLPath
    /// </summary>
    [System.Serializable]
    public class XMLItemTemplate
    {
        //运行中的赋值变量
        internal XmlElement itemXmlElement;

        [Header("XML节点资源的呈现类型")]
        public ExtendSrcShowType xmlNodeTargetSrcShowType;

        [Header("目标资源的地址类型，完整地址由这个类型对应的文件夹地址加xml节点InnerText组合而成")]
        public DirType targetDirType;
        [Header("资源显示依赖的目标组件物体")]
        public Transform targetViewerTransform;

        [Header("勾选了会在targetViewerTransform下寻找该物体及其下的WmhXmlContentToXmlNode或WmhXmlNodeToGameObjectOrder脚本，把XML传给它们往后传递")]
        public bool continueTransXmlNode = false;

        [Header("目标XML节点相对于根节点的XMLPath")]
        public string targetXmlPath="";
    }
}
