/*
 * Streams microphone audio to a speech-recognition service over a WebSocket and turns the replies
 * into text that drives UnityEvents. StartTransData reopens the port if needed and sends a
 * run-task command. Once that send succeeds, ReceiveResult listens, and the service's task-started
 * event launches SendStreamingAudio. It sends 0.1 s PCM chunks until a time limit, an interrupt or
 * sustained silence calls EndTransData, which sends finish-task; the later task-finished reply
 * drives the final-text events and Reset, which closes the port. Recognised text is held in
 * result, replaced by each reply's sentence text, and without url, apiKey or workspace a test mode
 * emits a fixed text after two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// 采用阿里云Websocket方式获取语音，并转换为文本
    /// </summary>
    [RequireComponent(typeof(WebsocketDataPort))]
    public class WmhMicrophoneToStringByAli : WormHoleBase, ISetAIAuth
    {
        /// <summary>
        /// Found or added in Initialize; StartTransData reopens it when Reset has closed it.
        /// </summary>
        private WebsocketDataPort dataPort;
        /// <summary>
        /// When url, apiKey or workspace is empty, StartTransData runs test mode instead of
        /// connecting; SetAuthInfo can overwrite these fields from JSON.
        /// </summary>
        [Header("数据虫洞请求参数,从阿里云获取,url、apikey、workspace为必填项")]
        [SerializeField] private string url = "";

        [SerializeField] private string apiKey = "";
        [SerializeField] private string workspace = "";
        [SerializeField] private string userAgent = "";

        /// <summary>
        /// Sent unchanged as the X-DashScope-DataInspection header.
        /// </summary>
        [SerializeField]
        private string dataInspection = "enable";

        /// <summary>
        /// Built in Initialize from the field values current at that moment, and reused whenever
        /// StartTransData reopens the port.
        /// </summary>
        private Dictionary<string, string> headerValueDic = new Dictionary<string, string>();

        /// <summary>
        /// Also copied into the run-task parameters and passed to Microphone.Start, so the service
        /// is told the rate the clip records at.
        /// </summary>
        internal const int sampleRate = 16000; // 采样率
        internal const int channels = 1; // 声道数
        internal const int bitsPerSample = 16; // 采样位数
        /// <summary>
        /// Counted in bytes: at 2 bytes per sample this is 1600 samples, 0.1 s of audio at 16000
        /// Hz.
        /// </summary>
        internal const int chunkSize = 3200; //每次发送数据的大小
        /// <summary>
        /// Serves both as the length of the non-looping microphone clip (320000 samples at 16000
        /// Hz) and as the session time limit checked in SendStreamingAudio.
        /// </summary>
        internal const int audioLengthSec = 20;//扫描时间段

        /// <summary>
        /// Plays the live clip at volume 0.1 while streaming.
        /// </summary>
        [Header("播放采集到的声音的AudioSource，为空的话会自动创建")] public AudioSource playingAudioSource;
        private string microphoneName;
        private AudioClip microphoneClip; // 麦克风的AudioClip对象
        private int samplesPerChunk;
        private float[] microphoneDataChunk;

        /// <summary>
        /// Collects every sent chunk's bytes when voiceRecord is on; cleared at the start of each
        /// stream and written as one WAV file when it ends.
        /// </summary>
        private List<byte> bytesList = new List<byte>();

        [Header("标记该实时录制语音是否录制保存，勾选的话会自动保存到“TFWormholeRealVoice”文件夹中")]
        public bool voiceRecord;

        private const string dirNameForRecordingFile = "TFWormholeRealVoice";

        /// <summary>
        /// Latest recognised sentence text; cleared by StartTransData, overwritten by ParseResult
        /// and read when driving the string events.
        /// </summary>
        protected string result = "";

        private float startRecordTime;

        [Header("【方法参数必须是String】虫洞转换传输的数据自始至终都驱动的事件")]
        public UnityEvent drivingEventAllways;

        [Header("【方法参数必须是String】虫洞转换输出的最后一个数据驱动的事件")]
        public UnityEvent drivingEventByLastDatum;

        [Header("【方法参数必须是AudioClip】虫洞转换输出结束后的录制所驱动的事件")]
        public UnityEvent drivingAudioClipEventByEndingTransData;

        /// <summary>
        /// SoundUtility.IsSilent tests each 1600-sample chunk against this value; silenceDuration
        /// is measured in Time.time seconds.
        /// </summary>
        [Header("麦克风开启后，低于silenceThreshold阈值的视为沉默，阈值下持续silenceDuration秒后自动结束MicroPhone")]
        public float silenceThreshold = 0.002f;

        public float silenceDuration = 3f;

        /// <summary>
        /// Time.time of the last chunk judged not silent; set afresh when streaming starts.
        /// </summary>
        private float lastTimeWithSound;

        /// <summary>
        /// Set by InterruptTransData; SendStreamingAudio checks it after each chunk, and while it
        /// is set the task-finished handler and Update skip the last-datum event.
        /// </summary>
        private bool interrupted = false;


        /// <summary>
        /// Set when StartTransData finds missing settings; Update then drives the last-datum event
        /// once testTimeDuration seconds have passed.
        /// </summary>
        private bool isTestMode;
        private float testTimeDuration = 2f;

        private float startTestTime;

        /// <summary>
        /// Handles kept so StartTransData can stop a previous session's coroutines;
        /// sendBytesCoroutine holds only the most recent chunk's send.
        /// </summary>
        private Coroutine sendStreamingAudio;
        private Coroutine sendBytesCoroutine;
        private Coroutine receiveStringCoroutine;
        /// <summary>
        /// task_id of the last run-task command, reused by the finish-task command.
        /// </summary>
        private string taskID;
        public string GetResult()
        {
            return result;
        }

        /// <summary>
        /// Settings come from a TextAsset in Resources; a missing or empty asset leaves the
        /// inspector values in place.
        /// </summary>
        protected override void OnLoadConfig()
        {
            base.OnLoadConfig();
            var cfg = Resources.Load<TextAsset>("WmhMicrophoneToStringByAliCfg");
            if (cfg == null || cfg.text == "")
            {
                return;
            }

            SetAuthInfo(cfg.text);
        }

        /// <summary>
        /// Only keys present in the JSON overwrite fields; for example {"workspace":"w1"} changes
        /// workspace and leaves url, apiKey, userAgent and dataInspection as they were. The header
        /// dictionary is built in Initialize from the values current then.
        /// </summary>
        public void SetAuthInfo(string authJsonString)
        {
            JSONNode jsonNode = JSONNode.Parse(authJsonString);
            if (jsonNode.HasKey("url"))
            {
                url = jsonNode["url"].Value;
            }

            if (jsonNode.HasKey("apiKey"))
            {
                apiKey = jsonNode["apiKey"].Value;
            }

            if (jsonNode.HasKey("workspace"))
            {
                workspace = jsonNode["workspace"].Value;
            }

            if (jsonNode.HasKey("userAgent"))
            {
                userAgent = jsonNode["userAgent"].Value;
            }

            if (jsonNode.HasKey("dataInspection"))
            {
                dataInspection = jsonNode["dataInspection"].Value;
            }

            Debug.Log("WmhMicrophoneToStringByAli配置文件加载完毕.");
        }

        public string GetAIType()
        {
            return "WmhMicrophoneToStringByAli";
        }

        /// <summary>
        /// Prepares the recording folder, the WebSocket port and its headers; the port is only
        /// initialised when url is set.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (voiceRecord)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(Path.Combine(Application.persistentDataPath,dirNameForRecordingFile));
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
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
            // The apiKey goes in as a bearer token; the user-agent and workspace headers are added
            // only when non-empty, while data inspection is always sent.
            headerValueDic.Add("Authorization", "bearer " + apiKey);
            if (!string.IsNullOrEmpty(userAgent))
            {
                headerValueDic.Add("user-agent", userAgent);
            }

            if (!string.IsNullOrEmpty(workspace))
            {
                headerValueDic.Add("X-DashScope-WorkSpace", workspace);
            }

            headerValueDic.Add("X-DashScope-DataInspection", dataInspection);
            if (!string.IsNullOrEmpty(url))
            {
                dataPort.InitializePort(url, headerValueDic);
            }
        }

        /// <summary>
        /// Starts a session. It refuses while locked or without a microphone, and falls back to
        /// test mode when settings are missing; test mode returns before LockIn, so the entry stays
        /// unlocked.
        /// </summary>
        public void StartTransData()
        {
            if (lockIn)
            {
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }

            if (Microphone.devices.Length == 0)
            {
                Debug.Log("没有录音设备，不能启动WmhMicrophoneToStringByAli");
                return;
            }

            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(workspace))
            {
                Debug.Log("URL、apiKey、workspace中的一个或多个没有提供，以测试模式方式运行该虫洞");
                isTestMode = true;
                startTestTime = Time.time;
                // Test mode marks data and result as present and clears both driven flags, so
                // Update drives the last-datum event once with the fixed text.
                haveDataIn = true;
                haveResultData = true;
                drivenByFirstDatum = false;
                drivenByLastDatum = false;
                result = "当前为测试模式，当你看到这个文本，说明你当前配置没问题，正确填入虫洞的URL、apiKey、Model便可正常输出，或者发布到SpacePlayer中进行运行";
                //value是一段文本，直接输出驱动事件
                return;
            }
            
            // A real session ends an earlier test mode, whose Update would drive the last datum
            // with the first partial result.
            isTestMode = false;
            // Reset closes the port at the end of each session, so a session that follows a Reset
            // needs this reopen with the headers from Initialize.
            if (dataPort != null && !dataPort.IsOpen && !string.IsNullOrEmpty(url))
            {
                dataPort.InitializePort(url, headerValueDic);
            }
            
            result = "";
            // Stopping old coroutines keeps a previous session's receiver and audio sender from
            // running alongside the new one.
            if (receiveStringCoroutine != null)
            {
                StopCoroutine(receiveStringCoroutine);
            }

            if (sendBytesCoroutine != null)
            {
                StopCoroutine(sendBytesCoroutine);
            }

            if (sendStreamingAudio != null)
            {
                StopCoroutine(sendStreamingAudio);
            }

            dataPort.ClearTask();
            OnStartTransData();
            // The run-task command is sent asynchronously, but LockIn takes effect right away, so
            // a second call is rejected while the socket is still connecting.
            StartCoroutine(SendRunTaskInstruction());
            LockIn();
        }

        private IEnumerator SendRunTaskInstruction()
        {
            float waitStartTime = Time.time;
            // This waits at most about 10 s for the socket. On timeout it logs and ends the
            // session, which resets it and frees the entry.
            while (!dataPort.IsOpen)
            {
                Debug.Log("等待WebSocket数据站打开");
                yield return 0;
                if (Time.time - waitStartTime > 10)
                {
                    Debug.LogError("webSocket连接等待超时，请检查网络.");
                    EndTransData();
                    yield break;
                }
            }

            // Building the command here records taskID before the send.
            string runtaskCmdStr = CreateRunTaskInstruction();
            StartCoroutine(dataPort.SendText(runtaskCmdStr, str =>
            {
                Debug.Log("启动指令发送成功." + str);
                // Listening starts only after the run-task send succeeds; audio streaming further
                // waits for the service's task-started reply.
                ReceiveResult();
            }, str => { Debug.LogError("启动指令发送失败. " + str); EndTransData(); }));
        }

        /// <summary>
        /// Starts the receive coroutine; each message is dispatched on its header.event value, and
        /// anything not wrapped in JSON object braces is only logged.
        /// </summary>
        private void ReceiveResult()
        {
            receiveStringCoroutine = StartCoroutine(dataPort.ReceiveString(message =>
                {
                    Debug.Log("Received: " + message);
                    if (message.StartsWith("{") && message.EndsWith("}"))
                    {
                        JSONNode resultNode = JSONNode.Parse(message);
                        if (resultNode.HasKey("header") && resultNode["header"].HasKey("event"))
                        {
                            // Any event other than the three named below falls to the default
                            // branch and has its payload parsed for text.
                            switch (resultNode["header"]["event"].Value)
                            {
                                case "task-started":
                                    // A repeated task-started stops the earlier stream before
                                    // starting a new one.
                                    if (sendStreamingAudio != null)
                                    {
                                        StopCoroutine(sendStreamingAudio);
                                    }

                                    sendStreamingAudio = StartCoroutine(SendStreamingAudio());
                                    break;
                                // Arrives after finish-task. The final result drives the always
                                // event, and the last-datum event if drivenByLastDatum is still
                                // false and no interrupt is set; Reset then closes the port.
                                case "task-finished":
                                    if (drivingEventAllways != null && !string.IsNullOrEmpty(result))
                                    {
                                        Debug.Log("task-finished result：" + result);
                                        DriveEventWithString(drivingEventAllways, result, out _);
                                    }

                                    if (drivingEventByLastDatum != null && !string.IsNullOrEmpty(result) &&
                                        !drivenByLastDatum && haveResultData && !interrupted)
                                    {
                                        Debug.Log("drivingEventByLastDatum result：" + result);
                                        DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
                                        Debug.Log("drivingEventByLastDatum Done");
                                    }

                                    Reset();
                                    break;
                                // A failed task ends the session: the port is closed first, so
                                // EndTransData resets at once instead of sending finish-task.
                                case "task-failed":
                                    Debug.LogError("任务失败：" + message);
                                    dataPort.ClosePort();
                                    EndTransData();
                                    break;
                                default:
                                    ParseResult(resultNode["payload"]);
                                    break;
                            }
                        }
                        else
                        {
                            Debug.Log("没有header，启动失败");
                        }
                    }
                },
                error => { }));
        }

        /// <summary>
        /// Reads payload.output.sentence.text; result is replaced, not appended, so it holds the
        /// newest sentence text. A reply without that path logs which level is missing and keeps
        /// the previous result.
        /// </summary>
        private void ParseResult(JSONNode resultNode)
        {
            if (resultNode != null && resultNode.HasKey("output"))
            {
                JSONNode output = resultNode["output"];
                if (output.HasKey("sentence"))
                {
                    JSONNode sentence = output["sentence"];
                    if (sentence.HasKey("text"))
                    {
                        result = sentence["text"].Value;
                        Debug.Log("识别结果：" + result);
                    }
                    else
                    {
                        Debug.Log("结果没有text路径");
                    }
                }
                else
                {
                    Debug.Log("结果没有sentence路径");
                }
            }
            else
            {
                Debug.Log("结果没有output路径");
            }

            // Raised once the first non-empty text arrives; a later reply lacking text does not
            // clear it.
            if (!string.IsNullOrEmpty(result) && !haveResultData)
            {
                haveResultData = true;
            }
        }

        /// <summary>
        /// Records from the first microphone device and sends the audio in chunks while recording
        /// and the socket stay up. Each pass waits for a full chunk and sends it, then checks the
        /// time limit, the interrupt flag and silence.
        /// </summary>
        private IEnumerator SendStreamingAudio()
        {
            Debug.Log("Start Getting Streaming Audio");
            startRecordTime = Time.time;
            bytesList.Clear();
            // 3200 / (16 / 8) = 1600 samples per chunk.
            samplesPerChunk = chunkSize / (bitsPerSample / 8);
            microphoneDataChunk = new float[samplesPerChunk];
            
            microphoneName = Microphone.devices[0] ;
            // Passing false makes the clip non-looping, so recording stops by itself after 20 s
            // and the read offsets below never wrap.
            microphoneClip = Microphone.Start(microphoneName, false, audioLengthSec,sampleRate);
            // GetPosition stays 0 until the device delivers samples, so this waits for recording
            // to actually begin.
            while (Microphone.GetPosition(microphoneName) <= 0)
            {
                yield return 0;
            }
            yield return new WaitForSeconds(0.1f);
            
            // If no source is assigned, one is added; ignoreListenerVolume makes its 0.1 volume
            // independent of the AudioListener volume.
            if (playingAudioSource == null)
            {
                playingAudioSource = gameObject.AddComponent<AudioSource>();
                playingAudioSource.playOnAwake = false;
                playingAudioSource.ignoreListenerVolume = true;
            }
            else
            {
                playingAudioSource.ignoreListenerVolume = true;
            }
            playingAudioSource.volume = 0.1f;
            playingAudioSource.clip = microphoneClip;
            playingAudioSource.Play();
            
            int micPosition = Microphone.GetPosition(microphoneName);
            int samplesAvailable = micPosition;
            lastTimeWithSound = Time.time;
            while (Microphone.IsRecording(microphoneName) && dataPort.IsOpen)
            {
                // The read offset is micPosition minus samplesAvailable. samplesAvailable starts
                // equal to micPosition, so the first read is at 0 and each later read moves
                // forward by one chunk (1600 samples), read once the microphone has written it
                // (GetPosition is the sample it writes next).
                while (Microphone.GetPosition(microphoneName) < micPosition - samplesAvailable + samplesPerChunk && Microphone.IsRecording(microphoneName))
                {
                    yield return 0;
                }
                microphoneClip.GetData(microphoneDataChunk, micPosition - samplesAvailable);
                byte[] bytesData = SoundUtility.ConvertFloatArrayToByteArray(microphoneDataChunk, bitsPerSample);
                samplesAvailable -= samplesPerChunk;
                if (voiceRecord)
                {
                    bytesList.AddRange(bytesData);
                }
                // Each chunk's send runs as its own coroutine without waiting for the previous
                // one, and its success and failure callbacks do nothing.
                sendBytesCoroutine = StartCoroutine(dataPort.SendBytes(bytesData, str => { }, str => { }));
                
                if (Time.time - startRecordTime > audioLengthSec)
                {
                    EndTransData();
                    break;
                }
                
                if (interrupted)
                {
                    Debug.Log("当前语音是指令，已自动中断识别文本的进程");
                    EndTransData();
                    // Cleared after EndTransData so the next session starts uninterrupted.
                    interrupted = false;
                    break;
                }
                
                // Example with silenceDuration 3: if speech stops at 5.0 s, every later chunk is
                // silent and the first one checked after 8.0 s ends the session; any louder chunk
                // in between restarts the count.
                if (SoundUtility.IsSilent(microphoneDataChunk,silenceThreshold))
                {
                    if (Time.time - lastTimeWithSound > silenceDuration)
                    {
                        Debug.Log("说话结束");
                        EndTransData();
                        break;
                    }
                }
                else
                {
                    lastTimeWithSound = Time.time;
                }
                yield return new WaitForSeconds(0.1f);
            }

            // The loop also ends when the recording stops by itself or the socket closes; the
            // session then ends here, as it does on silence.
            if (transferring)
            {
                EndTransData();
            }
            
            // This runs after every loop exit, including when the socket closes.
            if (voiceRecord)
            {
                // The file is named by local time to the second, under
                // persistentDataPath/TFWormholeRealVoice, which Initialize creates when
                // voiceRecord is set.
                SoundUtility.SaveWav(Path.Combine(Application.persistentDataPath, dirNameForRecordingFile, DateTime.Now.ToString("yyyyMMddHHmmss") + ".wav"), bytesList.ToArray(), sampleRate, channels, bitsPerSample);
            }

        }
        /// <summary>
        /// In test mode this drives the last-datum event once, after testTimeDuration (2 s) has
        /// passed since StartTransData.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            
            if (isTestMode && Time.time - startTestTime >= testTimeDuration && !drivenByLastDatum && haveResultData &&
                drivingEventByLastDatum != null && !interrupted)
            {
                DriveEventWithString(drivingEventByLastDatum, result, out drivenByLastDatum);
            }
        }

        /// <summary>
        /// Drives the always event with the current result, skipping empty text.
        /// </summary>
        protected override void OnUpdateDrivingEvent()
        {
            if (string.IsNullOrEmpty(result))
            {
                Debug.Log("Result Is Null:");
                return;
            }

            DriveEventWithString(drivingEventAllways, result, out _);
        }

        /// <summary>
        /// Ends a session. It can hand the recorded audio to an AudioClip event, then it stops the
        /// microphone; finally it either asks the service to finish, and the task-finished reply
        /// leads to Reset, or it resets at once when the socket is already closed.
        /// </summary>
        public override void EndTransData()
        {
            base.EndTransData();
            if (drivingAudioClipEventByEndingTransData != null)
            {
                //测试录音事件
                int newPosition = Microphone.GetPosition(microphoneName);
                // The position is read before Microphone.End below and sets the copy length: 3 s
                // of recording at 16000 Hz gives 48000 samples copied from offset 0.
                if (newPosition > 0)
                {
                    // Create a new AudioClip to hold the recorded audio
                    float[] samples = new float[newPosition];
                    microphoneClip.GetData(samples, 0);

                    // A separate clip is made so the event receives only the recorded part, not
                    // the whole 20 s buffer.
                    AudioClip recording = AudioClip.Create("TempRecording", newPosition, microphoneClip.channels,
                        microphoneClip.frequency, false);
                    recording.SetData(samples, 0);

                    bool haveDriven = false;
                    DriveEventWithAudioClip(drivingAudioClipEventByEndingTransData, recording, out haveDriven);
                    if (haveDriven)
                    {
                        Debug.Log("音频事件已驱动");
                    }
                }
            }

            Microphone.End(microphoneName);
            // The session's final text events wait for the service's task-finished reply to this
            // command.
            if (dataPort.IsOpen)
            {
                string finishTaskInstruction = CreateFinishTaskInstruction();
                StartCoroutine(dataPort.SendText(finishTaskInstruction, str =>
                {
                    Debug.Log("终止指令发送成功." + str);
                }, str => { Debug.LogError("终止指令发送失败." + str); }));
            }
            else
            {
                Debug.Log("直接重置");
                Reset();
            }
        }

        /// <summary>
        /// Closing the port here is why StartTransData reopens it for the next session.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (dataPort != null)
            {
                dataPort.ClearTask();
                dataPort.ClosePort();
            }
        }

        /// <summary>
        /// Only sets a flag; the stream reacts after its current chunk is sent.
        /// </summary>
        public void InterruptTransData()
        {
            interrupted = true;
        }

        /// <summary>
        /// JsonUtility writes the public fields of these serializable classes as nested JSON
        /// objects. taskID is read after the object initializer has replaced the header, so it
        /// matches the id that is sent.
        /// </summary>
        private string CreateRunTaskInstruction()
        {
            RunTaskInstruction runTask = new RunTaskInstruction()
            {
                header = new RunTaskInstruction.Header(),
                payload = new RunTaskInstruction.Payload()
            };
            taskID = runTask.header.task_id;
            return JsonUtility.ToJson(runTask);
        }

        /// <summary>
        /// taskID is only set by CreateRunTaskInstruction, so this must follow a run-task command
        /// of the same session.
        /// </summary>
        private string CreateFinishTaskInstruction() {   
            FinishTaskInstruction finishTask = new FinishTaskInstruction()
            {
                header = new FinishTaskInstruction.Header(),
                payload = new FinishTaskInstruction.Payload()
            };
            finishTask.header.task_id = taskID;
            return JsonUtility.ToJson(finishTask);
        }
        
        /// <summary>
        /// Releases the microphone if the component is disabled mid-recording.
        /// </summary>
        private void OnDisable()
        {
            if (Microphone.IsRecording(microphoneName))
            {
                Microphone.End(microphoneName);
            }
        }
    }

    /// <summary>
    /// Serialised with JsonUtility as the run-task command; its header and payload objects mirror
    /// the header and payload that ReceiveResult reads from replies.
    /// </summary>
    [Serializable]
    public class RunTaskInstruction
    {
        /// <summary>
        /// CreateRunTaskInstruction's object initializer assigns a new Payload after this
        /// constructor runs, so the model set here is replaced by Payload's own default.
        /// </summary>
        public RunTaskInstruction(string _model = "paraformer-realtime-v2")
        {
            payload.model = _model;
        }

        [System.Serializable]
        public class Header {
            public string action =     "run-task";
            public string task_id =    "2bf83b9a-baeb-4fda-8d9a-xxxxxxxxxxxx";
            public string streaming =  "duplex";

            public Header()
            {
                // Each new header gets a fresh task_id; the finish-task command is given the
                // run-task command's.
                task_id = GeneralUtility.UUIDGenerator.GenerateUUID();
            }
        }

        public Header header = new Header();
        
        [System.Serializable]
        public class Payload{
            [System.Serializable]
            public class Parameters{
                public string          format  =               "pcm";
                /// <summary>
                /// Taken from the component constant so the declared rate matches the rate the
                /// microphone records at.
                /// </summary>
                public int             sample_rate =           WmhMicrophoneToStringByAli.sampleRate;
                public bool            disfluency_removal_enabled = true;
                public string[]        language_hints = {"zh","en"};
                public int             vocabulary_id; //定制词汇ID
            }
            [System.Serializable]
            public class Resources{
                public string resource_id = "";
                public string resource_type = "asr_phrase";
            }

            [System.Serializable]
            public class EmptyObj
            {
                
            }
            
            public string                                   task_group = "audio";
            public string                                   task =       "asr";
            public string                                   function =  "recognition";
            public string                                   model =      "paraformer-realtime-v2";
            public Parameters                               parameters = new Parameters();
            public Resources                                resources = new Resources();
            /// <summary>
            /// JsonUtility writes an object with no fields as {}, giving the command an empty input
            /// object.
            /// </summary>
            public EmptyObj                                 input = new EmptyObj();
        }

        public Payload payload = new Payload();
    }

    [Serializable]
    public class FinishTaskInstruction
    {
        [System.Serializable]
        public class Header  {
            public string action =         "finish-task";
            public string task_id =        "2bf83b9a-baeb-4fda-8d9a-xxxxxxxxxxxx";
            public string streaming =      "duplex";

            public Header()
            {
                task_id = GeneralUtility.UUIDGenerator.GenerateUUID();
            }
        }

        public Header header =new Header();
        
        [System.Serializable]
        public class Payload   {
            public EmptyObj input =    new EmptyObj();
            [System.Serializable]
            public class EmptyObj
            {
                
            }
        }

        public Payload payload = new Payload();
    }

}
