/*
 * Static helpers: a random ID, a voice-to-model lookup, text and PNG writers that first create any
 * missing parent folder, DirType-based path builders, a file-name picker with a time or count
 * suffix, a 2D segment intersection, and UnityWebRequest loaders. The path helpers chain: a
 * DirType overload gives a location, the string overload of GetTargetFilePath adds name, suffix
 * and extension, and a writer saves there, which is how the text and texture outputs use them. No
 * method keeps state; the loaders are coroutines that must be driven by StartCoroutine and answer
 * through optional success and failure callbacks.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using Random = System.Random;
using RSA = System.Security.Cryptography.RSA;
using SimpleJSON;
using System.Runtime.InteropServices;

namespace Wormhole
{
    public class  GeneralUtility
    {

        public class UUIDGenerator
        {
            /// <summary>
            /// 生成唯一的UUID字符串（32位小写十六进制，无连字符）
            /// </summary>
            /// <returns>UUID字符串</returns>
            public static string GenerateUUID()
            { 
                // The "N" format prints the 32 hex digits in lowercase with no separators, so each
                // call gives a 32-character string.
                return System.Guid.NewGuid().ToString("N").Replace("-","");
            }
        }


        /// <summary>
        /// 返回语音角色对应的模型
        /// </summary>
        /// <param name="_voice"></param>
        /// <returns></returns>
        public static string GetModelViaVoice(AliCosyVoice _voice)
        {
            // Seven v1 voices return cosyvoice-v1; every other member, listed or not, returns
            // cosyvoice-v3-flash, the listed v3 cases giving the same answer as the default.
            switch (_voice)
            {
                case AliCosyVoice.longxiaochun:
                case AliCosyVoice.loongstella:
                case AliCosyVoice.longxiaocheng:
                case AliCosyVoice.longcheng:
                case AliCosyVoice.longshuo:
                case AliCosyVoice.longjielidou:
                case AliCosyVoice.longtong:
                    return "cosyvoice-v1";
                case AliCosyVoice.longjielidou_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longshanshan_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longniuniu_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longhuhu_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longfei_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longxiaochun_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longxiaoxia_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longyumi_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longanyun_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longanlang_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longanwen_v3:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longanyang:
                    return "cosyvoice-v3-flash";
                case AliCosyVoice.longanhuan:
                    return "cosyvoice-v3-flash";
                default:
                    return "cosyvoice-v3-flash";
            }
        }
        
        /// <summary>
        /// 保存字符串为Txt文件
        /// </summary>
        /// <param name="text"></param>
        /// <param name="filePath"></param>
        public static void SaveStringAsTxt(string text, string filePath)
        {
            // Only the parent folder is taken from FileInfo; creating it first means a path inside
            // a folder that does not yet exist is written instead of throwing
            // DirectoryNotFoundException, and CreateDirectory also builds every missing level
            // above it.
            FileInfo fileInfo = new FileInfo(filePath);
            //如果文件夹不存在则新建
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            
            // UTF8Encoding(false) writes no byte-order mark, so the file begins with the text's
            // first byte.
            Encoding encoding = new UTF8Encoding(false); //设置为UTF-8编码 
            // Passing false for append truncates an existing file, so each call replaces the
            // previous content.
            using (StreamWriter writer = new StreamWriter(filePath, false, encoding))
            {
                writer.Write(text);
                // The log runs inside the using block, before disposal flushes the writer to disk.
                Debug.Log("Text saved at: " + filePath);
            }
        }
        /// <summary>
        /// 添加字符串为Txt文件
        /// </summary>
        /// <param name="textToAppend"></param>
        /// <param name="filePath"></param>
        public static void AddStringToTxt(string textToAppend, string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            //如果文件夹不存在则新建
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            Encoding encoding = new UTF8Encoding(false); //设置为UTF-8编码

            // FileMode.Append creates a missing file and opens an existing one at its end, so
            // fs.Length is the size already on disk; zero means new or empty, and the text then
            // goes in without a leading break.
            using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(fs, encoding))
            {
                // 如果文件为空则直接写入，否则换行后写入
                if (fs.Length == 0)
                {
                    writer.WriteLine(textToAppend);
                }
                else
                { 
                    // WriteLine ends every entry with a line break, so the extra "\n" leaves a
                    // blank line between entries: appending a then b gives a, break, blank line,
                    // b, break.
                    writer.WriteLine("\n"+textToAppend);
                }
            }
        }

        /// <summary>
        /// 保存Texture为本地图片资源文件
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="filePath"></param>
        public static void SaveTextureAsImage(Texture2D texture,string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            //如果文件夹不存在则新建
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }

            // The PNG bytes are written with WriteAllBytes, which creates the file or overwrites
            // one already there.
            byte[] bytes = texture.EncodeToPNG();
            File.WriteAllBytes(filePath, bytes);
            Debug.Log("Image saved at: " + filePath); 
        }
        
        /// <summary>
        /// 按目录类型获取目标路径,仅目录
        /// </summary>
        /// <param name="_outDirType"></param>
        /// <param name="_middlePath"></param>
        /// <returns></returns>
        public static string GetTargetDirPath(DirType _outDirType, string _middlePath)
        {
            // Desktop and Document add Application.productName as a folder level, the others do
            // not; Absolute uses _middlePath alone, and any unlisted value falls back to
            // StreamingAssets. E.g. AppPersistantPath with Logs gives persistentDataPath/Logs. If
            // _middlePath is rooted, Path.Combine drops the base and returns it unchanged.
            switch (_outDirType)
            {
                case DirType.Desktop:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Application.productName, _middlePath);
                case DirType.AppPersistantPath: 
                    return Path.Combine(Application.persistentDataPath, _middlePath);
                case DirType.StreamingAssets:
                    return Path.Combine(Application.streamingAssetsPath,_middlePath); 
                case DirType.AppRootPath:
                    return Path.Combine(Application.dataPath, _middlePath);
                case DirType.Document:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.productName, _middlePath);
                case DirType.Absolute:
                    return Path.Combine(_middlePath);
                default:
                    return Path.Combine(Application.streamingAssetsPath, _middlePath); 
            }
        }
        
        /// <summary>
        /// 按目录类型获取完整路径,添加每次生成的子文件夹
        /// </summary>
        /// <param name="_outDirType"></param>
        /// <param name="_middlePath"></param>
        /// <param name="_nameWithoutExt"></param>
        /// <returns></returns>
        public static string GetTargetDirPath(DirType _outDirType, string _middlePath, string _nameWithoutExt = "")
        {
            // A two-argument call binds to the overload above, so this one runs only when a third
            // argument is given; an empty _nameWithoutExt is skipped by Path.Combine and yields
            // the same path as that overload.
            switch (_outDirType)
            {
                case DirType.Desktop:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Application.productName,
                        _middlePath, _nameWithoutExt);
                case DirType.AppPersistantPath:
                    return Path.Combine(Application.persistentDataPath, _middlePath, _nameWithoutExt);
                case DirType.StreamingAssets:
                    return Path.Combine(Application.streamingAssetsPath,  _middlePath, _nameWithoutExt); 
                case DirType.AppRootPath:
                    return Path.Combine(Application.dataPath, _middlePath, _nameWithoutExt);
                case DirType.Document:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.productName, _middlePath,
                        _nameWithoutExt);
                case DirType.Absolute:
                    return Path.Combine( _middlePath,_nameWithoutExt);
                default:
                    return Path.Combine(Application.streamingAssetsPath,  _middlePath, _nameWithoutExt); 
            }
        }
        /// <summary>
        /// 按目录类型获取完整文件路径
        /// </summary>
        /// <param name="_outDirType"></param>
        /// <param name="_filePathInDir"></param>
        /// <returns></returns>
        public static string GetTargetFilePath(DirType _outDirType, string _filePathInDir)
        {
            // Same roots as GetTargetDirPath, but Absolute returns _filePathInDir as given without
            // passing it through Path.Combine.
            switch (_outDirType)
            {
                case DirType.Desktop:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Application.productName,
                        _filePathInDir);
                case DirType.AppPersistantPath:
                    return Path.Combine(Application.persistentDataPath, _filePathInDir);
                case DirType.StreamingAssets:
                    return Path.Combine(Application.streamingAssetsPath, _filePathInDir); 
                case DirType.AppRootPath:
                    return Path.Combine(Application.dataPath, _filePathInDir);
                case DirType.Document:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Application.productName,
                        _filePathInDir);
                case DirType.Absolute:
                    return _filePathInDir;
                default:
                    return Path.Combine(Application.streamingAssetsPath, _filePathInDir); 
            }
        }
        
        /// <summary>
        /// 获取目标文件路径 特定目录下文件处理，，在目标路径后追加时间戳(加特定文件后缀)或序号
        /// </summary>
        /// <param name="_targetDirPath"></param>
        /// <param name="_nameWithoutExt"></param>
        /// <param name="_suffixType"></param>
        /// <param name="_extNameWithDot"></param>
        /// <returns></returns>
        public static string GetTargetFilePath(string _targetDirPath,string _nameWithoutExt, SuffixType _suffixType, string _extNameWithDot)
        {
            // The extension is normalised so txt and .txt both end up as .txt; a null extension
            // throws here.
            if (!_extNameWithDot.StartsWith('.'))
            {
                _extNameWithDot = "." + _extNameWithDot;
            }

            switch (_suffixType)
            {
                case SuffixType.Time:
                    // Local time to the millisecond gives 17 digits, e.g. log becomes log_ plus 17
                    // digits plus .txt; two calls in the same millisecond produce the same path.
                    return Path.Combine(_targetDirPath, _nameWithoutExt + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff")  + _extNameWithDot);
                case SuffixType.Number:
                    // Number counts every file in the folder whose name starts with
                    // _nameWithoutExt, whatever its extension, and returns the count plus one; a
                    // missing folder counts as zero. E.g. with log_1.txt and log_2.txt present,
                    // log gives log_3.txt, and a logbook.png there would raise it to log_4.txt.
                    DirectoryInfo directory = new DirectoryInfo(_targetDirPath);
                    FileInfo[] files = directory.Exists ? directory.GetFiles() : new FileInfo[0];
                    int sameNamefileCount = 0;
                    foreach (var fileInfo in files)
                    {
                        if (fileInfo.Name.StartsWith(_nameWithoutExt))
                        {
                            sameNamefileCount++;
                        }
                    }
                    return Path.Combine(_targetDirPath, _nameWithoutExt + "_" + (sameNamefileCount+1) + _extNameWithDot);
                default:
                    // Any other SuffixType gives the bare name, so repeated saves reuse one path.
                    return Path.Combine(_targetDirPath, _nameWithoutExt  + _extNameWithDot);
            }
        }
        
        /// <summary>
        /// 计算两线段交点
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <param name="D"></param>
        /// <returns></returns>
        public static Vector2 GetIntersectionPoint(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
        {
            Vector2 AB = B - A;   // 线段AB的方向向量
            Vector2 CD = D - C;   // 线段CD的方向向量
            Vector2 AC = C - A;   // A到C的方向向量

            // 计算系数
            float denominator = AB.x * CD.y - AB.y * CD.x;  // 分母
            // All three values are 2D cross products; the denominator, AB × CD, is zero for
            // parallel or collinear segments.
            float numerator1 = AC.x * CD.y - AC.y * CD.x;   // 分子1
            float numerator2 = AB.x * AC.y - AB.y * AC.x;   // 分子2

            // 避免分母为0（两线平行）
            if (denominator == 0)
            {
                // Parallel or collinear segments return A, the same value used when the segments
                // do not meet and the value of a genuine crossing at A.
                return A; 
            }

            // t is the fraction along AB and u along CD; both in 0..1 means the crossing lies on
            // both segments. E.g. A(0,0), B(2,0), C(1,-1), D(1,1): denominator 4, numerator1 2,
            // numerator2 -2, so t = u = 0.5 and the result is (1,0).
            float t = numerator1 / denominator;  // 参数t
            float u = -numerator2 / denominator;  // 参数u

            // 检查交点是否在线段范围内
            if (t >= 0 && t <= 1 && u >= 0 && u <= 1)
            {
                 return A + AB * t;
            }

            return A; // 没有交点
        }




        #region UnityWebRequest的封装


        /// <summary>
        /// Each loader yields until the request finishes, calls exactly one of its two optional
        /// callbacks, and disposes the request when the using block ends.
        /// </summary>
        public static IEnumerator LoadImage(string url, Action<Texture2D> doneAction = null,
            Action<string> failedAction = null)
        {
            using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    // 获取图片
                    Texture2D texture = new Texture2D(32,32);
                    texture.LoadImage(uwr.downloadHandler.data);
                    doneAction?.Invoke(texture);
                }
                else
                {
                    failedAction?.Invoke(uwr.error);
                }
            }
        }

        public static IEnumerator LoadText(string url, Action<string> doneAction = null,
            Action<string> failedAction = null)
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(url))
            {
                yield return uwr.SendWebRequest();

                // Only Result.Success reaches doneAction; connection, protocol and data-processing
                // errors all pass uwr.error to failedAction.
                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    // 获取文本
                    doneAction?.Invoke(uwr.downloadHandler.text);
                }
                else
                {
                    failedAction?.Invoke(uwr.error);
                }
            }
        }

        /// <summary>
        /// 加载音频,只支持本地文件，URL后缀区分,docs:https://documentation.help/WebGL-Unity-Documentation-zh/UnityWebRequestMultimedia.GetAudioClip.html
        /// </summary>
        /// <param name="url"></param>
        /// <param name="audioType"></param>
        /// <param name="doneAction"></param>
        /// <param name="failedAction"></param>
        /// <returns></returns>
        public static IEnumerator LoadAudioClip(string url, AudioType audioType, Action<AudioClip> doneAction = null,
            Action<string> failedAction = null)
        {
            // audioType selects the decoder, so it has to match the file's actual format.
            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(url, audioType))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    // 将下载的内容转化为 AudioClip
                    AudioClip audioClip = DownloadHandlerAudioClip.GetContent(uwr);
                    // 回调完成后返回的 AudioClip
                    doneAction?.Invoke(audioClip);
                }
                else
                {
                    failedAction?.Invoke(uwr.error);
                }
            }
        }

        /// <summary>
        /// 加载assetbundle
        /// </summary>
        /// <param name="url"></param>
        /// <param name="doneAction"></param>
        /// <param name="failedAction"></param>
        /// <returns></returns>
        public static IEnumerator LoadAssetBundle(string url, Action<AssetBundle> doneAction = null,
            Action<string> failedAction = null)
        {
            // The AssetBundle stays loaded after the request is disposed until something calls
            // Unload on it.
            using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(url))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    // 将下载的内容转化为 AssetBundle
                    AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(uwr);

                    // 回调完成后返回的 AssetBundle
                    doneAction?.Invoke(assetBundle);
                }
                else
                {
                    failedAction?.Invoke(uwr.error);
                }
            }
        }

        #endregion
    }
}
