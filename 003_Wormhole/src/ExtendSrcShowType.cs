/*
 * Covers renderers, UI images, three text kinds, video, audio, asset bundles, transform order and
 * two XML-node kinds.
 */
namespace Wormhole
{
    /// <summary>
    /// XML节点内容的显示载体类型
    /// </summary>
    public enum ExtendSrcShowType
    {
        Renderer,
        UIImage,
        UIRawImage,
        TextMesh,
        TMPText,
        UIText,
        Video,
        Audio,
        AssetBundle,
        TransformOrder,
        WmhXMLNode,
        DispXMLNode
    }
}
