/*
 * Uploads one local file into a knowledge-base category through three chained coroutine steps:
 * request an upload lease using the file's name, size and MD5; send the bytes to the URL and
 * headers the lease returns; then register the lease ID with the category. Out validates the path
 * and settings, runs a send-nothing test mode when URL, key or workspace is blank, and otherwise
 * starts OutCoroutine and sets lockIn, which refuses further calls until Reset. Steps report
 * through callbacks, so each caller yields on the nested coroutine before reading the captured
 * value, and HttpClient tasks are polled once a frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Wormhole;

namespace Wormhole
{
    public class WOutFileToRAGLibrary : WOutBase
    {

        [Header("数据虫洞请求参数,从阿里云获取apiUrl、apikey、workspaceId、categoryId为必填项")]
        [SerializeField] private string apiUrl = ""; 
        [SerializeField] private string apiKey = "";
        [SerializeField] private string workspaceId = ""; 
        [SerializeField] private string categoryId = ""; 
        /// <summary>
        /// Used only as the key-ID part of the signed Authorization value in the lease request;
        /// apiKey is sent only in the add-file request.
        /// </summary>
        [SerializeField] private string accessKeyId = ""; 
         
        /// <summary>
        /// Set after a real upload starts and cleared only by Reset; finishing or failing the
        /// upload leaves it set, so Out stays refused until Reset is called.
        /// </summary>
        protected bool lockIn = false;//是否已进入虫洞
        private bool isTestMode = false;//是否为测试模式
        private float startTestTime = 0;//测试模式启动
        /// <summary>
        /// Out clears this before each real run; the coroutines declare locals with the same name,
        /// which hide it inside them.
        /// </summary>
        private string result = "";//虫洞出口输出的内容，测试用
        /// <summary>
        /// Held so a later Out can stop the previous run, which can happen only after Reset has
        /// cleared the lock.
        /// </summary>
        private Coroutine mainCoroutine;//虫洞的启动协程


        protected override void Start()
        {
            base.Start();
        }

        public void Out(string filePath)
        {
            // Checks run in order: lock, empty path, missing file, settings; each failure logs and
            // returns without setting the lock.
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
             
            if (string.IsNullOrEmpty(filePath))
            {
                Debug.Log("要上传的文件路径不能为空"); 
                return;
            }
            if(!File.Exists(filePath))
            {
                Debug.Log(filePath+"文件不存在");
                return;
            }
            
            // Test mode returns before OnStartOut and before locking, so it can be entered again
            // and again; it sends nothing.
            if ( string.IsNullOrEmpty(apiUrl) ||  string.IsNullOrEmpty(apiKey) ||  string.IsNullOrEmpty(workspaceId) )
            {
                Debug.Log("URL、apiKey、AI模型名称（model)中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                result = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                return;
            }

            OnStartOut();
            //这里写启动虫洞的逻辑,该方法由虫洞入口的Binding组件调用,虫洞的输出写在OutCoroutine回调沿线

            result = "";
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            // 启动主协程
            mainCoroutine = StartCoroutine(OutCoroutine(filePath));

            lockIn = true;//进入虫洞锁定
        }


        IEnumerator OutCoroutine(string filePath)
        {
            // Tags are fixed, so every file sent through Out carries these two labels.
            string[] tags =  new string[]  { "产品介绍", "技术文档" };

            // The lambda writes this local; it is read only after yield return has waited for the
            // nested coroutine to finish.
            AddFileResponse result = null;
            //添加文件到知识库
            yield return StartCoroutine(
                UploadAndAddFileToKnowledgeBaseCoroutine(filePath, tags, response => result = response)
            );

            if (result != null && result.Success)
            {
                Debug.Log("文件成功添加到知识库，文件ID: " + result.Data.FileId);
            }
            else
            {
                Debug.LogError("添加文件失败: " + (result?.Message ?? "未知错误"));
            }
        }

        /// <summary>
        /// JsonUtility maps JSON keys to these fields by exact name, so a missing key leaves its
        /// default, e.g. Success false.
        /// </summary>
        [Serializable]
        public class AddFileResponse
        {
            public AddFileData Data;
            public string Message;
            public bool Success;
        }

        [Serializable]
        public class AddFileData
        {
            public string FileId;
            public string Parser;
        }
        /// <summary>
        /// 1. 上传文件并添加到知识库的主协程
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="tags">文件标签数组</param>
        /// <param name="callback">回调函数</param>
        public IEnumerator UploadAndAddFileToKnowledgeBaseCoroutine(string filePath, string[] tags = null, 
            System.Action<AddFileResponse> callback = null)
        {
            // Every path ends with one callback call: each failing step sends Success false with a
            // message and stops with yield break, and the success path passes on step three's
            // result.
            AddFileResponse result = new AddFileResponse { Success = false, Message = "初始化" };

            // 1. 申请上传租约
            LeaseResponse leaseResponse = null;
            yield return StartCoroutine(ApplyFileUploadLeaseCoroutine(filePath, response => leaseResponse = response));

            if (leaseResponse == null || !leaseResponse.Success)
            {
                Debug.LogError("申请上传租约失败: " + (leaseResponse?.Message ?? "未知错误"));
                result = new AddFileResponse { Success = false, Message = leaseResponse?.Message ?? "申请上传租约失败" };
                callback?.Invoke(result);
                yield break;
            }

            // 2. 使用租约上传文件
            bool uploadSuccess = false;
            yield return StartCoroutine(UploadFileCoroutine(filePath, leaseResponse.Data, success => uploadSuccess = success));

            if (!uploadSuccess)
            {
                Debug.LogError("文件上传失败");
                result = new AddFileResponse { Success = false, Message = "文件上传失败" };
                callback?.Invoke(result);
                yield break;
            }

            // 3. 添加文件到知识库
            string leaseId = leaseResponse.Data.FileUploadLeaseId;
            // The lease ID is what ties the uploaded bytes to the add-file request.
            yield return StartCoroutine(AddFileToKnowledgeBaseCoroutine(leaseId, tags, response => result = response));

            callback?.Invoke(result);
        }

        #region 三个子流程

        // I. 申请上传租约协程
        IEnumerator ApplyFileUploadLeaseCoroutine(string filePath, Action<LeaseResponse> callback)
        {
            // OSS签名和值计算
            string HttpMethod = "POST";
            // These signature inputs are local constants rather than parts of the outgoing
            // request; the Base64 result is joined to accessKeyId to form the Authorization value.
            string Accept = "application/json";
            string ContentMd5 = "";
            string ContentType = "application/json";
            string Date = "Tue, 9 Apr 2022 07:35:29 GMT";
            var Headers = new Dictionary<string, string>
            {
                { "x-acs-signature-method", "HMAC-SHA1" },
                { "x-acs-signature-nonce", "15215528852396" },
                { "x-acs-signature-version", "1.0" },
                { "x-acs-version", "2015-12-15" }
            }; 
            string Resource = "/clusters/test_cluster_id/triggers"; 
            string accessKeySecret = "your-access-key-secret";  

            string signature =    AliyunSignatureHelper.GenerateSignature(HttpMethod, Accept, ContentMd5, ContentType, Date, Headers, Resource, accessKeySecret);

            string authorizationValue = "acs " + accessKeyId + ":" + signature;

            Debug.Log("Signature: " + signature);


            LeaseResponse result = new LeaseResponse { Success = false, Message = "初始化" };
            using (HttpClient client = new HttpClient())
            {
                // The header value reads Bearer acs, the key ID, a colon and the signature.
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authorizationValue );

                // Route: apiUrl/workspaceId/datacenter/category/categoryId; an empty categoryId
                // leaves the URL ending in a slash.
                string requestUri = apiUrl + "/" + workspaceId + "/datacenter/category/" + categoryId;
                Debug.Log("LeaseResponseRequestUri：" + requestUri);
                Debug.Log("FilePath：" + filePath);
                string fileName = Path.GetFileName(filePath);
                long fileSize = new FileInfo(filePath).Length;
                Debug.Log("fileSize：" + fileSize);
                string fileMd5 = "";
                // The MD5 comes from a nested coroutine; if hashing fails it returns an empty
                // string, which is still sent in the request.
                yield return StartCoroutine(CalculateMd5Coroutine(filePath, md5 => fileMd5 = md5));

                // sizeInBytes is sent as a decimal string, e.g. a 2048-byte file gives "2048", and
                // JsonUtility uses these lowercase field names as the JSON keys.
                var leaseRequest = new LeaseRequest
                {
                    categoryId = categoryId
                    ,  fileName = fileName
                    ,  md5 = fileMd5
                    ,   sizeInBytes = fileSize.ToString()
                    ,     workspaceId = workspaceId
                    ,     parser = "UNSTRUCTURED"
                };

                string jsonString = JsonUtility.ToJson(leaseRequest);
                var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                var postTask = client.PostAsync(requestUri, content);
                // PostAsync returns a task at once; checking IsCompleted once a frame keeps the
                // frame loop running, and Result afterwards does not block. A faulted task
                // rethrows from Result as AggregateException.
                while (!postTask.IsCompleted)
                {
                    yield return null;
                }

                var response = postTask.Result;
                var readTask = response.Content.ReadAsStringAsync();
                while (!readTask.IsCompleted)
                {
                    yield return null;
                }

                string responseBody = readTask.Result;
                Debug.Log("responseBody:" + responseBody);
                if (response.IsSuccessStatusCode)
                {
                    result = JsonUtility.FromJson<LeaseResponse>(responseBody);
                    // SimpleJSON parses the same body again to reach Data.Param.Headers, and each
                    // value's string form is copied into the dictionary by key.
                    JSONNode headers = JSON.Parse(responseBody)["Data"]["Param"]["Headers"];
                    foreach (string key in headers.Keys) result.Data.Param.Headers[key] = headers[key].Value;
                }
                else
                {
                    Debug.LogError("申请上传租约失败: " + response.ReasonPhrase);
                    // On a non-success status the body is only logged, and the result carries
                    // ReasonPhrase as its message.
                    result = new LeaseResponse { Success = false, Message = response.ReasonPhrase };
                }
            }
            callback?.Invoke(result);
        }

        // II. 使用租约上传文件协程
        IEnumerator UploadFileCoroutine(string filePath, LeaseData leaseData, Action<bool> callback)
        {
            bool result = false;
            using (HttpClient client = new HttpClient())
            {
                // 添加SDK返回的请求头
                foreach (var header in leaseData.Param.Headers)
                {
                    // The lease's headers become client defaults so they go with the upload; Add
                    // throws for a header name it rejects, including content headers such as
                    // Content-Type.
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }

                using (var form = new MultipartFormDataContent())
                {
                    // 读取文件字节
                    byte[] fileBytes = null;
                    // ReadFileCoroutine hands back null on a read error, and ByteArrayContent
                    // throws ArgumentNullException for null.
                    yield return StartCoroutine(ReadFileCoroutine(filePath, bytes => fileBytes = bytes));

                    var fileContent = new ByteArrayContent(fileBytes);
                    fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
                    form.Add(fileContent, "file", Path.GetFileName(filePath));

                    // The bytes go as one multipart part named file with the original file name,
                    // posted to the lease URL; any 2xx status counts as success and the body is
                    // not read.
                    var postTask = client.PostAsync(leaseData.Param.Url, form);
                    while (!postTask.IsCompleted)
                    {
                        yield return null;
                    }

                    result = postTask.Result.IsSuccessStatusCode;
                }
            }
            callback?.Invoke(result);
        }

        // 计算文件MD5协程
        IEnumerator CalculateMd5Coroutine(string filePath, Action<string> callback)
        {
            string md5 = "";
            // Waiting for end of frame defers the work; the hash itself still runs synchronously
            // on the main thread over the whole file.
            yield return new WaitForEndOfFrame();

            try
            {
                using (MD5 md5Algorithm = MD5.Create())
                using (FileStream stream = File.OpenRead(filePath))
                {
                    byte[] hashBytes = md5Algorithm.ComputeHash(stream);
                    // BitConverter gives dash-separated uppercase pairs, so removing dashes and
                    // lowercasing yields 32 lowercase hex characters.
                    md5 = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("计算MD5过程中发生错误: " + ex.Message);
            }

            callback?.Invoke(md5);
        }

        // 读取文件字节协程
        IEnumerator ReadFileCoroutine(string filePath, Action<byte[]> callback)
        {
            byte[] fileBytes = null;
            // Read errors are logged and swallowed, and the callback then receives null.
            yield return new WaitForEndOfFrame();

            try
            {
                fileBytes = File.ReadAllBytes(filePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("读取文件过程中发生错误: " + ex.Message);
            }

            callback?.Invoke(fileBytes);
        }

        // III. 添加文件到知识库协程
        public IEnumerator AddFileToKnowledgeBaseCoroutine(string leaseId, string[] tags = null, 
            Action<AddFileResponse> callback = null)
        {
            AddFileResponse result = new AddFileResponse { Success = false, Message = "初始化" };
            using (HttpClient client = new HttpClient())
            {
                // This step authenticates with apiKey as a bearer token, unlike the lease step.
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + apiKey);

                string requestUri = apiUrl + "/" + workspaceId + "/datacenter/file";

                // A null tags array is sent as an empty array; the request goes by PUT to
                // apiUrl/workspaceId/datacenter/file.
                var addFileRequest = new AddFileRequest
                {
                    fileUploadLeaseId = leaseId,
                    sourceType = "DASHSCOPE_DOCMIND",
                    categoryId = categoryId,
                    workspaceId = workspaceId,
                    tags = tags ?? new string[0],
                    parser = "UNSTRUCTURED"
                };

                string jsonString = JsonUtility.ToJson(addFileRequest);
                var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                var putTask = client.PutAsync(requestUri, content);
                while (!putTask.IsCompleted)
                {
                    yield return null;
                }

                var response = putTask.Result;
                var readTask = response.Content.ReadAsStringAsync();
                while (!readTask.IsCompleted)
                {
                    yield return null;
                }

                string responseBody = readTask.Result;

                if (response.IsSuccessStatusCode)
                {
                    Debug.Log("文件成功添加到知识库: " + responseBody);
                    // A 2xx reply is parsed as is; if it lacks a Success field, Success stays
                    // false and OutCoroutine logs a failure.
                    result = JsonUtility.FromJson<AddFileResponse>(responseBody);
                }
                else
                {
                    Debug.LogError($"添加文件到知识库失败: {response.StatusCode} - {responseBody}");
                    // The returned message holds the status and ReasonPhrase, while the log line
                    // above holds the full body.
                    result = new AddFileResponse
                    {
                        Success = false,
                        Message = $"添加文件失败: {response.StatusCode} - {response.ReasonPhrase}"
                    };
                }
            }
            callback?.Invoke(result);
        }

        #endregion

        #region 数据模型定义

        [Serializable]
        public class LeaseResponse
        {
            public string Code;
            public LeaseData Data;
            public string Message;
            public string RequestId;
            public int Status;
            public bool Success;
        }

        [Serializable]
        public class LeaseData
        {
            public string FileUploadLeaseId;
            public LeaseParam Param;
            public string Type;
        }

        [Serializable]
        public class LeaseParam
        {
            public string Url;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(); // JsonUtility skips it: filled from the reply
            public string Method;
        }

        [Serializable] public class LeaseRequest { public string categoryId, fileName, md5, sizeInBytes, workspaceId, parser; }

        [Serializable] public class AddFileRequest { public string fileUploadLeaseId, sourceType, categoryId, workspaceId, parser; public string[] tags; }

        #endregion

         


        /// <summary>
        /// Clears only the lock; an upload still running and mainCoroutine are left untouched.
        /// </summary>
        public void Reset()
        {
            lockIn = false;//解除锁定
        }
    }
}
