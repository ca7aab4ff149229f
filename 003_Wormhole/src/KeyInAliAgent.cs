/*
 * Request body for the agent streaming call: a prompt input plus parameters.
 * WmhQStringToAStringStreamByAliAgent serializes it with JsonUtility, so the field names are the
 * JSON keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace Wormhole
{
    [Serializable]
    public class KeyInAliAgent
    {
        /// <summary>
        /// AI聊天输入参数
        /// </summary>
        public KeyInAliAgent(string _prompt, string _session_id, string _memory_id, bool _stream = false, bool _has_thoughts = false)
        {
            input = new AgentInput() { prompt = _prompt };
            // A null or empty session id or memory id is not copied, so that field keeps its
            // default.
            if (!string.IsNullOrEmpty(_session_id))
            {
                input.session_id = _session_id;
            }
            if (!string.IsNullOrEmpty(_memory_id))
            {
                input.memory_id = _memory_id;
            }
            // The _stream argument becomes incremental_output, which asks for the answer in
            // pieces.
            parameters = new Parameters() { incremental_output = _stream, has_thoughts = _has_thoughts };
        }


        [Serializable]
        public class AgentInput
        {
            public string prompt;
            public string session_id;
            public string memory_id;
            [SerializeField]
            public Dictionary<string, string> biz_params;
        }


        [Serializable]
        public class Parameters
        {
            public bool incremental_output;
            public bool has_thoughts;
        }


        public AgentInput input;
        public Parameters parameters;

    }
}
