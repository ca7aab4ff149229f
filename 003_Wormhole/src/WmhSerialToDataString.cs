/*
 * Reads text from a serial port and passes the payload of the last complete frame, the text
 * between headStr and endStr, to a UnityEvent as a string. Initialize finds or adds a
 * SerialDataPort. StartTransData, refused while locked, opens the port, starts the ProcessInfo
 * coroutine and locks. ProcessInfo waits for the port to open, then repeatedly extracts a frame
 * and raises resultDataStringIsNew, and the per-frame hook consumes that flag to drive
 * drivingEventByDataString, optionally only when the text changed. EndTransData stops the
 * coroutines, closes the port and resets.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.IO.Ports;//导入IO.port命名空间(使用IO的串口类)

namespace Wormhole
{
    public class WmhSerialToDataString : WormHoleBase
    {
        /// <summary>
        /// StartTransData and EndTransData call it directly, so Initialize has to have run first.
        /// </summary>
        private SerialDataPort dataPort;
        [Header("数据字符串的头，默认是换行符")]
        public string headStr = "\n";
        [Header("数据字符串的尾，默认是换行符或#号")]
        public string endStr = "#";
        [Header("串口连接在电脑上的串口名称")]
        public string serialCOM = "COM4";
        /// <summary>
        /// Only stores the name; it takes effect at the next StartTransData, which passes it to
        /// InitializePort.
        /// </summary>
        public void SetCOM(string comName) { serialCOM = comName; }
        [Header("串口的波特率")]
        public int serialBaute = 9600;
        public void SetBaute(int baute) { serialBaute = baute; }
        [Header("收到的数据间隔时间（秒），为0则每帧产生并执行，大于0则以秒")]
        public float resultDataStringInterval = 0.1f;

        [Header("是否只在收到的数据发生变化时才驱动事件，如果为true，则只有当resultDataString与lastResultDataString不相等时才驱动事件，否则每次数据进来都驱动事件")]
        public bool onlyDriveWhenResultDataStringChange;

        private string resultDataString;
        private string lastResultDataString;
        /// <summary>
        /// Raised by ProcessInfo after each read and cleared by OnUpdateDrivingEvent, so each read
        /// is handed to the event at most once.
        /// </summary>
        private bool resultDataStringIsNew;


        [Header("【方法参数必须是string值】串口字符串换行开始井号结束")]
        public UnityEvent drivingEventByDataString;
        #region
        /// <summary>
        /// 重写从父类继承的Initialize方法
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (dataPort == null)
            {
                dataPort = gameObject.GetComponent<SerialDataPort>();
            }
            if (dataPort == null)
            {
                dataPort = gameObject.AddComponent<SerialDataPort>();
            }
        }
        public void StartTransData()
        {
            if (lockIn)
            {
                Debug.Log($"数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;
            }
            OnStartTransData();
            // Data bits, parity and stop bits are fixed at 8, none and one; only the port name and
            // baud rate come from fields.
            dataPort.InitializePort(serialCOM, serialBaute, Parity.None, 8, StopBits.One);
            dataPort.OpenPort();
            StartCoroutine(ProcessInfo());
            // Once locked, a second StartTransData is refused until Reset runs, which EndTransData
            // does.
            LockIn();
        }
        #endregion



        /// <summary>
        /// 处理串口获取信息的协程
        /// </summary>
        /// <returns></returns>
        IEnumerator ProcessInfo()
        {
            //等待直到串口完全打开
            while (!dataPort.IsOpen)
            {
                // Yielding 0 waits one frame before checking the port again.
                yield return 0;
            }
            //接收过程
            while (transferring)
            {
                resultDataString = dataPort.GetLatestString();
                // The last whole frame: the last head before the last end, then the first end after
                // that head. If the head is missing, headStrIndex is -1 and the -1 check below then
                // rejects the frame.
                int endStrIndex = resultDataString.LastIndexOf(endStr);
                // An end found only at index 0 cannot have a head before it, so it is handled like
                // a missing head.
                int headStrIndex = endStrIndex > 0 ? resultDataString.LastIndexOf(headStr, endStrIndex - 1) : -1;
                // Example with head "\n" and end "#": for "a#\n12#\n34#" the last end is at 9, the
                // head before it at 6, and the first end from 7 is at 9, so the payload is "34".
                endStrIndex = resultDataString.IndexOf(endStr, headStrIndex + headStr.Length);
                if (headStrIndex != -1 && endStrIndex != -1 && endStrIndex > headStrIndex)
                {
                    resultDataString = resultDataString.Substring(headStrIndex + headStr.Length, endStrIndex - (headStrIndex + headStr.Length));
                }
                else
                {
                    // A failed search still counts as a new read, so the empty string is passed on
                    // like any other payload.
                    resultDataString = "";
                    Debug.Log("未找到完整的以headStr和endStr包裹的数据，结果已清空");
                }
                // Set on every pass, so without the change filter the event fires for each read
                // even when the text repeats.
                resultDataStringIsNew = true;
                haveResultData = true;
                if (resultDataStringInterval > 0)
                {
                    yield return new WaitForSeconds(resultDataStringInterval);
                }
                else
                {
                    yield return 0;
                }
            }

            yield break;
        }

        /// <summary>
        /// 每帧执行事件流或接收值
        /// </summary>
        protected override void OnUpdateDrivingEvent()
        {
            base.OnUpdateDrivingEvent();
            if (resultDataStringIsNew)
            {
                //如果要求只在收到的数据发生变化时才驱动事件，如果为true，则只有当resultDataString与lastResultDataString不相等时才驱动事件，否则每次数据进来都驱动事件(接收到数据透传)
                if (onlyDriveWhenResultDataStringChange && resultDataString != lastResultDataString)
                {
                    if (resultDataString != null && drivingEventByDataString != null)
                    {
                        // The driven flag is discarded, so a listener's EndTransData stops the
                        // read loop and is not undone here.
                        DriveEventWithString(drivingEventByDataString, resultDataString, out _);
                    }
                    else
                    {
                        // The same message is logged whether the string or the event is missing.
                        Debug.Log($"resultDataString为空");
                    }
                }
                else if (!onlyDriveWhenResultDataStringChange)
                {
                    if (resultDataString != null && drivingEventByDataString != null)
                    {
                        DriveEventWithString(drivingEventByDataString, resultDataString, out _);
                    }
                    else
                    {
                        Debug.Log($"resultDataString为空");
                    }
                }
                // Updated whether or not the event fired, so change-only mode compares against the
                // previous read, not the previous drive.
                lastResultDataString = resultDataString;
                resultDataStringIsNew = false;
            }
        }

        public override void EndTransData()
        {
            base.EndTransData();
            // Stops the read loop, even one still waiting for the port, and releases the port;
            // Reset clears the lock, so StartTransData can open it again with one loop.
            StopAllCoroutines();
            dataPort.ClosePort();
            Reset();
        }
    }
}
