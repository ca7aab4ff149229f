/*
 * Saves a Texture2D as a PNG under the inherited folder, name and suffix settings, recomputing the
 * path and storing it in targetFileFullPath on each call; errors, including a null texture, are
 * logged instead of thrown.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 将输出端输入的Texture贴图保存为本地Png图片文件
    /// </summary>
    public class WOutTextureToPngFile : WOutFileBase
    { 
        private string extName = ".png";

        protected override void Start()
        {
            base.Start();
        }

        public void Out(Texture2D value)
        {
            try
            {
                this.targetFileFullPath = GeneralUtility.GetTargetFilePath(this.targetDirectory,this.fileNameWithoutExtName,suffixType,this.extName);
                GeneralUtility.SaveTextureAsImage(value,targetFileFullPath);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("输出错误："+ex.Message);
            }
            
        }
    }
}
