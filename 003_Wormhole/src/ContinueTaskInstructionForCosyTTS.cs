using System;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// JSON body of a continue-task message, serialized with JsonUtility.
    /// </summary>
    [Serializable]
    public class ContinueTaskInstructionForCosyTTS
    {
        public Header header = new Header();
        public Payload payload = new Payload();

        /// <summary>
        /// _taskID is not used: the header always gets a new UUID from its constructor.
        /// </summary>
        public ContinueTaskInstructionForCosyTTS(string _content,string _taskID="")
        {
            header = new Header();
            payload = new Payload();
            payload.input.text = _content;
        }

        [Serializable]
        public class Header
        {
            public string action = "continue-task";
            public string task_id = "";
            public string streaming = "duplex";

            public Header()
            {
                task_id = GeneralUtility.UUIDGenerator.GenerateUUID();
            }
        }

        [Serializable]
        public class Payload
        {
            public TextInput input = new TextInput();
            
            [Serializable]
            public class TextInput
            {
                public string text="";
            }
        }
    }
}
