/*
 * Sends one question to a chat completion endpoint and passes the complete answer to a string
 * event. StartTransData checks the lock, the input and the three settings, builds a one-message
 * body with KeyInAli and starts SendPostRequestAsync. That coroutine posts the body, hands a JSON
 * reply to ParseResult and then calls EndTransData. If any setting is empty, no request is made;
 * test mode lets Update drive the event with a fixed text after testTimeDuration seconds.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Wormhole
{
    /// <summary>
    /// 字符串传入Ali，Ali返回的字符串
    /// </summary>
    public class WmhQStringToAStringByAli : WormHoleBase, ISetAIAuth
    {
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项")]
        [SerializeField]
        private string url = "";
        [SerializeField]
        private string apiKey = "";
        [SerializeField]
        private string model = "";

        [Header("【参数必须为String】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        protected string result = "";

        /// <summary>
        /// Set when a start finds a setting missing; Update then measures the time from
        /// startTestTime on every frame.
        /// </summary>
        private bool isTestMode = false;
        private float startTestTime;
        private float testTimeDuration = 2;

        private Coroutine mainCoroutine = null;

        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();

            // This is the same resource name the streaming class loads. A missing or empty asset
            // keeps the Inspector values.
            TextAsset configJson = Resources.Load<TextAsset>("WmhQuestionToAnswerStreamByAliCfg");
            if (configJson == null || configJson.text == "")
            {
                return;
            }
            SetAuthInfo(configJson.text);
        }

        public void SetAuthInfo(string authJsonString)
        {
            SimpleJSON.JSONNode Authnode = SimpleJSON.JSONNode.Parse(authJsonString);

            // Only keys present in the JSON overwrite a setting; the others keep their current
            // value.
            if (Authnode.HasKey("url"))
                url = Authnode["url"].Value;
            if (Authnode.HasKey("apiKey"))
                apiKey = Authnode["apiKey"].Value;
            if (Authnode.HasKey("model"))
                model = Authnode["model"].Value;

            Debug.Log("WmhQuestionToAnswerByAli配置文件加载完毕.");
        }

        public string GetAIType()
        {
            return "WmhQStringToAStringByAli";
        }


        public void StartTransData(string content)
        {
            Debug.Log("通义千问提交问题");
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            if (string.IsNullOrEmpty(content))
            {
                Debug.Log("转换传送的数据不能为空");
                return;
            }

            // Test mode sends nothing and does not take the lock, so StartTransData can be called
            // again.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、AI模型名称（model)中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                result = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                return;
            }


            result = "";

            OnStartTransData();
            // One user message; the stream argument keeps its default false, so the reply comes
            // back as a single JSON object.
            string jsonContent = JsonUtility.ToJson(new KeyInAli(model, new string[] { content }, new string[] { "user" }));
            Debug.Log("jsonContent:" + jsonContent);

            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            mainCoroutine = StartCoroutine(SendPostRequestAsync(url, jsonContent, apiKey));


            // The lock is taken after the coroutine starts, and later starts return early while
            // lockIn is set.
            LockIn();
        }




        IEnumerator SendPostRequestAsync(string url, string jsonContent, string apiKey)
        {
            UnityWebRequest request = new UnityWebRequest(url, "POST");

            request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            request.SetRequestHeader("Accept", "application/json");
            request.SetRequestHeader("Content-Type", "application/json");
            var bodyRaw = new UTF8Encoding().GetBytes(jsonContent);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(request.error);
            }
            else
            {
                string aiResult = request.downloadHandler.text;
                // Only a body that starts with { and ends with } is parsed. An empty or other body
                // is logged, and the call still ends below.
                if (!string.IsNullOrEmpty(aiResult) && aiResult.StartsWith('{') && aiResult.EndsWith('}'))
                {
                    SimpleJSON.JSONNode jsonNode = SimpleJSON.JSONNode.Parse(aiResult);
                    ParseResult(jsonNode);
                }
                else
                {
                    Debug.LogError("没有搜到完整的回答信息");
                }
            }
            EndTransData();
            request.Dispose();
        }

        void ParseResult(SimpleJSON.JSONNode resultNode)
        {
            Debug.Log("resultNode:" + resultNode.ToString());
            if (resultNode.HasKey("choices"))
            {
                SimpleJSON.JSONArray choices = resultNode["choices"].AsArray;
                for (int i = 0; i < choices.Count; i++)
                {
                    if (choices[i].HasKey("message") && choices[i]["message"].HasKey("content"))
                    {
                        // Each choice with message.content overwrites result, so after the loop
                        // result holds the last such choice.
                        result = choices[i]["message"]["content"].Value;
                        if (!string.IsNullOrEmpty(result) && !haveResultData)
                        {
                            haveResultData = true;
                        }
                        // The event is driven only while drivenByLastDatum is false. The flag that
                        // DriveEventWithString writes back decides whether a later choice drives
                        // it again.
                        if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                        {
                            DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                        }
                    }
                }
            }
        }


        protected override void Update()
        {
            base.Update();
            if (isTestMode)
            {
                // Example: a start at t=5 fires on the first frame at t≥7. It repeats on later
                // frames only while the written-back flag stays false.
                if (Time.time - startTestTime >= testTimeDuration && !drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                {
                    DriveEventWithString(drivingEventByLastDatum, "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行", out drivenByLastDatum);
                }
            }
        }


        public override void EndTransData()
        {
            // Also callable from outside to cancel a request; it stops the coroutine and calls
            // Reset.
            base.EndTransData();
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            Reset();
        }
    }
}
