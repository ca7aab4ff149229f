/*
 * Writes PCM audio to WAV files and turns WAV bytes back into Unity AudioClips, with conversions
 * between float samples and 8- or 16-bit PCM bytes and a peak-based silence check. Both SaveWav
 * overloads write the 44-byte header through WriteWavHeader and then the sample bytes, in that
 * order, into one new file stream. ToAudioClip reads header fields at fixed offsets and passes the
 * bytes after the header to ByteArrayToFloatArray. IsSilent also updates the static
 * maxVolumeHistory, which every caller shares.
 */
using System;
using System.IO;
using UnityEngine;

namespace Wormhole
{
    public  class SoundUtility
    {
        /// <summary>
        /// 历史最大响度
        /// </summary>
        private static float maxVolumeHistory;


        /// <summary>
        /// 将byte[]数组保存为WAV文件
        /// </summary>
        /// <param name="filePath">WAV文件保存路径</param>
        /// <param name="audioData">字节数组格式的音频数据</param>
        /// <param name="sampleRate">采样率</param>
        /// <param name="channels">声道数</param>
        /// <param name="bitsPerSample">每个采样的位数（16）</param>
        public static void SaveWav(string filePath, byte[] audioData, int sampleRate, int channels, int bitsPerSample)
        {
            // FileMode.Create truncates an existing file. The using block disposes the stream even
            // when a write throws.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                // The header expects a count of samples, not bytes. For example, 32000 bytes at 16
                // bits gives 16000, which WriteWavHeader multiplies back to 32000. A bitsPerSample
                // below 8 makes the divisor zero and throws DivideByZeroException.
                WriteWavHeader(fs, audioData.Length / (bitsPerSample / 8), sampleRate, channels, bitsPerSample);
                // The bytes go out unchanged, so they must already be in the format the header
                // declares.
                WriteAudioData(fs, audioData);
            }
        }

