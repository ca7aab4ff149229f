/*
 * Holds the project's main directory path and returns it unchanged; an empty path comes back
 * empty, not resolved here.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 虫洞项目的根节点：子物体上的虫洞组件以它的主目录作为MainWormholeDir、WormholeProject等目录类型的文件夹
    /// </summary>
    public class WormholeSrc : MonoBehaviour
    {
        [Header("虫洞项目主目录的完整路径，留空则子物体按各自的目录类型解析路径")]
        public string mainDirPath = "";

        /// <summary>
        /// 返回虫洞项目主目录的完整路径
        /// </summary>
        public string GetMainDirPath()
        {
            return mainDirPath;
        }
    }
}
