/*
 * Turns text into streamed speech: StartTransData collects text, and the SendRunTaskInstruction
 * coroutine sends it over a websocket as run-task first, then continue-task, then finish-task once
 * text stops. After the first send succeeds, ReceiveResult reads chunks, treating JSON messages as
 * task events and everything else as 16-bit PCM that HandleAudioData decodes into a float queue. A
 * streaming AudioClip pulls from that queue through OnAudioRead under bufferLock.
 * ProcessAudioStream ends the run with ResetEvent when playback stops or the queue stays empty.
 * Missing settings switch to a test mode in which Update plays a bundled clip instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    [RequireComponent(typeof(WebsocketDataPort))]
    public class WmhStringToSoundStreamByAliCosy : WormHoleBase,ISetAIAuth
    {
        /// <summary>
        /// Found on or added to this GameObject in Initialize, and every send and receive goes
        /// through it.
        /// </summary>
        private WebsocketDataPort dataPort;

        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、workspace、model为必填项")]
        [SerializeField]
        private string url = "";
        
        [SerializeField]
        private string apiKey = "";

        [SerializeField] private string workspace = "";

        [SerializeField] private string model = "";

        [SerializeField] private string userAgent = "";

        /// <summary>
        /// Sent as the X-DashScope-DataInspection header on every connection.
        /// </summary>
        [SerializeField] private string dataInspection = "enable";

        /// <summary>
        /// Its name becomes the voice parameter, and GeneralUtility.GetModelViaVoice picks the
        /// request model from it, overriding the model field.
        /// </summary>
        [SerializeField] private AliCosyVoice voice;

        /// <summary>
        /// Built once in Initialize from apiKey, userAgent, workspace and dataInspection, and
        /// reused whenever StartTransData reopens the port.
        /// </summary>
        private Dictionary<string,string> headerValueDic;
        
        /// <summary>
        /// Decoding, the playback clip and the saved WAV all use these values. 22050 equals the
        /// sample_rate that the run-task request asks for by default, with one channel of 16-bit
        /// samples.
        /// </summary>
        private const int sampleRate = 22050;
        private const int channels = 1;
        private const int bitsPerSample = 16;
        /// <summary>
        /// Chunk size handed to ReceiveBytes for each read.
        /// </summary>
        private const int chunkSize = 4096;
        private const int updatingCountPerSecond = 10;

        /// <summary>
        /// Taken from the first run-task header and reused by continue-task and finish-task.
        /// ResetEvent empties it, so the next run gets a new id.
        /// </summary>
        private string taskID;
        /// <summary>
        /// True from the first accepted text until EndTransData or ResetEvent, and the send loop
        /// runs only while it holds.
        /// </summary>
        private bool isTransfering;
        /// <summary>
        /// Set once the run-task send succeeds, before any audio arrives. From then on flushes use
        /// continue-task, and the one-second first-send shortcut stops.
        /// </summary>
        private bool haveReceivedData = false;

        /// <summary>
        /// Text not yet sent: StartTransData appends to it, the send loop removes what it sends,
        /// and a failed send puts its text back in front.
        /// </summary>
        private string textBuffer;
        /// <summary>
        /// Time of the last flush, measured against bufferDuration to pace sends.
        /// </summary>
        private float preSendTime;
        
        [Header("用于播放文本转出来的声音")]
        public AudioSource playingAudioSource;
        private AudioClip clip;
        [Header("标记该实时录制语音是否录制保存")]
        public bool voiceRecord;
        private string dirNameForRecordingFile = "TFWormholeStringToVoice";

        [Header("【无参数要求】虫洞转换传输第一帧数据到的时候触发事件")]
        public UnityEvent drivingEventByFirstDatum;
        
        [Header("【方法参数必须是AudioClip】虫洞转换传输的数据自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;
        
        /// <summary>
        /// Guards buffer, which AppendData fills and OnAudioRead drains whenever the streaming clip
        /// asks for samples.
        /// </summary>
        private object bufferLock = new object();
        private List<float> buffer = new List<float>();

        /// <summary>
        /// Seconds between text flushes. It also sets the idle limit before finish-task (twice
        /// this, 6) and the clip length (100 times this, 300 seconds).
        /// </summary>
        private float bufferDuration = 3f;

        /// <summary>
        /// Raw received audio bytes kept for the WAV file. ResetEvent leaves them in place, so a
        /// save after it still has the audio.
        /// </summary>
        private List<byte> bytesList = new List<byte>();

        private bool isTestMode;
        
        private Coroutine coroutine;
        private Coroutine receiveBytesCoroutine;
        private Coroutine audioCoroutine;

        /// <summary>
        /// Set by EndTransData, after which task-finished ends the run at once and the idle path
        /// sends no finish-task of its own.
        /// </summary>
        private bool interupt = false;
        /// <summary>
        /// Stops the idle path from sending finish-task again, and ResetEvent clears it.
        /// </summary>
        private bool hasSendFinishTask = false;
        
        /// <summary>
        /// A missing or empty config asset leaves the inspector values in place.
        /// </summary>
        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            
            TextAsset textAsset = Resources.Load<TextAsset>("WmhStringToSoundStreamByAliCosyCfg");
            if (textAsset == null || textAsset.text=="")
            {
                return;
            }
            
            SetAuthInfo(textAsset.text);
        }

        /// <summary>
        /// Only keys present in the JSON overwrite fields. The request headers are built in
        /// Initialize, so apiKey, workspace, userAgent and dataInspection set after it do not reach
        /// them until Initialize runs again.
        /// </summary>
        public void SetAuthInfo(string authJsonString)
        {
            JSONNode jsonNode = JSON.Parse(authJsonString);

            if (jsonNode.HasKey("url"))
            {
                this.url = jsonNode["url"].Value;
            }
            if (jsonNode.HasKey("apiKey"))
            {
                this.apiKey = jsonNode["apiKey"].Value;
            }
            if (jsonNode.HasKey("workspace"))
            {
                this.workspace = jsonNode["workspace"].Value;
            }
            if (jsonNode.HasKey("model"))
            {
                this.model = jsonNode["model"].Value;
            }
            if (jsonNode.HasKey("userAgent"))
            {
                this.userAgent = jsonNode["userAgent"].Value;
            }
            if (jsonNode.HasKey("dataInspection"))
            {
                this.dataInspection = jsonNode["dataInspection"].Value;
            }

            Debug.Log("WmhTextToSoundByAli配置文件加载完毕.");
        }

        public string GetAIType()
        {
            return "WmhStringToSoundByAli";
        }

        /// <summary>
        /// Ensures an AudioSource and a WebsocketDataPort exist, creates the recording folder when
        /// voiceRecord is set, and opens the port when url is known.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            
            if (playingAudioSource==null)
            {
                playingAudioSource = gameObject.AddComponent<AudioSource>();
            }
            playingAudioSource.mute = false;

            if (voiceRecord)
            {
                var directoryInfo =
                    new System.IO.DirectoryInfo(System.IO.Path.Combine(Application.persistentDataPath, dirNameForRecordingFile));
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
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

            headerValueDic = new Dictionary<string, string>();
            // apiKey is sent after a bearer prefix, and this entry is added even when apiKey is
            // empty.
            headerValueDic.Add("Authorization", "bearer "+apiKey);
            if (!String.IsNullOrEmpty(userAgent))
            {
                headerValueDic.Add("user-agent", userAgent);
            }
            if (!String.IsNullOrEmpty(workspace))
            {
                headerValueDic.Add("X-DashScope-WorkSpace", workspace);
            }
            headerValueDic.Add("X-DashScope-DataInspection", dataInspection);
            // Without a url the port stays closed, and StartTransData then takes the test-mode
            // path anyway.
            if (!string.IsNullOrEmpty(url))
            {
                dataPort.InitializePort(url,headerValueDic);
            }
        }

        /// <summary>
        /// Each call adds text to the current run, and only the call that starts a run clears old
        /// state and launches the send loop. While a run is live the entrance lock is ignored, so
        /// text can keep streaming in. When the entrance is locked and no run is live, input is
        /// dropped until Reset.
        /// </summary>
        public void StartTransData(string _content)
        {
            Debug.Log("传入数据");

            if (lockIn && !isTransfering)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            
            if (string.IsNullOrEmpty(_content))
            {
                Debug.Log("转换传送的数据不能为空");
                return;
            }
            
            // Any missing setting switches to test mode: the flags are set as if data had arrived,
            // Update then plays the bundled WmhTestModeTips clip once, and nothing is sent.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(workspace) || string.IsNullOrEmpty(model))
            {
                Debug.Log("URL、apiKey、workspace中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                clip = Resources.Load<AudioClip>("WmhTestModeTips");
                interupt = false;
                hasSendFinishTask = false;
                return;
            }

            // A real request ends an earlier test mode, whose Update would play and drive a null
            // clip.
            isTestMode = false;
            // Reopens a closed port, for example after ResetEvent closed it at the end of the last
            // run.
            if (dataPort != null)
            {
                if (!dataPort.IsOpen && !string.IsNullOrEmpty(url))
                {
                    Debug.Log("初始化数据站");
                    dataPort.InitializePort(url,headerValueDic);
                }
            }

            // Appended before the start check, so the first text goes into the run-task.
            textBuffer += _content;
            
            // First call of a run: stops old coroutines and playback, and empties the audio queue
            // and byte list before starting.
            if (!isTransfering)
            {
                if (dataPort!=null)
                {
                    dataPort.ClearTask();
                }
                
                if (coroutine!=null)
                {
                    StopCoroutine(coroutine);
                }
                if (receiveBytesCoroutine!=null)
                {
                    StopCoroutine(receiveBytesCoroutine);
                }
                if (audioCoroutine!=null)
                {
                    StopCoroutine(audioCoroutine);
                }

                OnStartTransData();
                bytesList.Clear();
                playingAudioSource.Stop();
                playingAudioSource.clip = null;
                clip = null;
                
                Debug.Log("要转语音的文本内容：" + _content);
                
                buffer.Clear();
                
                isTransfering = true;
                // Starts the pacing clock now, so the first flush waits about one second to gather
                // more text.
                preSendTime = Time.time;

                coroutine = StartCoroutine(SendRunTaskInstruction());
            }
            
            // Locked on every call; the check above still lets further text through while
            // isTransfering is true.
            LockIn();
        }

        IEnumerator SendRunTaskInstruction()
        {
            // Gives the socket up to 10 seconds to open; on timeout the transfer is reset, so
            // later text starts a new one.
            var waitStartTime = Time.time;
            while (!dataPort.IsOpen)
            {
                yield return 0;
                if (Time.time - waitStartTime > 10f)
                {
                    Debug.LogError("等待超时");
                    ResetEvent();
                    yield break;
                }
            }
            
            // maxTimeOfNoTextBuffer is (int)(3 * 2) = 6 seconds of empty buffer before
            // finish-task.
            var timeOfNoTextBuffer = 0f;
            var maxTimeOfNoTextBuffer = (int)(bufferDuration*2);
            while (isTransfering)
            {
                // A flush is due 3 seconds after the last one, or 1 second after it while no
                // run-task has succeeded yet. Example: text at t=0 gives run-task near t=1; after
                // it succeeds, more text goes out near t=4, t=7 and so on.
                if ((Time.time - preSendTime) > bufferDuration || (!haveReceivedData && (Time.time - preSendTime) > 1f))
                {

                    if (textBuffer.Length > 0)
                    {
                        timeOfNoTextBuffer = 0f;
                        //先取值，避免后面修改值
                        var textBufferSize = textBuffer.Length;
                        // Captured before the asynchronous send, so the callbacks and the removal
                        // below use the text actually sent.
                        var sentText = textBuffer;

                        string instructionString;
                        if (haveReceivedData)
                        {
                            instructionString = CreateContinueTaskInstruction(textBuffer, taskID);
                        }
                        else
                        {
                            instructionString = CreateRunTaskInstruction(textBuffer);
                        }
                        
                        StartCoroutine(dataPort.SendText(instructionString,new System.Action<string>((str)=>
                        {
                            if (haveReceivedData)
                            {
                                Debug.Log($"文本发送成功.{sentText}---{str}");
                            }
                            else
                            {
                                Debug.Log($"启动指令及文本发送成功.{str}");
                                // Receiving starts only after the run-task is sent, and setting
                                // the flag afterwards makes later flushes continue-task.
                                ReceiveResult();
                                haveReceivedData = true;
                            }
                        }),new System.Action<string>((error)=>
                        {
                            // Puts the failed text back in front, so it is resent before newer
                            // text and the order is kept.
                            textBuffer = sentText + textBuffer;
                            Debug.LogError("Error sending run-task instruction: " + error);
                        })));

                        // Removes only the captured length, so text appended after the capture
                        // stays for the next flush.
                        textBuffer = textBuffer.Remove(0, textBufferSize);
                        preSendTime = Time.time;
                    }
                    else
                    {
                        // After an interrupt EndTransData has already sent finish-task, and after
                        // the idle finish-task nothing more is sent.
                        if (!interupt && !hasSendFinishTask)
                        {
                            // Idle time counts only on frames where a flush was due, that is from
                            // 3 seconds after the last send. Example: last text at t=10, counting
                            // from t=13, finish-task near t=19, and only once the run-task has
                            // succeeded.
                            timeOfNoTextBuffer += Time.deltaTime;
                            if (timeOfNoTextBuffer > maxTimeOfNoTextBuffer && haveReceivedData)
                            {
                                string instructionString = CreateFinishTaskInstruction(_taskID: taskID);
                                Debug.Log($"没有新的文本需要发送了，想服务器发送文本结束指令,结束指令：{instructionString}");
                                StartCoroutine(dataPort.SendText(instructionString,new System.Action<string>((str)=>
                                {
                                    Debug.Log($"文本结束指令发送成功，慢慢等待音频结束.{str}");
                                }),new System.Action<string>((error)=>
                                {
                                    Debug.LogError("文本结束指令发送失败: " + error);
                                })));

                                // The loop keeps running until ResetEvent but sends nothing more
                                // once this is set.
                                hasSendFinishTask = true;
                            }
                        }
                    }
                }

                yield return 0;
            }
        }

        /// <summary>
        /// Reads the socket in chunks: whole JSON objects are task events, and any other frame is
        /// audio bytes.
        /// </summary>
        private void ReceiveResult()
        {
            receiveBytesCoroutine = StartCoroutine(dataPort.ReceiveBytes(new Action<byte[]>((_bytes) =>
                    {
                        string strMessage = Encoding.UTF8.GetString(_bytes, 0, _bytes.Length);
                        if (strMessage.StartsWith("{") && strMessage.EndsWith("}"))
                        {
                            Debug.Log("ReceiveResult Received:  message");

                            try
                            {
                                JSONNode jsonNode = JSON.Parse(strMessage);
                                if (jsonNode.HasKey("header") && jsonNode["header"].HasKey("event"))
                                {
                                    string eventName = jsonNode["header"]["event"].Value;
                                    switch (eventName)
                                    {
                                        case "task-started":
                                            Debug.Log("任务启动成功，即将开始接收音频流");
                                            break;
                                        case "task-finished":
                                            Debug.Log("任务完成");
                                            // task-finished only tears down after an interrupt; on
                                            // a normal run no more audio comes, so what is queued
                                            // plays, even under a second, and ProcessAudioStream
                                            // resets once playback drains.
                                            if (interupt)
                                            {
                                                // Ends the interrupted run. bytesList survives
                                                // ResetEvent, so the save below still has the
                                                // received audio.
                                                ResetEvent();
                                                
                                                if (voiceRecord)
                                                {
                                                    SoundUtility.SaveWav(System.IO.Path.Combine(Application.persistentDataPath,dirNameForRecordingFile,System.DateTime.Now.ToString("yyyyMMddHHmmss")+".wav"),bytesList.ToArray(),sampleRate,channels,bitsPerSample);
                                                    bytesList.Clear();
                                                }
                                            }
                                            else
                                            {
                                                HandleAudioData(new byte[0], true);
                                            }
                                            break;
                                        case "result-generated":
                                            ParseResult(jsonNode["payload"]);
                                            break;
                                        case "task-failed":
                                            Debug.LogError("任务失败：" + strMessage);
                                            // A failed task ends the run, which also stops this
                                            // receiving coroutine.
                                            ResetEvent();
                                            break;
                                        default:
                                            Debug.Log($"收到未知事件 {strMessage}，暂不处理");
                                            break;
                                    }
                                }
                                else
                                {
                                    Debug.Log("没有header，启动失败");
                                }
                            }
                            catch (Exception e)
                            {
                                // A message that fails to parse is logged and dropped.
                                Debug.Log("e.Message:" + e.Message);
                            }
                        }
                        else
                        {
                            // Non-JSON frames are taken as raw 16-bit PCM.
                            HandleAudioData(_bytes);
                        }
                    }), new System.Action<string>((str) =>
                    {

                    }),
                true, chunkSize));
        }

        /// <summary>
        /// Raw bytes are kept for the WAV file and also converted to float samples for the playback
        /// queue; lastData says no more audio is coming.
        /// </summary>
        void HandleAudioData(byte[] audioData, bool lastData = false)
        {
            if (buffer==null)
            {
                buffer = new List<float>();
            }
            
            // An empty array, as passed on task-finished, adds nothing and only checks whether
            // playback should start or the run should end.
            if(audioData.Length>0)
            {
                bytesList.AddRange(audioData);
                float[] newSamples = ConvertBytesToFloats(audioData, bitsPerSample); // 假设数据是16位PCM
                // Queued under bufferLock.
                AppendData(newSamples);
            }
            
            // 确保 AudioSource 正在播放并且有数据需要播放
            if (playingAudioSource != null && playingAudioSource.clip == null)
            {
                // Playback starts once more than sampleRate samples (22050, one second of mono
                // audio) are queued, to avoid early underruns, or with the last data.
                if (buffer.Count>sampleRate || (lastData && buffer.Count>0))
                {
                    // The first-datum event fires once per run, when playback first starts.
                    if (!drivenByFirstDatum && drivingEventByFirstDatum!=null)
                    {
                        DriveEvent(drivingEventByFirstDatum,out drivenByFirstDatum);
                    }
                    Debug.Log("StartCoroutine(ProcessAudioStream())");
                    // ProcessAudioStream assigns the clip before its first yield, so the clip
                    // check above keeps later chunks from starting a second stream.
                    audioCoroutine = StartCoroutine(ProcessAudioStream());
                }
                else if (lastData)
                {
                    // No audio came for the text (say, only spaces): nothing will play, so the
                    // run ends here as ProcessAudioStream would end it.
                    ResetEvent();
                }
            }
        }

        /// <summary>
        /// Adds samples in order under bufferLock, so OnAudioRead never sees a half-appended batch.
        /// </summary>
        public void AppendData(float[] newData)
        {
            lock (bufferLock)
            {
                foreach (var sample in newData)
                {
                    buffer.Add(sample);
                }
            }
        }

        /// <summary>
        /// Fills each request from the front of the queue, pads the rest with silence and drops the
        /// samples used. Example: 4096 requested with 1000 queued gives 1000 samples, 3096 zeros
        /// and an empty queue.
        /// </summary>
        void OnAudioRead(float[] data)
        {
            lock (bufferLock)
            {
                int available = Mathf.Min(data.Length, buffer.Count);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = 0; // 默认填充静音
                }
                for (int i = 0; i < available; i++)
                {
                    data[i] = buffer[i];
                }
                if (available > 0)
                {
                    buffer.RemoveRange(0, available);
                }
            }
        }
        
        IEnumerator ProcessAudioStream()
        {
            // Length is 22050 * 3 * 100 = 6,615,000 samples, which is 300 seconds at 22050 Hz. The
            // clip is streamed, so OnAudioRead supplies its data as it plays.
            clip = AudioClip.Create("StreamClip",sampleRate*(int)bufferDuration*100, channels, sampleRate, true,OnAudioRead);
            
            playingAudioSource.clip = clip;
            playingAudioSource.Play();
            if (drivingEventAllways!=null)
            {
                // The always-driven event gets the clip once, when playback starts.
                DriveEventWithAudioClip(drivingEventAllways,clip,out _);
            }

            var emptyTime = 0f;

            // Polls every 0.1 s. Twenty empty polls in a row, about 2 seconds with no queued
            // samples, end playback, as does the source stopping.
            while (true)
            {
                // 播完当前片段
                if (playingAudioSource != null && !playingAudioSource.isPlaying)
                {
                    Debug.Log("声音播完了，或者超过单音频最长时长（5分钟），结束音频播放");
                    break; // 当前声音播放完毕
                }
                
                bool hasData;
                lock (bufferLock)
                {
                    hasData = buffer.Count > 0;
                }

                if (hasData)
                {
                    emptyTime = 0f;
                }
                else
                {
                    emptyTime += 0.1f;
                }

                if (emptyTime >= 2f)
                {
                    Debug.Log("持续空闲时间超过2秒，数据已经基本结束（服务器不再推新数据）");
                    break;
                }
                    
                yield return new WaitForSeconds(0.1f);
            }
            
            
            Debug.Log("持续空闲时间超过2秒，数据已经基本结束（服务器不再推新数据），或者声音播完了，或者超过单音频最长时长（5分钟），结束音频播放");
            
            // Saves the received bytes as a timestamped WAV before the reset.
            if (voiceRecord)
            {
                SoundUtility.SaveWav(System.IO.Path.Combine(Application.persistentDataPath,dirNameForRecordingFile,System.DateTime.Now.ToString("yyyyMMddHHmmss")+".wav"),bytesList.ToArray(),sampleRate,channels,bitsPerSample);
                bytesList.Clear();
            }
            ResetEvent();
        }

        void ParseResult(JSONNode resultNode)
        {
        }
        
        /// <summary>
        /// In test mode the bundled clip plays once: after assignment the source's clip is no
        /// longer null, so later frames skip it.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (isTestMode)
            {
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

        /// <summary>
        /// While a run is live, it sends finish-task and silences playback but keeps the
        /// connection, so the run ends when task-finished arrives with interupt set. Otherwise it
        /// resets whatever is left, or falls back to the base when there is no clip and no port.
        /// </summary>
        public override void EndTransData()
        {
            if (isTransfering)
            {
                Debug.Log($"中断虫洞");
                // Stops the send loop at its next check.
                isTransfering = false;
                LockIn();

                interupt = true;
                
                string instructionString = CreateFinishTaskInstruction(_taskID:taskID);
                StartCoroutine(dataPort.SendText(instructionString,new System.Action<string>((str)=>
                {
                    Debug.Log($"文本结束指令发送成功，等待音频结束.{str}");
                }),new System.Action<string>((error)=>
                {
                    Debug.LogError("文本结束指令发送失败: " + error);
                })));
                hasSendFinishTask = true;
                
                playingAudioSource.Stop();
                playingAudioSource.clip = null;
                clip = null;
            }
            else
            {
                if (clip!=null || dataPort != null)
                {
                    ResetEvent();
                }
                else
                {
                    base.EndTransData();
                }
            }
        }

        public override void Reset()
        {
            ResetEvent();
        }

        /// <summary>
        /// Tears down a run in full: base state, playback, port, coroutines and all run fields, so
        /// the next StartTransData starts fresh. bytesList is kept for callers that save after it.
        /// </summary>
        private void ResetEvent()
        {
            base.EndTransData();
            base.Reset();
            if (playingAudioSource!=null)
            {
                playingAudioSource.Stop();
                playingAudioSource.clip = null;
            }
            if (clip!=null)
            {
                clip = null;
            }
            
            if (dataPort!=null)
            {
                // Closing the port makes StartTransData reopen it for the next run.
                dataPort.ClosePort();
                dataPort.ClearTask();
            }
            if (coroutine!=null)
            {
                StopCoroutine(coroutine);
            }
            if (receiveBytesCoroutine!=null)
            {
                StopCoroutine(receiveBytesCoroutine);
            }
            if (audioCoroutine!=null)
            {
                StopCoroutine(audioCoroutine);
            }
            isTransfering = false;
            buffer.Clear();
            haveReceivedData = false;
            textBuffer = "";
            taskID = "";
            interupt = false; 
            hasSendFinishTask = false;
            isTestMode = false;
        }

        /// <summary>
        /// The first call has an empty taskID, so the header makes a UUID and taskID adopts it for
        /// continue-task and finish-task.
        /// </summary>
        private string CreateRunTaskInstruction(string text)
        {
            var instruction = new RunTaskInstructionForCosyTTS(model,taskID,"duplex");
            instruction.header.action = "run-task";
            instruction.payload.parameters.voice = $"{voice.ToString()}";
            // The model derived from voice replaces the one passed to the constructor.
            instruction.payload.model = GeneralUtility.GetModelViaVoice(voice);
            instruction.payload.input.text = text;

            if (String.IsNullOrEmpty(taskID))
            {
                taskID = instruction.header.task_id;
            }
            
            string jsonString = JsonUtility.ToJson(instruction);
            
            Debug.Log($"jsonString:{jsonString}");
            
            return jsonString;
        }
        
        /// <summary>
        /// An empty _taskID falls back to the stored taskID.
        /// </summary>
        private string CreateContinueTaskInstruction(string text,string _taskID="")
        {
            if (string.IsNullOrEmpty(_taskID))
            {
                _taskID = taskID;
            }
            var instructionContinue = new ContinueTaskInstructionForCosyTTS(text,_taskID);
            instructionContinue.header.action = "continue-task";
            
            string jsonString = JsonUtility.ToJson(instructionContinue);
            
            Debug.Log($"jsonString:{jsonString}");
            
            return jsonString;
        }

        /// <summary>
        /// The payload's input is an empty object, so no text goes with finish-task.
        /// </summary>
        private string CreateFinishTaskInstruction(string _taskID="")
        {
            string jsonString = "{\"header\":{\"action\":\"finish-task\",\"task_id\":\""+_taskID+"\",\"streaming\":\"duplex\"},\"payload\":{\"input\":{} } }";
            Debug.Log($"jsonString:{jsonString}");
            return jsonString;
        }

        private static string CreateCommand(string action,string taskId,string streaming,object payload)
        {
            return JsonUtility.ToJson(new
                { header = new { action = action, task_id = taskId, streaming = streaming }, payload = payload });
        }
        
        
        /// <summary>
        /// Reads two little-endian bytes per sample and scales them to about -1..1. Example: bytes
        /// 0xFF 0x7F give 32767 and 1.0, and bytes 0x00 0x80 give -32768 and about -1.00003. An odd
        /// trailing byte is ignored.
        /// </summary>
        float[] ConvertBytesToFloats(byte[] bytes, int bitsPerSample = 16)
        {
            // Assuming 16-bit PCM encoding which is common for TTS outputs
            float[] floats = new float[bytes.Length / (bitsPerSample / 8)];
            for (int i = 0; i < floats.Length; i++)
            {
                // Convert two bytes to one short (16-bit integer)
                short sample = (short)((bytes[i * 2] | (bytes[i * 2 + 1] << 8)) & 0xFFFF);
                // Convert short to float -1 to 1
                floats[i] = sample / 32767.0f;
            }
            return floats;
        }

        /// <summary>
        /// Stops the default microphone if it is recording when this component is disabled.
        /// </summary>
        void OnDisable()
        {
            if (Microphone.IsRecording(null))
            {
                Microphone.End(null);
            }
        }
    }
}
