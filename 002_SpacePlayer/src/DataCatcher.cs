/*
 * Polls a web endpoint and passes parts of the JSON reply to data drivers. Start disables fetching
 * when either the host URL or requestUrl is empty. Update counts frame time and calls CatchData
 * every frequent seconds, and CatchData sends a JSON body that merges the manager's base
 * parameters with this component's own pairs. A reply with code 1 and a result goes to ParseDatum,
 * which stores it and gives each DatumDriverUnit's drivers their node before calling DriveStatus;
 * failures show a tip instead. Subclasses can replace the body or the parsing through the virtual
 * methods.
 */
using SimpleJSON;
using TFFrame.Networking;
using UnityEngine;
using UnityEngine.Events;

namespace SpacePlayer
{
    /// <summary>
    /// Binds one key of the result node to the drivers that show it; the catcher itself never reads
    /// dataName.
    /// </summary>
    [System.Serializable]
    public class DatumDriverUnit
    {
        /// <summary>
        /// 驱动单元的名字，用于区分不同驱动的对象，比如不同楼层里会有“本层人员”，对应不同的请求和结果，因此这个名字会用来区分展示。
        /// </summary>
        [SerializeField]
        public string dataName;
        /// <summary>
        /// 获取数据所需要的对应节点的名字
        /// </summary>
        [SerializeField]
        public string dataNodeID;
        /// <summary>
        /// 驱动的对象
        /// </summary>
        [SerializeField]
        public BaseDatumDriver[] drivers;
    }
    /// <summary>
    /// 多组数据驱动事件
    /// </summary>
    [System.Serializable]
    public class DataCatcher : MonoBehaviour
    {
        /// <summary>
        /// 是否可执行数据的抓取操作，只有当数据行为地址同时设置成功后才允许抓取
        /// </summary>
        private bool canCatch = true;
        /// <summary>
        /// 距离上一次抓取数据经过的时间
        /// </summary>
        private float catchTimer = 0f;
        /// <summary>
        /// 抓取数据的请求地址
        /// </summary>
        [Header("请求数据的请求地址，如:/user/getUsersCount")]
        [SerializeField]
        protected string requestUrl;
        /// <summary>
        /// 抓取数据的频率(秒)，0：为不主动抓取
        /// </summary>
        [Header("抓取数据的频率,推荐3秒一次，如果要非自动抓取就设为0，则不会自动抓取")]
        public float frequent = 3f;
        /// <summary>
        /// 请求类型
        /// </summary>
        [Header("请求类型GET或POST")]
        [SerializeField]
        protected WebRequestUtility.MethodType methodType;
        /// <summary>
        /// 请求的参数键值对
        /// </summary>
        [Header("请求数据时附带的数值，如：“name”和“诸葛亮”构成一对，“count”“3”构成一对)]")]
        [SerializeField]
        protected RequestParamKeyValue[] webRequestParams;
        /// <summary>
        /// 请求服务器时，返回的结果
        /// </summary>
        protected JSONNode resultJsonNode;
        /// <summary>
        /// 数据驱动单元组，每组数据被一个单元数据驱动器驱动，单元数据驱动器包含数据名、数据节点名、驱动主要对象、驱动主体三部分内容。
        /// </summary>
        [Header("数据驱动单元，dataName是数据名称(可省略),dataNodeID是数据在JsonNode中的键名，driver是数据要驱动的主体")]
        [SerializeField]
        public DatumDriverUnit[] datumDriverUnits;

