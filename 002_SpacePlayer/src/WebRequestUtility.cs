/*
 * Sends GET or POST requests to hostUrl plus a relative path as coroutines on a caller's
 * MonoBehaviour. Request starts Send on the owner, so the owner must stay active until the reply
 * arrives. Send builds the request, waits for it, and then calls failed with the error or succeed
 * with text or bytes.
 */
using System;
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace TFFrame.Networking
{
    /// <summary>
    /// 前后台网络请求工具：请求地址为 hostUrl 加相对地址，GET 把Json参数的键值对放在查询串里，POST 把Json参数作为请求体
    /// </summary>
    public static class WebRequestUtility
    {
        /// <summary>
        /// 服务器地址，如:http://127.0.0.1:8080/data
        /// </summary>
        public static string hostUrl;

        public enum MethodType { GET, POST }

        /// <summary>
        /// 在 owner 上以协程发出请求；成功时 "TEXT" 类型得到返回的文字，其他类型得到返回的字节，失败时得到错误信息
        /// </summary>
        public static void Request(MonoBehaviour owner, string url, MethodType methodType, string jsonParams, Action<object> succeed, string resultType, Action<string> failed)
        {
            // hostUrl is prefixed as is, so either it or the relative url must supply the
            // separating slash.
            owner.StartCoroutine(Send(hostUrl + url, methodType, jsonParams, succeed, resultType, failed));
        }

        static IEnumerator Send(string url, MethodType methodType, string jsonParams, Action<object> succeed, string resultType, Action<string> failed)
        {
            UnityWebRequest request;
            if (methodType == MethodType.POST)
            {
                request = UnityWebRequest.Post(url, jsonParams, "application/json");
            }
            else
            {
                string query = "";
                JSONNode pairs = JSON.Parse(jsonParams);
                // Each top-level key becomes an escaped pair, so {"a":"x y","b":2} gives
                // ?a=x%20y&b=2.
                foreach (string key in pairs.Keys)
                    query += (query == "" ? "?" : "&") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(pairs[key].Value);
                request = UnityWebRequest.Get(url + query);
            }
            // The request is disposed once the callback has run.
            using (request)
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                    failed?.Invoke(request.error);
                else if (resultType == "TEXT")
                    succeed?.Invoke(request.downloadHandler.text);
                else
                    succeed?.Invoke(request.downloadHandler.data);
            }
        }
    }
}
