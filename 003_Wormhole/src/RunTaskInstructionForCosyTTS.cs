/*
 * Describes the run-task message that opens a speech-synthesis task. The header names the action,
 * task id and streaming mode, and the payload names the model, the task and the voice parameters.
 * Callers then set the text and voice and serialize it with JsonUtility.
 */
using System;
using UnityEngine;

namespace Wormhole
{
    [Serializable]
    public class RunTaskInstructionForCosyTTS
    {
        /// <summary>
        /// The field initializers build throwaway parts, including a UUID, which the constructor
        /// replaces.
        /// </summary>
        public Header header = new Header("");
        public Payload payload = new Payload();

        public RunTaskInstructionForCosyTTS(string _model = "cosyvoice-v1", string _task_id = "",string _streaming = "duplex")
        {
            // An empty _task_id makes the header generate a UUID, and callers read header.task_id
            // afterwards to learn which id the task will use.
            header = new Header(_task_id);
            header.streaming = _streaming;
            payload = new Payload();
            // Overwrites the payload's default model, so _model decides what is sent.
            payload.model = _model;
        }

        [Serializable]
        public class Header
        {
            public string action = "run-task";
            public string task_id = "";
            public string streaming = "duplex";

            public Header(string _task_id="")
            {
                if (string.IsNullOrEmpty(_task_id))
                {
                    task_id = GeneralUtility.UUIDGenerator.GenerateUUID();
                    return;
                }
                task_id = _task_id;
            }
        }

        [Serializable]
        public class Payload
        {
            public string model = "cosyvoice-v1";
            /// <summary>
            /// task_group, task and function together name the speech-synthesis call, and no
            /// constructor argument changes them.
            /// </summary>
            public string task_group = "audio";
            public string task = "tts";
            public string function = "SpeechSynthesizer";
            public TextInput input = new TextInput();
            public Parameters parameters = new Parameters();
            
            [Serializable]
            public class TextInput
            {
                public string text;
            }

            /// <summary>
            /// Speech options sent as the payload's parameters object. rate and pitch are int
            /// fields, so they serialize as whole numbers.
            /// </summary>
            [Serializable]
            public class Parameters
            {
                /*
                生成的文字类型。取值范围：
                PlainText：文字类型为纯文字
                SSML：文本类型为SSML文本
                */
                public string text_type = "PlainText";
                
                /*
                合成音频的音色。
                */
                public string voice = "longxiaochun";
            
                /*
                合成音频的格式。默认pcm
                取值范围：
                pcm
                wav
                mp3
                */
                public string format = "wav";
                
                /*
                合成音频的采样率，单位为 Hz。合成音频的采样率。数值越小合成越快。如返回音频没有杂音，可降低采样率再尝试。不传入默认使用22050
                取值范围（单位：Hz）：
                8000
                16000
                22050
                24000
                44100
                48000。
                */
                public int sample_rate = 22050;
                
                /*
                合成音频的音量，取值范围：0~100。
                */
                public int volume = 50;
                
                /*
                合成音频的语速，取值范围：0.5~2。
                以1.0倍速为基准，取值0.5~1.0表示降低合成语速，取值1.0~2.0表示提高合成语速。
                */
                public int rate = 1;
                
                /*
                合成音频的语调，取值范围0.5~2，1是默认值（非必要不要修改，修改过度导致声音怪异）
                */
                public int pitch = 1;
            }
        }
    }
}