        /// <summary>
        /// canCatch is only cleared, and only here, so a catcher that starts without a host or
        /// request URL stays disabled even if they are set later.
        /// </summary>
        private void Start()
        {
            if (string.IsNullOrEmpty(WebRequestUtility.hostUrl))
                canCatch = false;
            if (string.IsNullOrEmpty(requestUrl))
                canCatch = false;
        }
        private void Update()
        {
            // A frequent of 0 or below turns off polling, but CatchData can still be called
            // directly.
            if (frequent > 0)
            {
                catchTimer += Time.deltaTime;
                if (catchTimer >= frequent)
                {
                    // The timer restarts at zero instead of subtracting frequent, so each interval
                    // counts from the frame that fired. It keeps running while canCatch is false,
                    // and CatchData then simply returns.
                    catchTimer = 0f;
                    CatchData();
                }
            }
        }
        /// <summary>
        /// 将SpacePlayerManager传递的基础请求参数和个性化请求参数结合封装为Json结构的字符串参数
        /// </summary>
        /// <returns></returns>
        protected virtual string GetRequestParamsString()
        {
            // Example: a base pair orgID/A plus own pairs name/x and count with an empty value
            // give {"orgID":"A","name":"x"}. Pairs with an empty key or value are skipped, base
            // pairs come first, and with no pairs at all the result is {}.
            string resultStr = "{";

            for (int i = 0; i < SpacePlayerManager.Instance.webRequestBaseParams.Length; i++)
            {
                if (!string.IsNullOrEmpty(SpacePlayerManager.Instance.webRequestBaseParams[i].key) && !string.IsNullOrEmpty(SpacePlayerManager.Instance.webRequestBaseParams[i].value))
                {
                    resultStr = resultStr + "\"" + SpacePlayerManager.Instance.webRequestBaseParams[i].key + "\":\"" + SpacePlayerManager.Instance.webRequestBaseParams[i].value + "\",";
                }
            }
            for (int i = 0; i < webRequestParams.Length; i++)
            {
                if (!string.IsNullOrEmpty(webRequestParams[i].key) && !string.IsNullOrEmpty(webRequestParams[i].value))
                {
                    resultStr = resultStr + "\"" + webRequestParams[i].key + "\":\"" + webRequestParams[i].value + "\",";
                }
            }
            // Each added pair ends with a comma, so the last one is removed before the closing
            // brace is added.
            if (resultStr.EndsWith(","))
            {
                resultStr = resultStr.Remove(resultStr.Length - 1);
            }
            resultStr += "}";

            return resultStr;
        }
        /// <summary>
        /// 抓取数据
        /// </summary>
        public virtual void CatchData()
        {
            Debug.Log("canCatch:" + canCatch);
            if (!canCatch)
                return;
            // The first lambda receives the reply body and the last one receives an error text;
            // both report problems through TipsWinManager.
            WebRequestUtility.Request(this, requestUrl, methodType, GetRequestParamsString(), (obj) =>
                                  {
                                      JSONNode json = JSON.Parse(obj.ToString());
                                      if (json.HasKey("code"))
                                      {
                                          // Only code 1 counts as success. Any other code shows
                                          // the reply's errMsg, and a reply without a code key is
                                          // shown whole.
                                          if (json["code"].AsInt == 1)
                                          {
                                              if (json.HasKey("result"))
                                              {
                                                  ParseDatum(json["result"]);
                                              }
                                              else
                                              {
                                                  TipsWinManager.Instance.ShowTips("抓取数据出错:结果为空");
                                              }
                                          }
                                          else
                                          {
                                              TipsWinManager.Instance.ShowTips("抓取数据出错。" + (string)json["errMsg"]);
                                          }
                                      }
                                      else
                                      {
                                          TipsWinManager.Instance.ShowTips("抓取数据出错。" + obj.ToString());
                                      }
                                  }, "TEXT", (str) =>
                                   {
                                       TipsWinManager.Instance.ShowTips("抓取数据出错。" + str);
                                   });
        }
        /// <summary>
        /// 解析抓取回来的数据，然后执行传入的事件
        /// </summary>
        /// <param name="resultNode"></param>
        public virtual void ParseDatum(JSONNode resultNode)
        {
            // The node is kept in resultJsonNode so subclasses can read the latest result after
            // this call.
            resultJsonNode = resultNode;
            for (int i = 0; i < datumDriverUnits.Length; i++)
            {
                if (datumDriverUnits[i] != null)
                {
                    // When dataNodeID is present in the result, every non-null driver gets that
                    // child node. A key missing from the result is only logged, and those drivers
                    // keep their previous value.
                    if (datumDriverUnits[i].dataNodeID != null && !datumDriverUnits[i].dataNodeID.Equals(""))
                    {
                        if (resultJsonNode.HasKey(datumDriverUnits[i].dataNodeID))
                        {
                            if (datumDriverUnits[i].drivers != null)
                            {
                                foreach (var item in datumDriverUnits[i].drivers)
                                {
                                    if (item != null)
                                    {
                                        // valueNode is assigned before DriveStatus so the driver
                                        // acts on the new value.
                                        item.valueNode = resultJsonNode[datumDriverUnits[i].dataNodeID];
                                        item.DriveStatus();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Debug.Log("抓取到的数据中不包含ID为【" + datumDriverUnits[i].dataNodeID + "】的数据");
                        }
                    }
                    else
                    {
                        // A null or empty dataNodeID sends the whole result node, and only to
                        // drivers that are CommonMultiDriveScriptBase; other drivers in that unit
                        // are skipped.
                        if (datumDriverUnits[i].drivers != null)
                        {
                            foreach (var item in datumDriverUnits[i].drivers)
                            {
                                if (item != null && item is CommonMultiDriveScriptBase)
                                {
                                    item.valueNode = resultJsonNode;
                                    item.DriveStatus();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
