/*
 * Base for output components that write files into one target folder. At Start it strips any
 * extension from the configured file name, then resolves the folder. For MainWormholeDir it uses
 * the parent WormholeSrc's main path joined with middlePath; otherwise, or when no path is found,
 * it uses GeneralUtility.GetTargetDirPath. It then creates the folder. Subclasses set
 * targetFileFullPath, which the delete helpers use along with targetDirectory.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Wormhole
{
    /// <summary>
    /// 保存文件到外部的虫洞的基类
    /// For saving files to external wormholes
    /// </summary>
    public class WOutFileBase : WOutBase
    {
        /// <summary>
        /// 目标文件的文件夹目录路径
        /// </summary>
        internal string targetDirectory = "";

        /// <summary>
        /// 存储的文件名（不带扩展名）
        /// </summary>
        [Header("存储的文件名（不带扩展名）")]
        public string fileNameWithoutExtName = "";

        /// <summary>
        /// 保存输入数据文件的类型
        /// </summary>
        [Header("要保存的目标文件夹的路径")]
        public DirType outDirType;

        /// <summary>
        /// 数据文件存储的目录路径
        /// </summary>
        [Header("从outDirType指定的文件夹根路径下的文件夹到最终保存的文件夹名称连成的路径，需要区分多个WOut…输出文件夹，可以设置为如WormholeOut/XXX")]
        public string middlePath = "WormholeOut";

        /// <summary>
        /// 输出的文件名的后缀类型，是一个时间后缀还是一个数字编号后缀，或者一个也不加
        /// </summary>
        [Header("输出的文件名是否带后缀（时间后缀、数字编号后缀）")]
        public SuffixType suffixType;


        /// <summary>
        /// 保存文件的目标路径
        /// </summary>
        protected string targetFileFullPath = "";

        protected override void Start()
        {
            base.Start();
            // The name is cut at the first dot, so "data.v1.csv" becomes "data", not "data.v1".
            if (fileNameWithoutExtName.Contains("."))
                fileNameWithoutExtName = fileNameWithoutExtName.Remove(fileNameWithoutExtName.IndexOf('.'));


            // Only MainWormholeDir consults a parent WormholeSrc. A missing component or an empty
            // main path falls back to the same GeneralUtility route the other types use.
            if (outDirType == DirType.MainWormholeDir)
            {
                WormholeSrc wormholeSrc = GetComponentInParent<WormholeSrc>();
                if (wormholeSrc != null)
                {
                    string fullPath = wormholeSrc.GetMainDirPath();
                    if (!string.IsNullOrEmpty(fullPath))
                        targetDirectory = System.IO.Path.Combine(fullPath, this.middlePath);
                    else
                        targetDirectory = GeneralUtility.GetTargetDirPath(outDirType, middlePath);
                }
                else
                {
                    targetDirectory = GeneralUtility.GetTargetDirPath(outDirType, middlePath);
                }
            }
            else
            {
                targetDirectory = GeneralUtility.GetTargetDirPath(outDirType, middlePath);
            }

            // CreateDirectory also makes any missing parent folders along middlePath, such as both
            // levels of "WormholeOut/XXX".
            if (!System.IO.Directory.Exists(targetDirectory))
                System.IO.Directory.CreateDirectory(targetDirectory);
        }


        /// <summary>
        /// 清除目标文件夹的任何内容
        /// </summary>
        public virtual void ClearTargetDirectory()
        {
            System.IO.DirectoryInfo directory = new System.IO.DirectoryInfo(targetDirectory);
            if (directory.Exists)
            {
                // Recursive delete removes the folder itself, not only its contents. Start is the
                // only shown code that creates it.
                directory.Delete(true);
            }
        }

        /// <summary>
        /// 删除目标文件，如果有的话
        /// </summary>
        public virtual void DeleteTargetFile()
        {
            // Before any file has been set the path is empty, and there is nothing to delete.
            if (string.IsNullOrEmpty(targetFileFullPath))
                return;
            // A path that names no existing file is passed over without error.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(targetFileFullPath);
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
        }
    }
}
