/*
 * Describes a continue-task message that carries one more piece of text into a duplex speech task
 * already started; JsonUtility.ToJson turns its fields one-to-one into the JSON that is sent.
 */
using System;
using UnityEngine;

namespace Wormhole
{
    [Serializable]
    public class ContinueTaskInstructionForCosyTTS
    {
        public Header header = new Header();
        public Payload payload = new Payload();

        /// <summary>
        /// The header carries _taskID, the running task's id; without one it gets a new UUID.
        /// </summary>
        public ContinueTaskInstructionForCosyTTS(string _content,string _taskID="")
        {
            header = new Header();
            // With an empty _taskID the header keeps the fresh UUID made by Header(), so the id
            // then names no task started earlier.
            if (!string.IsNullOrEmpty(_taskID)) header.task_id = _taskID;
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
                // Every Header starts with a new UUID, and the owner's constructor overwrites it
                // when it is given an id.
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
