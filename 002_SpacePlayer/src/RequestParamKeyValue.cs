/*
 * A serializable string pair that the catchers turn into one JSON property of a request body.
 */
using Ionic.Zip;
using UnityEngine;
using UnityEngine.Networking;

namespace SpacePlayer
{
    /// <summary>
    /// 前后台交换网络交互所需的键值对。
    /// </summary>
    [System.Serializable]
    public class RequestParamKeyValue
    {
        public string key;
        public string value;
    }
}
