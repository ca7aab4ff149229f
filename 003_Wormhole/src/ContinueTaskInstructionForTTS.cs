/*
 * Builds the messages that feed text to a running speech task or close it. One constructor makes
 * continue-task with text; the other uses the same shape for finish-task with no text.
 */
using System;
using UnityEngine;

namespace Wormhole
{
    [Serializable]
    public class ContinueTaskInstructionForTTS
    {
        public Header header = new Header("");
        public Payload payload = new Payload();

        public ContinueTaskInstructionForTTS(string _content,string taskID="")
        {
            header = new Header(taskID);
            payload = new Payload();
            payload.input.text = _content;
        }

        /// <summary>
        /// By C# overload rules, a call with one string argument, or with none, binds here rather
        /// than to the text constructor. It then builds finish-task and uses that string as the
        /// task id.
        /// </summary>
        public ContinueTaskInstructionForTTS(string taskID="")
        {
            header = new Header(taskID);
            header.action = "finish-task";
            payload = new Payload();
        }

        [Serializable]
        public class Header
        {
            public string action = "continue-task";
            public string task_id = "";
            public string streaming = "duplex";

            public Header(string _taskID="")
            {
                // An empty id gets a new UUID; any other id is kept, so the message joins that
                // task.
                if (string.IsNullOrEmpty(_taskID))
                {
                    task_id = GeneralUtility.UUIDGenerator.GenerateUUID();
                    return;
                }
                task_id = _taskID;
            }
        }

        [Serializable]
        public class Payload
        {
            public TextInput input = new TextInput();
            
            [Serializable]
            public class TextInput
            {
                //允许为空，开始的时候传空单词会报错
                public string text;
            }
        }
    }
}
