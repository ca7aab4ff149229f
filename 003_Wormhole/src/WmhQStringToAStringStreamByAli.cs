/*
 * Sends one question to a chat completion endpoint with streaming on and passes the answer out
 * while it arrives. StartTransData builds a one-message streaming body and starts
 * GetStreamingData, which polls the growing download buffer and hands it to
 * HandleStreamingResponse. That method parses only lines not yet read and appends each delta to
 * result (the whole answer so far) and to resultPart (text not yet sent). OnUpdateDrivingEvent
 * sends these two strings to the streaming events, and at the end the last-datum event receives
 * the full answer. EndTransData during a transfer only clears the transferring flag; the coroutine
 * then finishes and calls ResetEvent.
 */
using System;
using System.Collections;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace Wormhole
{
    /// <summary>
    /// 字符串传入Ali，Ali返回的字符串
    /// </summary>
    public class WmhQStringToAStringStreamByAli : WormHoleBase, ISetAIAuth
    {
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项")]
        [SerializeField]
        private string url = "";
        [SerializeField]
        private string apiKey = "";
        [SerializeField]
        private string model = "";

        /// <summary>
        /// The whole answer so far; cleared at each start and by ResetEvent.
        /// </summary>
        protected string result = "";
        /// <summary>
        /// Text added since the part event last fired; OnUpdateDrivingEvent empties it after
        /// driving.
        /// </summary>
        protected string resultPart = "";
        private int focusPartID = 1;

        /// <summary>
        /// With 0 both streaming events fire every frame; otherwise at most once per interval, and
        /// once more, whatever the interval, when the answer ends.
        /// </summary>
        [Header("drivingEventAllways事件驱动的秒计间隔，为0则是每帧都驱动")]
        public float intervalOfDrivingEventAllways = 0;
        /// <summary>
        /// Time of the last interval-based drive, compared against intervalOfDrivingEventAllways.
        /// </summary>
        private float preDrivingTime;
        [Header("【方法参数必须是String】AI回答流字符累加后自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;
        [Header("【方法参数必须是String】AI回答流字符增量驱动的事件")]
        public UnityEvent drivingEventAllwaysByStreamStringPart;
        [Header("【方法参数必须是String】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        private bool isTestMode = false;
        private float startTestTime;
        private float testTimeDuration = 2;


        private Coroutine mainCoroutine = null;

        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();

            // This is the same resource name that WmhQStringToAStringByAli loads. A missing or
            // empty asset keeps the Inspector values.
            TextAsset configJson = Resources.Load<TextAsset>("WmhQuestionToAnswerStreamByAliCfg");
            if (configJson == null || configJson.text == "")
            {
                Debug.Log("无需外部配置文件");
                return;
            }
            SetAuthInfo(configJson.text);
        }


        public void SetAuthInfo(string authJsonString)
        {
            SimpleJSON.JSONNode Authnode = SimpleJSON.JSONNode.Parse(authJsonString);

            // Only keys present in the JSON overwrite a setting.
            if (Authnode.HasKey("url"))
                url = Authnode["url"].Value;
            if (Authnode.HasKey("apiKey"))
                apiKey = Authnode["apiKey"].Value;
            if (Authnode.HasKey("model"))
                model = Authnode["model"].Value;

            Debug.Log("WmhQuestionToAnswerStreamByAli配置文件加载完毕.");
        }


        public string GetAIType()
        {
            return "WmhQStringToAStringStreamByAli";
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

            // Test mode clears both texts so that Update can rebuild them from the fixed text. No
            // request is made and the lock is not taken.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、AI模型名称（model)中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                result = "";
                resultPart = "";
                return;
            }


            // A real request ends test mode and starts without its text.
            isTestMode = false;
            result = "";
            resultPart = "";
            OnStartTransData();
            // The last constructor argument asks for a streamed reply.
            string jsonContent = JsonUtility.ToJson(new KeyInAli(model, new string[] { content }, new string[] { "user" }, true));
            Debug.Log("jsonContent:" + jsonContent);

            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            // Reset before the new coroutine reads its first buffer, because each request's buffer
            // starts again at its own first line.
            focusPartID = 1;
            mainCoroutine = StartCoroutine(GetStreamingData(url, jsonContent, apiKey));

            LockIn();
        }

        IEnumerator GetStreamingData(string url, string jsonContent, string apiKey)
        {
            //连接url，url有可能因为某些原因变为重定向链接。http协议升级（如http协议重定向到https协议），网站更换地址等
            System.Uri uri = new Uri(url);
            // The URL has already gone through the Uri constructor, which throws on a malformed
            // string, so a bad setting fails before any request is built.
            url = uri.ToString();

            using UnityWebRequest request = new UnityWebRequest(url, "POST");
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonContent);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("X-DashScope-SSE", "enable");

            // Not awaited: the loop below reads the buffer while it is still filling.
            request.SendWebRequest();
            // Set here so that EndTransData can tell a live transfer from an idle one.
            transferring = true;
            while (true)
            {

                string response = request.downloadHandler.text;

                // An empty buffer waits one frame and then still runs the checks below.
                if (string.IsNullOrEmpty(response))
                {
                    yield return null;
                }


                //当不分块数据接收方，接收数据的线程（主线程）停止接收数据时，数据流通道并不会自动关闭，所以无法触发接收方Stream的结束标志，不会认为接收数据结束，不会释放资源，进入假死状态（显示仍旧在接收数据）。
                //解决方法有二：1.接收数据的线程（主线程）停止接收数据后将发送方数据流通道关闭。2.数据分块传输，每一块数据都带有一个数据流结束表示符记号
                //我这儿是1方法，只要记住断开数据传输通道连接时，释放数据处理器资源即可
                if (!transferring)
                {
                    // Reached after EndTransData cleared transferring mid-stream. The text
                    // gathered so far goes to the streaming events, and to the last-datum event if
                    // its flag allows.
                    Debug.Log("transferring停止");
                    OnUpdateDrivingEvent();
                    if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                    {
                        DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                    }
                    break;
                }

                // Network or HTTP errors end the loop without driving any event.
                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(request.error);
                    break;
                }

                // When the download is complete, the whole buffer is parsed one last time, so
                // whole lines that arrived since the last poll are still read.
                if (request.downloadHandler.isDone)
                {
                    Debug.Log("流数据传输完毕");
                    HandleStreamingResponse(response);
                    transferring = false;
                    OnUpdateDrivingEvent();
                    if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                    {
                        DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                    }
                    break;
                }

                // A stop finish_reason ends the answer even while the connection is still open.
                if (!HandleStreamingResponse(response))
                {
                    Debug.Log("流式答案接收结束，result=" + result);
                    transferring = false;
                    OnUpdateDrivingEvent();
                    if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                    {
                        DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                    }
                    break;
                }
                // Half-second polling. Each pass re-reads the whole buffer, and focusPartID keeps
                // earlier lines from being added twice.
                yield return new WaitForSeconds(0.5f);
            }

            Debug.Log("传送结束");
            transferring = false;
            // Aborting closes the connection in case the server is still sending after an early
            // stop.
            request.Abort();//强制关闭数据传输通道
            request.Dispose();
            // Clears both texts, stops the coroutine handle and calls Reset before the next
            // question.
            ResetEvent();
        }


        /// <summary>
        /// Returns false only when a stop finish_reason is seen. focusPartID passes every whole line
        /// read; a last line still arriving is left for the next poll.
        /// </summary>
        bool HandleStreamingResponse(string response)
        {
            Debug.Log("response:" + response);

            // Empty entries are dropped, so blank separator lines do not take up an index.
            // Example: "x\ndata:{A}\ndata:{B" with focusPartID 1 parses data:{A} and sets
            // focusPartID to 2. The unterminated data:{B is left for the next poll.
            string[] parts = response.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            for (int i = focusPartID; i < parts.Length; i++)
            {
                string part = parts[i];
                if (i == parts.Length - 1 && !response.EndsWith("\n"))
                {
                    break;
                }
                try
                {
                    if (part.Contains("data:"))
                    {
                        // Drops the first five characters, taking the line to start with data:.
                        JSONNode json = JSON.Parse(part.Substring(5).Trim());
                        if (json.HasKey("choices"))
                        {
                            JSONArray choices = json["choices"].AsArray;
                            for (int j = 0; j < choices.Count; j++)
                            {
                                if (choices[j].HasKey("delta") && choices[j]["delta"].HasKey("content"))
                                {
                                    string resultIn = choices[j]["delta"]["content"].Value;
                                    lock (this)
                                    {
                                        resultPart += resultIn;
                                    }
                                    // Both strings grow by the same delta. OnUpdateDrivingEvent
                                    // empties resultPart, while result is cleared only on reset.
                                    result += resultIn;
                                    haveResultData = true;
                                    haveDataIn = true;
                                }
                                if (choices[j].HasKey("finish_reason") && choices[j]["finish_reason"].Value == "stop")
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    // Advanced only after a line is handled, so a line that throws is not skipped.
                    focusPartID = i + 1;
                }
                catch (Exception e)
                {
                    // Breaking here leaves focusPartID on the failed line. That line is tried
                    // again at the next poll, and the lines after it wait behind it.
                    Debug.Log("解析出错:" + e.Message + "，忽略该包数据");
                    break;
                }

            }
            return true;
        }




        protected override void Update()
        {
            base.Update();
            if (isTestMode)
            {
                string testResultInput = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                // result is a growing prefix: about 10 characters per rounded second elapsed, e.g.
                // 1.6 s rounds to 2 and gives the first 20 characters, capped at the text length;
                // resultPart gets the characters added since the last frame.
                int shownLength = Math.Min(Mathf.RoundToInt(Time.time - startTestTime) * 10, testResultInput.Length);
                resultPart += testResultInput.Substring(result.Length, shownLength - result.Length);
                result = testResultInput.Substring(0, shownLength);
                // After testTimeDuration seconds the last-datum event gets the full text; for
                // example, a start at t=3 fires on the first frame at t≥5.
                if (Time.time - startTestTime >= testTimeDuration && !drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                {
                    DriveEventWithString(drivingEventByLastDatum, "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行", out drivenByLastDatum);
                }
            }
        }

        protected override void OnUpdateDrivingEvent()
        {
            if (intervalOfDrivingEventAllways > 0)
            {
                if (Time.time - preDrivingTime > intervalOfDrivingEventAllways || !transferring)
                {
                    bool isDriven = false;
                    if (drivingEventAllways != null && !string.IsNullOrEmpty(result))
                    {
                        DriveEventWithString(drivingEventAllways, result, out isDriven);
                    }

                    if (drivingEventAllwaysByStreamStringPart != null && !string.IsNullOrEmpty(resultPart))
                    {
                        DriveEventWithString(drivingEventAllwaysByStreamStringPart, resultPart, out isDriven);
                        // Cleared only after its event was offered the text, so each piece goes
                        // out once.
                        resultPart = "";
                    }

                    // Example: with interval 1 and a drive at t=10, the next drive waits for a
                    // call after t=11.
                    preDrivingTime = Time.time;
                }
            }
            else
            {
                bool isDriven = false;
                if (drivingEventAllways != null && !string.IsNullOrEmpty(result))
                {
                    DriveEventWithString(drivingEventAllways, result, out isDriven);
                }
                if (drivingEventAllwaysByStreamStringPart != null && !string.IsNullOrEmpty(resultPart))
                {
                    DriveEventWithString(drivingEventAllwaysByStreamStringPart, resultPart, out isDriven);
                    resultPart = "";
                }
            }
        }

        public override void EndTransData()
        {
            // During a transfer this only clears the flag and drops the unsent resultPart.
            // GetStreamingData sees the flag on its next poll, drives result to the final events
            // and calls ResetEvent.
            if (transferring)
            {
                transferring = false;
                resultPart = "";
                return;
            }

            // With no transfer running, the wormhole is ended and reset at once; ResetEvent calls
            // base.EndTransData again.
            base.EndTransData();
            ResetEvent();
        }


        void ResetEvent()
        {
            // ResetEvent is also called at the end of GetStreamingData, so it ends the base
            // transfer itself instead of relying on EndTransData.
            base.EndTransData();
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            mainCoroutine = null;
            result = "";
            resultPart = "";
            Reset();
        }
    }
}
