/*
 * Turns text into speech through a WebSocket speech-synthesis service, plays the audio as it
 * streams in and passes the AudioClip to a UnityEvent. Settings come from serialized fields or
 * from a JSON string through SetAuthInfo, which OnLoadConfig feeds from a Resources asset.
 * Initialize builds the request headers and prepares the WebsocketDataPort. StartTransData either
 * enters a test mode that plays a bundled clip when any required setting is empty, or clears
 * earlier state, starts SendRunTaskInstruction and locks. After the run-task JSON is sent,
 * ReceiveResult treats JSON frames as events and other frames as 16-bit audio, which
 * HandleAudioData queues and ProcessAudioStream writes into a clip until the stream runs dry, then
 * optionally saves a WAV file and ends the transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;


namespace Wormhole
{
    //语音合成-非流式调用方法：https://help.aliyun.com/zh/model-studio/developer-reference/cosyvoice-speech-synthesis-non-streaming-call?spm=a2c4g.11186623.0.i22
    //语音合成-流式调用方法：https://help.aliyun.com/zh/model-studio/developer-reference/cosyvoice-speech-synthesis-streaming-call?spm=a2c4g.11186623.0.i15
    //实时语音合成：https://help.aliyun.com/zh/model-studio/developer-reference/real-time-speech-synthesis?spm=a2c4g.11186623.0.i20
    [RequireComponent(typeof(WebsocketDataPort))]
    public class WmhStringToSoundByAli : WormHoleBase, ISetAIAuth
    {
        /// <summary>
        /// Found or added in Initialize; StartTransData, the coroutines and ResetEvent use it
        /// directly.
        /// </summary>
        private WebsocketDataPort dataPort;


        /*      虫洞变量获取相关      */

        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、workspace、model为必填项")]
        [SerializeField] //url是不带参数的
        private string url = "";
        [SerializeField]
        private string apiKey = "";
        [SerializeField]
        private string workspace = "";
        [SerializeField]
        private string model = "";
        [SerializeField]
        private string userAgent = "";
        [SerializeField]
        private string dataInspection = "enable";//内容安全，默认开启
        [SerializeField]
        private AliCosyVoice voice;
        private Dictionary<string, string> headerValueDic;
        /// <summary>
        /// Requests ask for this rate, and the clip and the WAV file are built at it, so incoming
        /// audio is read as 22050 Hz mono 16-bit.
        /// </summary>
        private const int sampleRate = 22050;
        private const int channels = 1;
        private const int bitsPerSample = 16;//默认16，S16表示16bit
        private const int chunkSize = 4096;
        /// <summary>
        /// ProcessAudioStream uses this as the number of consecutive empty polls, one per frame,
        /// that end playback.
        /// </summary>
        private const int updatingCountPerSecond = 10;
        /// <summary>
        /// Clip length in seconds; StartTransData sets it from the text length before each request.
        /// </summary>
        private int audioLengthSec = 120;//语音录制间隔，此处录制最长两分钟
        /// <summary>
        /// Raw received bytes kept whole for the WAV file, while floatSampleList is the playback
        /// queue that ProcessAudioStream drains.
        /// </summary>
        private List<byte> bytesList = new List<byte>();
        private List<float> floatSampleList = new List<float>();
        private bool taskstarted = false;


        /*      播放及录制变量获取相关      */
        [Header("用于播放文本转出来的声音")]
        public AudioSource playingAudioSource;

        /// <summary>
        /// 从TTS中获取到的clip
        /// </summary>
        private AudioClip clip;

        [Header("标记该实时录制语音是否录制保存")]
        public bool voiceRecord = false;
        /// <summary>
        /// 保存录制文件的文件夹名称
        /// </summary>
        private const string dirNameForRecordingFile = "TFWormholeRealVoice";


        /*      Unity事件相关      */
        #region
        [Header("虫洞转换传输第一帧数据到的时候触发事件")]
        public UnityEvent drivingEventByFirstDatum;
        [Header("【方法参数必须是AudioClip】虫洞转换传输的数据自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;
        #endregion



        /*      测试模式变量       */
        /// <summary>
        /// 该虫洞是否是测试模式，测试模式下不会发送任何请求，只会在传送的时候播放声音，方便测试
        /// </summary>
        private bool isTestMode;

        private float testTimeDuration = 2f;
        private float startTestTime;

        private Coroutine coroutine;
        private Coroutine receiveBytesCoroutine;
        private Coroutine audioCoroutine;

        #region
        /// <summary>
        /// 读取全局配置数据，重写该方法将自动调用
        /// </summary>
        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            // A missing or empty asset leaves the serialized values as they are.
            TextAsset res = Resources.Load<TextAsset>("WmhTextToSoundByAliCfg");
            if (res == null || res.text == "")
            {
                return;
            }
            SetAuthInfo(res.text);
        }

        public void SetAuthInfo(string authJsonString)
        {
            //读取全局配置数据
            JSONNode cfgJsonNode = JSON.Parse(authJsonString);
            // Only keys present in the JSON overwrite fields. apiKey, workspace, userAgent and
            // dataInspection reach requests only when Initialize next builds headerValueDic; url
            // and model are read at request time.
            if (cfgJsonNode.HasKey("url"))
            {
                url = cfgJsonNode["url"].Value;
            }
            if (cfgJsonNode.HasKey("apiKey"))
            {
                apiKey = cfgJsonNode["apiKey"].Value;
            }
            if (cfgJsonNode.HasKey("workspace"))
            {
                workspace = cfgJsonNode["workspace"].Value;
            }
            if (cfgJsonNode.HasKey("model"))
            {
                model = cfgJsonNode["model"].Value;
            }
            if (cfgJsonNode.HasKey("userAgent"))
            {
                userAgent = cfgJsonNode["userAgent"].Value;
            }
            if (cfgJsonNode.HasKey("dataInspection"))
            {
                dataInspection = cfgJsonNode["dataInspection"].Value;
            }
            Debug.Log("WmhTextToSoundByAli配置文件加载完毕.");
        }

        public string GetAIType()
        {
            return "WmhStringToSoundByAli";
        }
        public override void Initialize()
        {
            base.Initialize();
            //初始化播放器
            if (playingAudioSource == null)
            {
                playingAudioSource = gameObject.AddComponent<AudioSource>();
            }
            playingAudioSource.mute = false;
            //添加文件夹
            if (voiceRecord)
            {
                DirectoryInfo root = new DirectoryInfo(Path.Combine(Application.persistentDataPath, dirNameForRecordingFile));
                if (!root.Exists)
                {
                    root.Create();
                }
            }
            if (dataPort == null)
            {
                dataPort = gameObject.GetComponent<WebsocketDataPort>();
            }
            if (dataPort == null)
            {
                dataPort = gameObject.AddComponent<WebsocketDataPort>();
            }
            // Rebuilt on every Initialize. The authorization and data-inspection headers are
            // always added; user-agent and workspace are added only when set.
            headerValueDic = new Dictionary<string, string>();
            headerValueDic.Add("Authorization", "bearer " + apiKey);
            if (!string.IsNullOrEmpty(userAgent)) { headerValueDic.Add("user-agent", userAgent); }
            if (!string.IsNullOrEmpty(workspace)) { headerValueDic.Add("X-DashScope-WorkSpace", workspace); }
            headerValueDic.Add("X-DashScope-DataInspection", dataInspection);
            // With no url the port stays uninitialised, and StartTransData then runs in test mode.
            if (!string.IsNullOrEmpty(url))
            {
                dataPort.InitializePort(url, headerValueDic);
            }
        }

        public void StartTransData(string _content)
        {
            if (lockIn)
            {
                Debug.Log($"数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            if (string.IsNullOrEmpty(_content))
            {
                Debug.Log($"转换传送的数据不能为空");
                return;
            }
            //测试模式
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(workspace) || string.IsNullOrEmpty(model))
            {
                Debug.Log($"URL、apiKey、workspace中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                clip = Resources.Load<AudioClip>("WmhTestModeTips");
                return;
                
            }

            // A real request ends an earlier test mode, whose Update would play and drive a null
            // clip.
            isTestMode = false;
            // Initialises the port again only when it is closed, for example after ResetEvent
            // closed it at the end of a previous request.
            if (dataPort != null && !dataPort.IsOpen  && !string.IsNullOrEmpty(url))
            {
                Debug.Log($"初始化数据站");
                dataPort.InitializePort(url, headerValueDic);
            }
            // Stopping earlier coroutines and clearing the port keeps a previous request from
            // writing into the buffers cleared below.
            dataPort.ClearTask();
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            if (receiveBytesCoroutine != null)
            {
                StopCoroutine(receiveBytesCoroutine);
            }
            if (audioCoroutine != null)
            {
                StopCoroutine(audioCoroutine);
            }
            OnStartTransData();
            // Example: a 50-character text gives 25 s, a clip of 22050 × 25 = 551250 samples; text
            // shorter than two characters still gets 1 s.
            audioLengthSec = Mathf.Max(1, _content.Length / 2);//差不多一个字2个字节
            bytesList.Clear();
            floatSampleList.Clear();
            // Clearing the clip matters because HandleAudioData only starts playback while the
            // clip is null.
            playingAudioSource.Stop();
            playingAudioSource.clip = null;
            clip = null;
            Debug.Log($"转语音的文本内容：{_content}");
            coroutine = StartCoroutine(SendRunTaskInstruction(_content));
            // The lock is released through EndTransData, which the timeout, a send failure, a
            // failed event and the end of playback all reach.
            LockIn();
        }
        #endregion

        #region

        IEnumerator SendRunTaskInstruction(string text)
        {
            float waitStartTime = Time.time;
            // Gives up after about 10 s and ends the transfer, which frees the lock.
            while (!dataPort.IsOpen)
            {
                yield return 0;
                if (Time.time - waitStartTime > 10f)
                {
                    Debug.LogError("等待超时");
                    EndTransData();
                    yield break;
                }
            }
            string json = CreateRunTaskInstruction(text);//修改传入的文本内容
            // Receiving starts only in the done callback, after the run-task instruction has been
            // sent.
            StartCoroutine(dataPort.SendText(json,
            doneAction: (string str) =>
            {
                Debug.Log("启动指令发送成功." + str);

                ReceiveResult();
            },
            failedAction: (string str) =>
            {
                Debug.LogError("Error sending run-task instruction: " + str);
                EndTransData();
            }));
        }

        // 接收结果
        private void ReceiveResult()
        {
            Debug.Log($"StartCoroutine(dataPort.ReceiveBytes");
            // Kept in receiveBytesCoroutine so StartTransData and ResetEvent can stop it.
            receiveBytesCoroutine = StartCoroutine(dataPort.ReceiveBytes(
            doneAction: (byte[] _bytes) =>
            {
                //要区分音频流是谁的数据
                string jsonString = System.Text.Encoding.UTF8.GetString(_bytes, 0, _bytes.Length);
                // A frame counts as a JSON event only when its UTF-8 text starts with '{' and ends
                // with '}'; any other frame is handled as raw PCM audio.
                if (jsonString.StartsWith("{") && jsonString.EndsWith("}"))
                {
                    Debug.Log("Received: " + jsonString);
                    var message = JSON.Parse(jsonString);
                    if (message.HasKey("header") && message["header"].HasKey("event"))
                    {
                        switch (message["header"]["event"].Value)
                        {
                            case "task-started":
                                Debug.Log("任务启动成功，即将开始接收音频流");
                                taskstarted = true;
                                break;
                            case "task-finished":
                                //task-finished事件：任务完成
                                //任务将在服务端生成完当前全部文本的音频后返回。
                                //文本的音频生成完成后认为本次任务已经结束，服务端将关闭本次TCP连接。
                                //传回这个相当于传送了空白流，客户端可以在这时关闭文件和TCP连接，关闭播放器等
                                // The audio may still be playing: ProcessAudioStream saves it and
                                // resets once it has played.
                                break;
                            case "result-generated":
                                ParseResult(message["payload"]);
                                break;
                            // Every unrecognised event name, not only a failure, is handled as a
                            // failure, resets and ends the transfer.
                            default:
                                {
                                    Debug.Log("task-failed事件：任务失败");
                                    ResetEvent();
                                    EndTransData();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        Debug.Log("没有header，启动失败");
                    }
                }
                else
                {
                    HandleAudioData(_bytes);
                }
            },
            failedAction: (string str) =>
            {
            },
            loop: true,
            chunkSize: chunkSize
            ));
        }

        private void HandleAudioData(byte[] audioData)
        {
            //在此处理接收到的音频数据
            bytesList.AddRange(audioData);
            //AudioClip渲染回放
            floatSampleList.AddRange(ConvertBytesToFloats(audioData, bitsPerSample));
            if (playingAudioSource != null)
            {
                //已有clip在播放时不再重新开始
                //clip在ProcessAudioStream启动时立即赋值，AudioSource的clip要到它第一次yield之后
                if (clip == null)
                {
                    //第一帧数据
                    if (!drivenByFirstDatum && drivingEventByFirstDatum != null)
                    {
                        DriveEvent(drivingEventByFirstDatum, out drivenByFirstDatum);
                    }
                    // StartCoroutine runs ProcessAudioStream up to its first yield at once, so
                    // clip is set before the next chunk arrives, and one player coroutine starts
                    // per request.
                    audioCoroutine = StartCoroutine(ProcessAudioStream());
                }
            }
        }

        /// <summary>
        ///播放音频流，这里的思想是将接收到的流实时存放到clip中播放
        /// </summary>
        /// <returns></returns>
        IEnumerator ProcessAudioStream()
        {
            int emptyPollCount = 0;
            float preTime = Time.time;
            int floatCount;//当前帧生成了多少个float
            int sampleOffset = 0;//setdata偏移量
            // Sized from audioLengthSec, e.g. 25 s gives 551250 samples at 22050 Hz.
            clip = AudioClip.Create("ResultClip", sampleRate * audioLengthSec, channels, sampleRate, false);
            yield return new WaitForSeconds(0f);
            Debug.Log($"floatSampleList.Count:{floatSampleList.Count}");
            //播放
            playingAudioSource.clip = clip;
            //驱动事件
            if (drivingEventAllways != null)
            {
                DriveEventWithAudioClip(drivingEventAllways, clip, out _);
            }
            playingAudioSource.Play();
            // Ends when transferring stops or after updatingCountPerSecond (ten) consecutive polls
            // find the queue empty; any new sample resets that count.
            while (transferring && emptyPollCount < updatingCountPerSecond)
            {
                //数据缓存在floatSampleList中,以下直接出来
                if (floatSampleList.Count > 0)
                {
                    // Writes up to sampleRate / 10 = 2205 queued samples at sampleOffset, then
                    // advances by the samples real time has consumed. A 0.02 s gap gives 441, so
                    // the offset moves 441, 441 samples leave the queue, and the next write
                    // overlaps the tail of this one.
                    clip.SetData(floatSampleList.GetRange(0, Mathf.Min(sampleRate / 10, floatSampleList.Count)).ToArray(), sampleOffset);
                    //上一帧到下一帧中间应该要处理多少数据呢，利用真实帧间隔时间与数据采样频率就能计算
                    floatCount = Mathf.RoundToInt((Time.time - preTime) * sampleRate);
                    sampleOffset += floatCount;
                    floatSampleList.RemoveRange(0, Mathf.Min(floatCount, floatSampleList.Count));
                    preTime = Time.time;
                    emptyPollCount = 0;
                }
                else
                {
                    emptyPollCount++;
                }
                yield return new WaitForSeconds(0f);
            }
            // Saved only after the loop ends, named by local time to the second, in the folder
            // Initialize creates under persistentDataPath when voiceRecord is set.
            if (voiceRecord)//保存成文件
            {
                SoundUtility.SaveWav(
                 Path.Combine(Application.persistentDataPath, dirNameForRecordingFile, $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.wav")
                 , bytesList.ToArray(), sampleRate, channels, bitsPerSample);
                bytesList.Clear();
            }
            Debug.Log($"音频结束，重置虫洞");
            // ResetEvent stops playback and closes the port before EndTransData resets, so the
            // next StartTransData initialises the port again.
            ResetEvent();
            EndTransData();
        }

        /// <summary>
        /// 解析结果
        /// </summary>
        /// <param name="resultNode"></param>
        private void ParseResult(JSONNode resultNode)
        {
        }

        #endregion
        protected override void Update()
        {
            base.Update();
            //测试模式
            if (isTestMode) 
            {
                // In test mode the clip is played and sent on the first Update where the source
                // has no clip; the source keeps the clip afterwards, so it is not replayed each
                // frame.
                if (playingAudioSource != null && playingAudioSource.clip == null) 
                {
                    playingAudioSource.clip = clip;
                    playingAudioSource.Play();
                    if (drivingEventAllways != null)
                    {
                        DriveEventWithAudioClip(drivingEventAllways, clip, out _);
                    }
                }
            }
        }

        public override void EndTransData()
        {
            base.EndTransData();
            Reset();
        }

        public override void Reset()
        {
            base.Reset();
        }
        private void ResetEvent()
        {
            // Dropping the clip lets HandleAudioData start a new player for the next request.
            playingAudioSource.Stop();
            playingAudioSource.clip = null;
            clip = null;
            if (dataPort != null)
            {
                dataPort.ClosePort();
            }
            dataPort.ClearTask();
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            if (receiveBytesCoroutine != null)
            {
                StopCoroutine(receiveBytesCoroutine);
            }
            if (audioCoroutine != null)
            {
                StopCoroutine(audioCoroutine);
            }
        }
        /// <summary>
        /// 创建启动任务指令
        /// </summary>
        /// <returns></returns>
        private string CreateRunTaskInstruction(string text)
        {
            //指令
            RunTaskInstructionForTTS taskInstruction = new RunTaskInstructionForTTS(model, "", "out");
            taskInstruction.payload.input.text = text;
            taskInstruction.payload.parameters.sample_rate = sampleRate;
            //获取配音声线
            taskInstruction.payload.parameters.voice = voice.ToString();
            //参考https://help.aliyun.com/zh/model-studio/user-guide/language-selection-on-the-server
            //CosyVoice V1版本：cosyvoice-v1
            //CosyVoice V2版本：cosyvoice-v2
            taskInstruction.payload.model = GeneralUtility.GetModelViaVoice(voice);
            //序列化
            string jsonString = JsonUtility.ToJson(taskInstruction);
            Debug.Log($"jsonString:{jsonString}");
            return jsonString;
        }


        /// <summary>
        /// Convert an array of floats to a byte array.
        /// </summary>
        /// <param name="audioData">The array of floats representing the audio data.</param>
        /// <param name="bitsPerSample">The number of bits per sample (e.g., 16 for 16-bit audio).</param>
        /// <returns>A byte array containing the converted audio data.</returns>
        private byte[] ConvertFloatArrayToByteArray(float[] audioData, int bitsPerSample)
        {
            // Each sample is scaled by 32767 and written as two little-endian bytes: 0.5 becomes
            // 16383, stored as 0xFF then 0x3F.
            byte[] byteArray = new byte[audioData.Length * (bitsPerSample / 8)];

            int byteIndex = 0;
            for (int i = 0; i < audioData.Length; i++)
            {
                // Convert the normalized sample value to a signed integer of the specified bit depth
                short intSample = (short)(audioData[i] * short.MaxValue);

                // Store the integer sample in the byte array (little-endian format)
                byteArray[byteIndex] = (byte)(intSample & 0xFF);         // lower byte
                byteArray[byteIndex + 1] = (byte)((intSample >> 8) & 0xFF); // higher byte
                byteIndex += 2;
            }

            return byteArray;
        }

        /// <summary>
        /// 字节数组转平滑浮点数组
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="bitsPerSample"></param>
        /// <returns></returns>
        private float[] ConvertBytesToFloats(byte[] bytes, int bitsPerSample = 16)
        {
            // An odd trailing byte is dropped: 5 bytes give 2 samples.
            float[] floatArray = new float[bytes.Length / (bitsPerSample / 8)];

            for (int i = 0; i < floatArray.Length; i++)
            {
                // Little-endian 16-bit: bytes 0x00, 0x40 form 16384, which becomes about 0.50005;
                // bytes 0x00, 0x80 form -32768, slightly below -1.
                floatArray[i] = ((short)((bytes[i * 2] | bytes[i * 2 + 1] << 8) & 0xFFFF)) / ((float)short.MaxValue);
            }
            return floatArray;
        }

        private void OnDisable()
        {
            // Passing null addresses the default microphone device, so a recording on it stops
            // when the component is disabled.
            if (Microphone.IsRecording(null))
            {
                Microphone.End(null);
            }
        }
    }
}
