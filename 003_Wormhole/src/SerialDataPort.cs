using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 串口通讯数据站
    /// </summary>
    public class SerialDataPort : DataPortBase
    {
        /// <summary>
        /// 端口名
        /// </summary>
        public string portName;

        /// <summary>
        /// 波特率(可选)
        /// </summary>
        public int baudRate = 9600;

        /// <summary>
        /// 数据位(可选)
        /// </summary>
        public int dataBits = 8;

        /// <summary>
        /// 停止位(可选)
        /// </summary>
        public StopBits stopBits = StopBits.One;

        /// <summary>
        /// 校验(可选)
        /// </summary>
        public Parity parity;

        /// <summary>
        /// 串口
        /// </summary>
        private SerialPort serialPort;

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
        internal List<byte> bytesList { get; private set; } = new List<byte>();

        /// <summary>
        /// 数据列表的最大数据数
        /// </summary>
        public int maxCountOfBytesList = 100;

        /// <summary>
        /// Derived from the live port instead of the stored base flag, so it also reflects a Close
        /// made elsewhere.
        /// </summary>
        public override bool IsOpen => serialPort != null && serialPort.IsOpen;

        private bool clearList;

        /// <summary>
        /// Nothing starts on its own; InitializePort and then OpenPort must be called.
        /// </summary>
        private void Start()
        {

        }

        /// <summary>
        /// 初始化数据站
        /// </summary>
        /// <param name="_portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        internal void InitializePort(string _portName, int baudRate, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {
            try
            {
                portName = _portName;
                // Only builds the port; OpenPort does the opening.
                serialPort = new SerialPort(_portName, baudRate, parity, dataBits, stopBits)
                {
                    Handshake = Handshake.None,
                    ReadBufferSize = 4096,//把端口的缓冲区放到4K 
                    DtrEnable = true,
                };
            }
            catch (Exception e)
            {
                Debug.LogError("串口初始化失败: " + e.Message);
            }
        }

        /// <summary>
        /// 开启串口数据站
        /// </summary>
        internal void OpenPort()
        {
            try
            {
                // The second call on an already open port is a no-op, so only one reader thread is
                // started per open.
                if (serialPort != null && !serialPort.IsOpen)
                {
                    serialPort.Open();
                    isRunning = true;
                    // The reader loop ends at ClosePort, or when a newer thread has replaced it.
                    readThread = new Thread(new ThreadStart(ReceiveData));//启动线程不断监测串口        
                    readThread.Start();
                }
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
            }
        }

        /// <summary>
        /// 关闭数据站
        /// </summary>
        public override void ClosePort()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                isRunning = false;
                serialPort.Close();
            }
        }

        /// <summary>
        /// 开启线程后不断读取消息
        /// </summary>
        internal void ReceiveData()
        {
            while (isRunning && readThread == Thread.CurrentThread)
            {
                // Once the buffer passes the limit, everything before the last CR or LF is dropped,
                // keeping that CR or LF (it may be a frame's head) and the tail after it. Example:
                // limit 100, 120 bytes, last LF at index 109 leaves 11 bytes. With no CR or LF the
                // list keeps growing. A limit of 0 or less disables trimming.
                if (bytesList.Count > maxCountOfBytesList && maxCountOfBytesList > 0)
                {
                    int eolIndex = -1;

                    // 从后向前查找换行符（EOL字符），这通常是指'\n'（10）、'\r'（13）或者'\r\n'（13 10）等回车换行的表示
                    for (int i = bytesList.Count - 1; i >= 0; i--)
                    {
                        if (bytesList[i] == 0x0A || bytesList[i] == 0x0D) // EOL字符检查
                        {
                            eolIndex = i;
                            break;
                        }
                    }

                    if(eolIndex!=-1)
                        lock (bytesList) bytesList.RemoveRange(0, eolIndex);
                }

                // serialPort is dereferenced without a null check, so it must have been built
                // first.
                if (serialPort.IsOpen)
                {
                    try
                    {
                        int bytes = serialPort.BytesToRead;
                        if (bytes > 0)
                        {
                            byte[] byteRead = new byte[bytes];
                            serialPort.Read(byteRead, 0, bytes);
                            if (byteRead != null && byteRead.Length != 0)
                                lock (bytesList) bytesList.AddRange(byteRead);
                        }
                    }
                    catch (Exception ex)
                    {
                        // ClosePort/OnDisable 先置 isRunning 为 false 再关串口：读取时被关闭则线程安静结束
                        if (!isRunning)
                            break;
                        Debug.Log(ex.Message);
                    }
                }
                // Polls about ten times a second; each pass reads all bytes pending at that
                // moment.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns the whole buffer as text, not just the last line; an empty buffer gives "".
        /// Reads under the lock the reader thread takes to change the buffer.
        /// </summary>
        internal string GetLatestString()
        {
            lock (bytesList)
            {
                if (bytesList.Count > 0)
                {
                    return ConvertBytesToString(bytesList);
                }
            }
            return "";
        }

        /// <summary>
        /// Each byte becomes one char, so ASCII comes through as is while multi-byte encodings such
        /// as UTF-8 do not decode.
        /// </summary>
        private string ConvertBytesToString(List<byte> data)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < data.Count; i++)
            {
                sb.Append((char)data[i]);
            }

            // TrimEnd removes the trailing CR and LF and spaces; the leading ones stay, as a frame's
            // head may be one (WmhSerialToDataString's default head is "\n").
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// 雷达数据发送
        /// </summary>
        /// <param name="bts">要发送的字节</param>
        internal void SendData(byte[] bts)
        {
            // Throws if InitializePort was never called, because serialPort would be null.
            if (serialPort.IsOpen)
            {
                Debug.LogFormat("串口{0}发送数据,波特率:{1}", portName, baudRate);
                serialPort.Write(bts, 0, bts.Length);
                Debug.Log("雷达开始扫描");
            }
        }

        /// <summary>
        /// 串口关闭
        /// </summary>
        private void OnDisable()
        {
            // Closes when the component is disabled, and ends the reader thread.
            if (serialPort != null && serialPort.IsOpen)
            {
                isRunning = false;
                serialPort.Close();
            }
        }
    }
}
