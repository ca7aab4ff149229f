using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Wormhole
{
    /// <summary>
    /// HTTP数据站
    /// </summary>
    public class HTTPDataPort : DataPortBase
    {
        /// <summary>
        /// 端口名
        /// </summary>
        public string portName;

        /// <summary>
        /// 波特率
        /// </summary>
        public int baudRate;

        /// <summary>
        /// 数据位
        /// </summary>
        public int dataBits = 8;

        /// <summary>
        /// 停止位
        /// </summary>
        public StopBits stopBits = StopBits.One;

        /// <summary>
        /// 校验
        /// </summary>
        public Parity parity;

        /// <summary>
        /// 串口
        /// </summary>
        private SerialPort serialPort;

        public override bool IsOpen => serialPort != null && serialPort.IsOpen;

        /// <summary>
        /// 读取端口数据线程
        /// </summary>
        private Thread readThread;

        /// <summary>
        /// 数据站是否启用
        /// </summary>
        internal bool isRunning { get; private set; } = false;

        /// <summary>
        /// 数据列表
        /// </summary>
        internal List<byte[]> bytesList { get; private set; }

        /// <summary>
        /// Nothing starts on its own; the port opens only through InitializePort.
        /// </summary>
        private void Start()
        {
        }

        /// <summary>
        /// 初始化数据站
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        internal void InitializePort(string portName, int baudRate, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {
            try
            {
                // Built on a SerialPort with the given settings.
                serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                serialPort.Handshake = Handshake.None;
                // 1024 bytes as the driver receive buffer.
                serialPort.ReadBufferSize = 1024;//把端口的缓冲区放到1K 
                serialPort.DtrEnable = true;//设置DTREnable属性为true 
                serialPort.Open();
            }
            catch (Exception e)
            {

                // Open failures are only logged; the component keeps running with the port closed.
                Debug.LogError("雷达初始化失败: " + e.Message);
            }
        }

        // Update is called once per frame
        void Update()
        {


        }
        public override void ClosePort()
        {
            serialPort?.Close();
        }

        /// <summary>
        /// 销毁时关闭串口，释放设备
        /// </summary>
        private void OnDestroy()
        {
            ClosePort();
        }
    }
}
