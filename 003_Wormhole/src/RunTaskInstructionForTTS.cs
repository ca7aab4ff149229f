/*
 * Describes a run-task message for a speech task whose default streaming mode is out. It matches
 * RunTaskInstructionForCosyTTS except for that default and two timestamp flags among the
 * parameters. The constructor fills the header id, the streaming mode and the model, and the text
 * and voice are set afterwards.
 */
using System;
using static Wormhole.GeneralUtility;
using SimpleJSON;
using UnityEngine;

namespace Wormhole
{
    [Serializable]
    public class RunTaskInstructionForTTS
    {
        public Header header = new Header("");
        public Payload payload = new Payload();

        /// <summary>
        /// Any _streaming value, such as duplex, replaces the header's out default.
        /// </summary>
        public RunTaskInstructionForTTS(string _model = "cosyvoice-v1", string _task_id = "",string _streaming = "out")
        {
            header = new Header(_task_id);
            header.streaming = _streaming;
            payload = new Payload();
            payload.model = _model;
        }

        [Serializable]
        public class Header
        {
            public string action = "run-task";
            public string task_id = "";
            public string streaming = "out";

            public Header(string _task_id="")
            {
                // With an empty id a new UUID is made, so two instructions built without an id
                // carry different ids.
                if (string.IsNullOrEmpty(_task_id))
                {
                    task_id = UUIDGenerator.GenerateUUID();
                    return;
                }
                task_id = _task_id;
            }
        }

        [Serializable]
        public class Payload
        {
            public string model = "cosyvoice-v1";
            public string task_group = "audio";
            public string task = "tts";
            public string function = "SpeechSynthesizer";
            public TextInput input = new TextInput();
            public Parameters parameters = new Parameters();
            
            [Serializable]
            public class TextInput
            {
                
                //允许为空，开始的时候传空单词会报错
                public string text;
            }

            /// <summary>
            /// Same voice defaults as the duplex version. The two timestamp flags default to false,
            /// so JsonUtility writes them as false unless they are set.
            /// </summary>
            [Serializable]
            public class Parameters
            {
                public string text_type = "PlainText";
                public string voice = "longxiaochun";
                public string format = "wav";
                public int sample_rate = 22050;
                public int volume = 50;
                public int rate = 1;
                public int pitch = 1;
                
                //默认为false 
                public bool word_timestamp_enabled;
                //默认为false
                public bool phoneme_timestamp_enabled;
            }
        }
    }
}
