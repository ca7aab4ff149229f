/*
 * Fetches an active-user list and turns it into UserInfoForList objects. The request body is
 * either a fixed set of three properties or only this component's own pairs, never the manager's
 * base parameters. Parsing first lets the base class drive any configured units. It then reads the
 * data array, fills each user's time fields by hand and passes the shared list to
 * usersListUIAction.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 微信小程序看到的活跃用户列表的数据抓取处理
    /// </summary>
    [System.Serializable]
    public class WeChatActiveUsersListCatcher : DataCatcher
    {
        /// <summary>
        /// One list is reused: it is cleared on every parse, and the same instance is sent to
        /// listeners each time.
        /// </summary>
        private List<UserInfoForList> usersList = new List<UserInfoForList>();

        [Header("默认采用这组数据type:getOrgData；orgID:[machineCode]；orderID:UpdateUser")]
        public bool useDefaultForImageSpace = true;
        [HideInInspector]
        public System.Action<List<UserInfoForList>> usersListUIAction;

        protected override string GetRequestParamsString()
        {
            string resultStr = "{";

            if (useDefaultForImageSpace)
            {
                // The default body ignores webRequestParams and needs space to be set for
                // machineCode.
                resultStr += "\"type\":\"getSPAction\",";
                resultStr += "\"orgID\":\"" + SpacePlayerManager.Instance.space.machineCode + "\",";
                resultStr += "\"orderID\":\"UpdateUser\",";
            }
            else
            {
                // Custom pairs with an empty key or value are skipped, as in the base class.
                for (int i = 0; i < webRequestParams.Length; i++)
                {
                    if (!string.IsNullOrEmpty(webRequestParams[i].key) && !string.IsNullOrEmpty(webRequestParams[i].value))
                    {
                        resultStr = resultStr + "\"" + webRequestParams[i].key + "\":\"" + webRequestParams[i].value + "\",";
                    }
                }
            }
            if (resultStr.EndsWith(","))
            {
                resultStr = resultStr.Remove(resultStr.Length - 1);
            }
            resultStr += "}";
            Debug.Log("获取活跃用户的的jsonBody：" + resultStr);
            return resultStr;
        }
        public override void ParseDatum(JSONNode resultNode)
        {
            // The base call runs first, so configured driver units update before the list
            // listeners are called.
            base.ParseDatum(resultNode);
            usersList.Clear();
            // Each element of data becomes one user; JsonUtility fills the string and int fields
            // by matching their names.
            foreach (JSONNode item in resultNode["data"].AsArray)
            {
                // JsonUtility does not fill DateTime fields, so the time fields are parsed from
                // the item; a missing or unreadable time stays at its default.
                UserInfoForList user = JsonUtility.FromJson<UserInfoForList>(item.ToString());
                System.DateTime.TryParse(item["lastStartTime"].Value, out user.lastStartTime);
                System.DateTime.TryParse(item["lastTime"].Value, out user.lastTime);
                System.DateTime.TryParse(item["startTime"].Value, out user.startTime);
                usersList.Add(user);
            }
            usersListUIAction?.Invoke(usersList);
        }
    }

    public class UserInfoForList
    {
        /// <summary>
        /// 用户的OpenID
        /// </summary>
        public string userOpenID;
        /// <summary>
        /// 用户的头像地址
        /// </summary>
        public string avatarUrl;
        /// <summary>
        /// 用户的昵称
        /// </summary>
        public string nickName;
        /// <summary>
        /// 点击次数
        /// </summary>
        public int clickCount;
        /// <summary>
        /// 上一次开始交互的时间
        /// </summary>
        public System.DateTime lastStartTime;
        /// <summary>
        /// 上一次交互的时间
        /// </summary>
        public System.DateTime lastTime;
        /// <summary>
        /// 当前正在交互的时间
        /// </summary>
        public System.DateTime startTime;
    }
}
