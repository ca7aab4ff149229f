/*
 * Writes text to a .txt file, resolving a fresh full path on every call from the inherited folder,
 * name and suffix type and storing it in targetFileFullPath; Out overwrites the file and Add
 * appends to it, and any exception is logged rather than thrown.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 将输出端输入的Text文本保存为本地Txt文件
    /// </summary>
    public class WOutTextToTxtFile : WOutFileBase
    {
        private string extName = ".txt";

        protected override void Start()
        {
            base.Start();
        }

        public void Out(string value)
        {
            try
            {
                this.targetFileFullPath = GeneralUtility.GetTargetFilePath(this.targetDirectory,this.fileNameWithoutExtName,suffixType,this.extName);
                GeneralUtility.SaveStringAsTxt(value,targetFileFullPath);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("输出错误："+ex.Message);
            }
            
        }
        public void Add(string value)
        {
            try
            {
                // With a Time or Number suffix, Add resolves a new name on each call, so
                // successive appends land in separate files rather than one.
                this.targetFileFullPath = GeneralUtility.GetTargetFilePath(this.targetDirectory,this.fileNameWithoutExtName,suffixType,this.extName);
                GeneralUtility.AddStringToTxt(value,targetFileFullPath);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("输出错误："+ex.Message);
            }
            
        }
    }
}