        /// <summary>
        /// 将float[]数组保存为WAV文件
        /// </summary>
        /// <param name="filePath">WAV文件保存路径</param>
        /// <param name="samples">float格式的音频数据</param>
        /// <param name="sampleRate">采样率</param>
        public static void SaveWav(string filePath, float[] samples, int sampleRate)
        {
            // There is one 16-bit sample per float, so the array length is also the sample count
            // the header needs.
            short[] pcmData = new short[samples.Length];
            // 将样本值从[-1.0, 1.0]转换为[-32768, 32767]
            for (int i = 0; i < samples.Length; i++)
            {
                // The cast truncates toward zero: 0.5 becomes 16383 and -1.0 becomes -32767.
                pcmData[i] = (short)(samples[i] * short.MaxValue);
            }
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                // The format is fixed at mono 16-bit, so these arguments must match the two bytes
                // per sample that WritePcmData writes.
                WriteWavHeader(fs, pcmData.Length, sampleRate, 1, 16); // 单声道，16位
                WritePcmData(fs, pcmData);
            }
        }

        /// <summary>
        /// dataLength counts samples of all channels together. For example, 44100 Hz, 2 channels
        /// and 16 bits give byteRate 176400 and blockAlign 4. Then 1000 samples give subchunk2Size
        /// 2000 and totalSize 2036.
        /// </summary>
        private static void WriteWavHeader(FileStream fs, int dataLength, int sampleRate, int channels, int bitsPerSample)
        {
            int byteRate = sampleRate * channels * (bitsPerSample / 8);
            int blockAlign = channels * (bitsPerSample / 8);
            int subchunk2Size = dataLength * (bitsPerSample / 8);
            // 36 is the header size after the 8-byte RIFF id and size fields, so the whole header
            // is 44 bytes and sample data starts at offset 44.
            int totalSize = 36 + subchunk2Size;

            // RIFF 头部标识符
            fs.Write(System.Text.Encoding.UTF8.GetBytes("RIFF"), 0, 4);

            // RIFF 块长度
            fs.Write(BitConverter.GetBytes(totalSize), 0, 4);

            // RIFF 类型标识符
            fs.Write(System.Text.Encoding.UTF8.GetBytes("WAVE"), 0, 4);

            // 格式块标识符
            fs.Write(System.Text.Encoding.UTF8.GetBytes("fmt "), 0, 4);

            // 格式块长度（16字节）
            fs.Write(BitConverter.GetBytes(16), 0, 4);

            // 格式类型（1表示PCM）
            fs.Write(BitConverter.GetBytes((short)1), 0, 2);

            // 声道数
            fs.Write(BitConverter.GetBytes((short)channels), 0, 2);

            // 采样率
            fs.Write(BitConverter.GetBytes(sampleRate), 0, 4);

            // 数据传输速率（采样率 * 声道数 * 位数 / 8）
            fs.Write(BitConverter.GetBytes(byteRate), 0, 4);

            // 每个采样的字节数（声道数 * 位数 / 8）
            fs.Write(BitConverter.GetBytes((short)blockAlign), 0, 2);

            // 位数（16）
            fs.Write(BitConverter.GetBytes((short)bitsPerSample), 0, 2);

            // 数据块标识符（data）
            fs.Write(System.Text.Encoding.UTF8.GetBytes("data"), 0, 4);

            // 数据块长度
            fs.Write(BitConverter.GetBytes(subchunk2Size), 0, 4);
        }

        /// <summary>
        /// Each short becomes two bytes, so the data chunk holds exactly pcmData.Length * 2 bytes,
        /// matching subchunk2Size.
        /// </summary>
        private static void WritePcmData(FileStream fs, short[] pcmData)
        {
            foreach (short sample in pcmData)
            {
                // BitConverter uses the machine's byte order, which matches the little-endian WAV
                // layout on little-endian hosts.
                fs.Write(BitConverter.GetBytes(sample), 0, 2);
            }
        }

        private static void WriteAudioData(FileStream fs, byte[] audioData)
        {
            fs.Write(audioData, 0, audioData.Length);
        }


        /// <summary>
        /// 将WAV文件数据转换为AudioClip
        /// </summary>
        /// <param name="wavFileData">WAV文件的数据</param>
        /// <param name="isHead">是否是首包数据?</param>
        /// <returns></returns>
        public static AudioClip  ToAudioClip(byte[] wavFileData, bool isHead = false)
        {
            // The offsets follow the layout WriteWavHeader produces: channels at 22, sample rate
            // at 24 and bits per sample at 34. The input needs at least 36 bytes for these reads.
            int sampleRate = BitConverter.ToInt32(wavFileData, 24);
            int channels = BitConverter.ToInt16(wavFileData, 22);
            int dataLength = BitConverter.ToInt32(wavFileData, 28);
            int bitsPerSample = BitConverter.ToInt16(wavFileData, 34);

            // 计算音频数据的起始位置（WAV头部加上元数据部分长度44字节）
            int dataStart = 44;
            // The data chunk is taken to start right at byte 44, as written by WriteWavHeader.
            // Input shorter than 44 bytes gives a negative length, and the array allocation
            // throws.
            int dataLengthInBytes = wavFileData.Length - dataStart;
            byte[] audioData = new byte[dataLengthInBytes];
            Array.Copy(wavFileData, dataStart, audioData, 0, dataLengthInBytes);

            // 创建新的AudioClip
            AudioClip audioClip = AudioClip.Create("StreamedAudio", dataLengthInBytes / channels / (bitsPerSample / 8), channels, sampleRate, false);
            // The clip expects channels values per frame, interleaved as in the WAV data.
            float[] floatArray = new float[dataLengthInBytes / (channels * (bitsPerSample / 8)) * channels];
            // The samples are filled interleaved by channel. For example, 8820 bytes of 16-bit
            // stereo give 2205 frames and 4410 floats, matching the clip length times channels.
            ByteArrayToFloatArray(audioData, floatArray, channels, bitsPerSample);

            // The data is written from offset 0, and the float count equals frames times channels,
            // so it fills the whole clip.
            audioClip.SetData(floatArray, 0);
            return audioClip;  
        }

        /// <summary>
        /// 从float数组转换为字节数组格式
        /// </summary>
        /// <param name="audioData"></param>
        /// <param name="bitsPerSample"></param>
        /// <returns></returns>
        public static byte[] ConvertFloatArrayToByteArray(float[] audioData, int bitsPerSample)
        {
            // Only 8-bit and 16-bit output is actually written; any other bitsPerSample gives an
            // array sized differently from the two bytes written per sample.
            byte[] byteArray = new byte[audioData.Length * (bitsPerSample / 8)];
            int byteIndex = 0;

            for (int i = 0; i < audioData.Length; i++)
            {
                // 8-bit output maps -1.0 to 1, 0 to 128 and 1.0 to 255.
                if (bitsPerSample == 8)
                {
                    byteArray[byteIndex] = (byte)(audioData[i] * 127 + 128); // 8位PCM为无符号[0, 255]，128为静音
                    byteIndex += 1;
                    continue;
                }
                // For example, 0.5 becomes 16383 (0x3FFF).
                short sample = (short)(audioData[i] * short.MaxValue);
                // The low byte is stored first (0xFF, then 0x3F), giving little-endian order on
                // any machine.
                byteArray[byteIndex] = (byte)(sample & 0xFF);
                byteArray[byteIndex + 1] = (byte)((sample >> 8) & 0xFF);
                byteIndex += 2;
            }

            return byteArray;
        }

        /// <summary>
        /// 从字节数组格式转换为float数组
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="floatArray"></param>
        /// <param name="channels"></param>
        /// <param name="bitsPerSample"></param>
        public static void ByteArrayToFloatArray(byte[] byteArray, float[] floatArray, int channels, int bitsPerSample)
        {
            // Whole frames times channels: the loop reads one sample of one channel per step.
            int samples = byteArray.Length / (channels * (bitsPerSample / 8)) * channels;
            int byteIndex = 0;

            // Bytes of a trailing partial frame are not read. Entries of floatArray beyond the
            // sample count stay unchanged.
            for (int i = 0; i < samples; i++)
            {
                if (bitsPerSample == 16)
                {
                    short sample = BitConverter.ToInt16(byteArray, byteIndex);
                    // Dividing by 32768 maps -32768 to exactly -1.0 and 32767 to about 0.99997.
                    floatArray[i] = sample / 32768f;
                    byteIndex += 2;
                }
                else if (bitsPerSample == 8)
                {
                    byte sample = byteArray[byteIndex];
                    floatArray[i] = (sample - 128) / 128f; // 8位PCM通常是[0, 255]范围，需要将其转换为[-1.0, 1.0]
                    byteIndex += 1;
                }
                else
                {
                    // This returns at the first sample, so floatArray is left unchanged for any
                    // unsupported bit depth.
                    Debug.LogError("Unsupported bits per sample: " + bitsPerSample);
                    return;
                }
            }
        }


        /// <summary>
        /// 简陋的检测是否有音量
        /// </summary>
        /// <param name="_samples">数据源</param>
        /// <param name="silenceThreshold">音量标准值</param>
        /// <returns></returns>
        public static bool IsSilent(float[] _samples, float silenceThreshold)
        {
            // The peak is taken over absolute values, so negative swings count as loud too.
            float peakAmplitude = 0f;
            // An empty array leaves the peak at 0.
            for (int i = 0; i < _samples.Length; i++)
            {
                float sampleAmplitude = Mathf.Abs(_samples[i]);
                if (sampleAmplitude > peakAmplitude)
                {
                    peakAmplitude = sampleAmplitude;
                }
            }

            // 判断是否超出我们记录的最大历史值
            if (peakAmplitude > maxVolumeHistory)
            {
                // This value only grows, and this class never resets it. It is only logged.
                maxVolumeHistory = peakAmplitude;
                Debug.Log("累计历史最大值 : " + maxVolumeHistory);
            }
            // The comparison is strict, so a peak equal to the threshold counts as not silent. An
            // empty array is silent whenever the threshold is positive.
            return peakAmplitude < silenceThreshold;
        }

 
    }

}
