/*
 * Polls text from a SerialDataPort every 0.1 seconds, cuts out the latest complete packet, and
 * parses it into 6 ints and up to 14 bools. OnUpdateDrivingEvent pushes these to DispBoolToEvent
 * and UnityEvent targets by array index. Initialize must run first so that dataPort exists.
 * StartTransData opens the port, starts the read loop and locks, and EndTransData stops the loop
 * and closes the port. The loop and the event update share resultInts, resultBools and the
 * inherited transferring and haveResultData flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{

    /// <summary>
    /// The value field is internal, so Unity does not serialize it; only the driving type and event
    /// show in the inspector.
    /// </summary>
    [Serializable]
    public class BoolEvent
    {
        internal bool value;
        public BoolDrivingType boolDrivingType;
        public UnityEvent targetEvent;
    }

    [Serializable]
    public class IntEvent
    {
        internal bool value;
        public UnityEvent targetEvent;
    }


    /// <summary>
    /// 从Arduino获取bool值驱动事件
    /// </summary>
    public class WmhArduinoToBoolsInts : WormHoleBase
    {
        /// <summary>
        /// Arduino连接在电脑上的串口名称
        /// </summary>
        [Header("Arduino连接在电脑上的串口名称")]
        public string arduinoCOM = "COM4";

        /// <summary>
        /// Arduino的波特率
        /// </summary>
        [Header("Arduino的波特率")]
        public int arduinoBaute = 9600;


      

        /// <summary>
        /// 串口数据交互控制器
        /// </summary>
        private SerialDataPort dataPort = null;

        /// <summary>
        /// 转换与Arduino交互的数据
        /// </summary>
        private string tempString;

     
        /// <summary>
        /// 14个Bool检测结果
        /// </summary>
        protected bool[] resultBools = new bool[14];

        /// <summary>
        /// 6个Int检测结果
        /// </summary>
        protected int[] resultInts = new int[6];


        /// <summary>
        /// Arduino板子数字信号端(D2~D13)的bool值按数组顺序对应的驱动事件
        /// </summary>
        [Header("Arduino板子数字信号端(D2~D13)的bool值按数组顺序对应的驱动事件DispBoolToEvent")]
        public DispBoolToEvent[] drivingEventByBools;


        /// <summary>
        /// Arduino板子模拟信号端(A0-A5)的int值（0~1023）按数组顺序对应的驱动事件
        /// </summary>
        [Header("【方法参数必须是int值】Arduino板子模拟信号端(A0-A5)的int值（0~1023）按数组顺序对应的驱动事件")]
        public UnityEvent[] drivingEventByInts;


        #region 参数设置
        /// <summary>
        /// 设置串口名称
        /// </summary>
        /// <param name="comName"></param>
        public void SetCOM(string comName)
        {
            // This takes effect at the next StartTransData, which passes the name to
            // InitializePort.
            arduinoCOM = comName;
        }


        /// <summary>
        /// 设置解析约定的波特率
        /// </summary>
        /// <param name="baute"></param>
        public void SetBaute(int baute)
        {
            // As with SetCOM, a change applies only when the port is next initialized in
            // StartTransData.
            arduinoBaute = baute;
        }


        #endregion

        #region 初始化设置


        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

        
            // An existing component on the same GameObject is reused, so calling Initialize again
            // does not add a second port.
            if (dataPort == null)
            {
                dataPort = gameObject.GetComponent<SerialDataPort>();
            }

            if (dataPort == null)
            {
                dataPort = gameObject.AddComponent<SerialDataPort>();
            }
       
        }

        /// <summary>
        /// 开始数据传输 （通常初始化过数据、设置过数据之后调用）
        /// </summary>
        public void StartTransData()
        {
            /// 检测是否有锁，如果有锁就不进行传输

            if (lockIn == true)
            {

                // Returning here leaves the port and the read loop as they are.
                Debug.Log("数据虫洞入口处于锁定状态，执行完当前操作可以用Reset方法对其放开");
                return;

            }

            /// 开始数据传输
            OnStartTransData();


            // 设置串口解析参数
            dataPort.InitializePort(arduinoCOM, arduinoBaute);

            // 打开串口
            dataPort.OpenPort();

            // The coroutine starts before the port reports open; ProcessInfo waits for IsOpen
            // itself.
            StartCoroutine(ProcessInfo());


            // The lock makes further StartTransData calls return early, so a second loop and a
            // second port open are not started.
            LockIn();

        }

        /// <summary>
        /// 不断处理从Arduino获取到数据
        /// </summary>
        /// <returns></returns>
        IEnumerator ProcessInfo()
        {

            // 等待串口打开，然后才可以后续读写数据
            while (!dataPort.IsOpen)
            {
                // Yielding 0 waits one frame before checking the port again.
                yield return 0;

            }

            // 开始循环处理数据
            while (transferring == true)
            {




                ///  获取Arduino最新数据
                tempString = dataPort.GetLatestString();


                /// 截除最后一个 # 及其右侧所有字符  // BLE的数据为 “ 索引:123, 456, 789,1224,0,0#  索引: xxx|BBBBBBB#  索引: xxxx ”
                int specialSymbolEIndex = -1;
                // 反向遍历查找
                for (int i = tempString.Length - 1; i >= 0; i--)
                {
                    // For example, in "i:1,2|b:01#i:3,4|b:10#i:5" the last # is found, and
                    // removing from it leaves "i:1,2|b:01#i:3,4|b:10".
                    if (tempString[i] == '#')
                    {
                        specialSymbolEIndex = i;
                        break;
                    }
                }
                if (specialSymbolEIndex != -1)
                {
                    tempString = tempString.Remove(specialSymbolEIndex);
                }

                // 截除 换行符
                tempString = tempString.Replace("\n", "");

                // 可能数据不完整，丢弃不正常的数据
                if (tempString.Contains("#"))
                {
                   var splitStrings  = tempString.Split('#');
                   // Continuing the example, the last segment "i:3,4|b:10" is the newest complete
                   // packet.
                   tempString = splitStrings[splitStrings.Length - 1];
                }
                else
                {
                    // This branch also runs when the text had exactly one #; the packet before it
                    // is still parsed below.
                    Debug.Log("数据不完整的部分舍弃");
                }


                Debug.Log("tempString:" + tempString);


                /// 解析当前数据  tempString
                ParseResult(tempString);

                // The 0.1-second wait sets the polling rate while transferring stays true.
                yield return new WaitForSeconds(0.1f);




            }
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="_packet"></param>
        void ParseResult(string _packet)
        {

            // Text without | leaves the previous results and haveResultData unchanged.
            if (!_packet.Contains('|')) return;
            string[] parts = _packet.Split('|');

            // The ints are taken only when the part has one colon and exactly 6 comma-separated
            // values; otherwise the previous values stay. Text that is not a number makes
            // int.Parse throw, which ends the coroutine.
            string[] strings = parts[0].Split(':');
            if (strings.Length == 2)
            {
                strings = strings[1].Split(',');
                if (strings.Length == resultInts.Length)
                {

                    for (int i = 0, n = strings.Length; i < n; i++)
                    {
                        resultInts[i] = int.Parse(strings[i]);
                    }
                }
            }


            // Each character sets one bool, '1' for true and anything else for false. A shorter
            // flags string leaves later entries unchanged, and more than 14 characters run past
            // resultBools.
            strings = parts[1].Split(':');
            if (strings.Length == 2)
            {
                string flags = strings[1];
                for (int i = 0, n = flags.Length; i < n; i++)
                {

                    resultBools[i] = flags[i] == '1' ? true : false;

                }
            }

            /// 赋值检测结果为True
            haveResultData = true;

        }


        /// <summary>
        /// 根据检测结果驱动事件
        /// </summary>
        protected override void OnUpdateDrivingEvent()
        {

            // The base update runs first, before the targets are driven from the current results.
            base.OnUpdateDrivingEvent();

            // 针对Bools
            if (resultBools != null)
            {
                for (int i = 0, n = resultBools.Length; i < n; i++)
                {
                    // Results and targets are paired by index, so extra results or extra targets
                    // are skipped.
                    if (i < drivingEventByBools.Length && i >= 0)
                    {

                        // Targets whose GameObject is inactive in the hierarchy are skipped and
                        // get no value.
                        if (drivingEventByBools[i] != null && drivingEventByBools[i].gameObject.activeInHierarchy )
                        {
                            // Show receives the current bool on every pass through this method,
                            // not only when it changes.
                            drivingEventByBools[i].Show(resultBools[i]);                       
                            transferring = true;
                        }

                    }
                }
            }



            // 针对Ints
            if (resultInts != null)
            {
                for (int i = 0, n = resultInts.Length; i < n; i++)
                {
                    if (i < drivingEventByInts.Length && i >= 0)
                    {
                        // Each int, 0 to 1023 per the header, goes through DriveEventWithInt, and
                        // its out value is discarded.
                        if (drivingEventByInts[i] != null)
                        {

                            // 按间隔率赋值
                            DriveEventWithInt(drivingEventByInts[i], resultInts[i], out _);

                        }

                    }
                }
            }



        }


        /// <summary>
        /// 结束接收Arduino的数据传输
        /// </summary>
        public override void EndTransData()
        {

            // The base shutdown runs before the loop is stopped and the port is closed.
            base.EndTransData();
            // The read loop stops here too, even one still waiting for the port, so a new start
            // runs one loop.
            StopAllCoroutines();
            // The coroutines are already stopped at this point, so no loop reads from the port
            // after it closes.
            dataPort.ClosePort();

            /// 重置数据赋值为null/false
            Reset();


        }

        #endregion
    }
}
