/*
 * Sends a prompt to an agent streaming endpoint and passes the answer out while it arrives. It
 * keeps the returned session_id, so the next prompt continues the same session. StartTransData
 * builds a KeyInAliAgent body and starts GetStreamingData, which re-reads the download buffer
 * every frame and hands it to HandleStreamingResponse. That method uses each numbered packet once,
 * in order, and appends its text to result and resultPart. OnUpdateDrivingEvent sends these
 * strings to the streaming events, and the last-datum event gets the full answer when a stop
 * arrives or the download ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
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
    public class WmhQStringToAStringStreamByAliAgent : WormHoleBase, ISetAIAuth
    {
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、model为必填项")]
        [SerializeField]
        private string url = "";
        [SerializeField]
        private string apiKey = "";
        [SerializeField]
        private string model = "";
        /// <summary>
        /// Value sent as the X-DashScope-SSE header; it can be changed in the Inspector.
        /// </summary>
        [SerializeField]
        private string x_DashScope_SSE = "enable";

        /// <summary>
        /// Text from the latest parse; HandleStreamingResponse empties it at the start of every
        /// call.
        /// </summary>
        protected string resultPart = "";
        /// <summary>
        /// Id of the next packet to use. Packets are numbered from 1, and this is reset to 1 at
        /// each start.
        /// </summary>
        private int focusPartID = 1;
        /// <summary>
        /// Taken from the latest used packet that carries one and sent with the next prompt.
        /// EndTransData does not clear it.
        /// </summary>
        private string session_id;
        private string memory_id;

        protected string result = "";

        [Header("【方法参数必须是String】虫洞转换传输的数据自始至终都驱动的事件，流式字符串累加后的结果驱动")]
        public UnityEvent drivingEventAllways;
        [Header("【方法参数必须是String】虫洞转换传输的数据的流式分包增量字符串驱动的事件")]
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

            // This class loads a config resource of its own. A missing or empty asset keeps the
            // Inspector values.
            TextAsset configJson = Resources.Load<TextAsset>("WmhQuestionToAnswerStreamByAliAgentCfg");
            if (configJson == null || configJson.text == "")
            {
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
            return "WmhQStringToAStringStreamByAliAgent";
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

            // If any of the three settings is empty, test mode starts; no request is made and the
            // lock is not taken.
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
            // resultPart is not cleared here; HandleStreamingResponse empties it on the first
            // poll.
            result = "";
            OnStartTransData();
            // The stored session_id links this prompt to the previous answer; the constructor does
            // not copy an empty one.
            string jsonContent = JsonUtility.ToJson(new KeyInAliAgent(content, session_id, memory_id, true));
            Debug.Log("jsonContent:" + jsonContent);

            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            focusPartID = 1;
            mainCoroutine = StartCoroutine(GetStreamingData(url, jsonContent, apiKey));

            LockIn();
        }


        IEnumerator GetStreamingData(string url, string jsonContent, string apiKey)
        {
            //连接url，url有可能因为某些原因变为重定向链接。http协议升级（如http协议重定向到https协议），网站更换地址等
            System.Uri uri = new System.Uri(url);
            url = uri.ToString();
            using UnityWebRequest request = new UnityWebRequest(url, "POST");

            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonContent);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Authorization", "Bearer " + apiKey);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("X-DashScope-SSE", x_DashScope_SSE);

            // Not awaited: the loop reads the buffer once per frame while it is still filling.
            request.SendWebRequest();

            while (true)
            {
                string response = request.downloadHandler.text;
                // Parsing comes before the error and completion checks, so text that arrived
                // before either of them is still counted.
                if (!HandleStreamingResponse(response))
                {
                    OnUpdateDrivingEvent();
                    if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                        DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                    break;
                }

                if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(request.error);
                    break;
                }

                // A finished download without a stop packet still drives the last-datum event.
                // OnUpdateDrivingEvent is not called on this path.
                if (request.downloadHandler.isDone)
                {
                    if (!drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                    {
                        DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                    }
                    break;
                }
                yield return null;
            }
            // The request is disposed before EndTransData stops the coroutine and resets the
            // wormhole.
            request.Dispose();
            EndTransData();
        }


        /// <summary>
        /// Blocks are split on the "\n\nid:" separator. The first block keeps its "id:" prefix and
        /// counts as packet 1; later ones begin with the bare number. Only the packet equal to
        /// focusPartID is used, so re-parsing the whole buffer never repeats text; the last block is
        /// used only once a line follows its data line, so a packet still arriving is read whole later.
        /// </summary>
        bool HandleStreamingResponse(string response)
        {
            // Cleared on every call, so it holds only the text of packets used in this call.
            resultPart = "";
            string[] parts = response.Split(new string[] { "\n\nid:" }, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (string part in parts)
            {
                string[] block = part.Split("\n");//拆块
                // A block with fewer than four lines has no data line at index 3 and is skipped.
                if (block.Length >= 4)
                {
                    int packId = 0;
                    if (block[0].StartsWith("id:"))
                    {
                        packId = 1;
                    }
                    else
                    {
                        if (!int.TryParse(block[0], out packId))
                        {
                            continue;
                        }
                    }
                    // Example: "id:1\na\nb\ndata:{..}\n\nid:2\nc\nd\ndata:{..}" splits into packet
                    // 1 and a last block "2\nc\nd\ndata:{..}" of exactly four lines. With
                    // focusPartID 1, packet 1 is used and the counter moves to 2, but packet 2
                    // waits until more text follows its data line. The counter moves inside the
                    // loop, so several packets in a row can be used in one call.
                    if (packId == focusPartID && (part != parts[parts.Length - 1] || block.Length > 4))
                    {
                        // Advanced before the data is read, so a packet without data: or without
                        // an output node is not looked at again.
                        focusPartID++;
                        string output = block[3];
                        if (output.StartsWith("data:"))
                        {
                            JSONNode json = JSON.Parse(output.Substring(5).Trim());//json解析
                            if (json.HasKey("output"))
                            {
                                JSONNode outputNode = json["output"];//获取output节点内容
                                if (outputNode.HasKey("session_id"))//保留session_id，用于实现流式情况下多论对话
                                {
                                    session_id = outputNode["session_id"].Value;
                                }
                                //最重要的一部分，获取文本内容
                                if (outputNode.HasKey("text"))
                                {
                                    string resultIn = outputNode["text"].Value;
                                    resultPart += resultIn;
                                    result += resultIn;
                                    haveResultData = true;
                                    haveDataIn = true;
                                }

                                //退出标志
                                if (outputNode.HasKey("finish_reason") && outputNode["finish_reason"].Value == "stop")
                                {
                                    // Returns false on stop; any text in the same packet has
                                    // already been added.
                                    return false;
                                }
                            }
                            else
                            {
                                Debug.Log("未包含output节点");
                            }
                        }
                        else
                        {
                            Debug.Log("非标准数据");
                        }
                    }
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
                // result is a growing prefix of the text; resultPart gets the characters added since
                // the last frame.
                int shownLength = Math.Min(Mathf.RoundToInt(Time.time - startTestTime) * 10, testResultInput.Length);
                resultPart += testResultInput.Substring(result.Length, shownLength - result.Length);
                result = testResultInput.Substring(0, shownLength);
                // After testTimeDuration seconds the last-datum event gets the full fixed text,
                // provided its flag allows.
                if (Time.time - startTestTime >= testTimeDuration && !drivenByLastDatum && haveResultData && drivingEventByLastDatum != null)
                {
                    DriveEventWithString(drivingEventByLastDatum, "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行", out drivenByLastDatum);
                }
            }
        }


        protected override void OnUpdateDrivingEvent()
        {
            // An empty result is only logged; the part event below is still checked.
            if (string.IsNullOrEmpty(result))
            {
                Debug.Log("Result Is Null:");
            }
            else
            {
                // drivenByLastDatum is not involved; the driven flag is discarded, so a listener's
                // EndTransData is not undone here.
                DriveEventWithString(drivingEventAllways, result, out _);
            }
            // Cleared after driving, so each piece of text goes out once.
            if (!string.IsNullOrEmpty(resultPart))
            {
                DriveEventWithString(drivingEventAllwaysByStreamStringPart, resultPart, out _);
                resultPart = "";
            }
        }

        public override void EndTransData()
        {
            // Called at the end of GetStreamingData and from outside to stop a request. It keeps
            // resultPart and session_id.
            base.EndTransData();
            if (mainCoroutine != null)
            {
                StopCoroutine(mainCoroutine);
            }
            result = "";
            Reset();
        }
    }
}
