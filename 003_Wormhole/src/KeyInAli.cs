/*
 * Request body for a chat completion call. JsonUtility serializes it, so the field names are the
 * JSON keys.
 */
using System;


namespace Wormhole
{
    [Serializable]
    public class KeyInAli
    {
        /// <summary>
        /// AI聊天输入参数
        /// </summary>
        public KeyInAli(string _model, string[] _contents, string[] _roles, bool _stream = false)
        {
            model = _model;
            messages = new Message[_contents.Length];
            // The contents set the message count and roles pair with them by index. A missing role
            // becomes "user" and extra roles are dropped, so 3 contents with roles {"system"} give
            // system, user, user.
            for (int i = 0; i < _contents.Length; i++)
            {
                if (i >= _roles.Length)
                {
                    messages[i] = new Message() { role = "user", content = _contents[i] };
                }
                else
                {
                    messages[i] = new Message() { role = _roles[i], content = _contents[i] };
                }
            }

            stream = _stream;
        }

        [Serializable]
        public class Message
        {
            public string role = "user";
            public string content = "";
        }

        public Message[] messages;
        public bool stream;
        public string model = "";
    }

}
