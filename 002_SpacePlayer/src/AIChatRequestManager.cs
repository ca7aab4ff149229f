/*
 * Holds connection settings for several AI services, entered in the inspector, and gives each
 * requesting object the block that matches its type. A scene object sets the static Instance in
 * Awake. Callers then pass an array of ISetAIAuth implementers to SetAIConfigForSource. That
 * method first checks that SpacePlayerManager has a space whose machine code contains no dot. It
 * then asks each implementer for its type string and returns a brace-wrapped text of key/value
 * lines built from the matching group of fields. The fields are only read, never changed here, so
 * the text reflects whatever the inspector held at call time.
 */
using UnityEngine;
using UnityEngine.Networking;
using Wormhole;

namespace SpacePlayer
{
    /// <summary>
    /// AI通讯对象的管理脚本，负责向AI组件传递请求配置信息
    /// </summary>
    [System.Serializable]
    public class AIChatRequestManager : MonoBehaviour
    {
        /// <summary>
        /// Settings for the WmhMicrophoneToStringByAli type. Each field group in this class feeds
        /// one case of the switch in SetAIConfigForSource, and an empty field is still sent as an
        /// empty quoted value.
        /// </summary>
        [Header("音频转文字的请求参数,从阿里云获取,url、apikey、workspace、model为必填项")]
        [SerializeField]
        private string urlForWmhMicrophoneToStringByAliCfg = "";
        [SerializeField]
        private string apiKeyForWmhMicrophoneToStringByAliCfg = "";
        [SerializeField]
        private string userAgentForWmhMicrophoneToStringByAliCfg = "";
        [SerializeField]
        private string workspaceForWmhMicrophoneToStringByAliCfg = "";
        [SerializeField]
        private string dataInspectionForWmhMicrophoneToStringByAliCfg = "";

        /// <summary>
        /// This group has no workspace, user agent or data inspection entries, so its text carries
        /// only url, apiKey and model.
        /// </summary>
        [Header("大模型非流式问答请求参数,从阿里云获取,url、apikey、workspace、model为必填项")]
        [SerializeField]
        private string urlForWmhQStringToAStringByAli = "";
        [SerializeField]
        private string apiKeyForWmhQStringToAStringByAli = "";
        [SerializeField]
        private string modelForWmhQStringToAStringByAli = "";

        [Header("大模型问答流式回答请求参数,从阿里云获取,url、apikey、model为必填项")]
        [SerializeField]
        private string urlForWmhQStringToAStringStreamByAli = "";
        [SerializeField]
        private string apiKeyForWmhQStringToAStringStreamByAli = "";
        [SerializeField]
        private string modelForWmhQStringToAStringStreamByAli = "";

        /// <summary>
        /// Group for the WmhQStringToAStringStreamByAliAgent type, kept separate from the stream
        /// group above so the two types can use different endpoints, keys or models.
        /// </summary>
        [Header("大模型问答流式回答请求参数,从阿里云获取,url、apikey、model为必填项")]
        [SerializeField]
        private string urlForWmhQStringToAStringStreamByAliAgent = "";
        [SerializeField]
        private string apiKeyForWmhQStringToAStringStreamByAliAgent = "";
        [SerializeField]
        private string modelForWmhQStringToAStringStreamByAliAgent = "";

        [Header("文本转语音请求参数,从阿里云获取,url、apikey、workspace、model为必填项")]
        [SerializeField]
        private string urlForWmhStringToSoundByAli = "";
        [SerializeField]
        private string apiKeyForWmhStringToSoundByAli = "";
        [SerializeField]
        private string workspaceForWmhStringToSoundByAli = "";
        [SerializeField]
        private string modelForWmhStringToSoundByAli = "";
        [SerializeField]
        private string userAgentForWmhStringToSoundByAli = "";
        /// <summary>
        /// Starts as "enable" here and in the Sambert stream group, while the microphone group's
        /// dataInspection starts empty.
        /// </summary>
        [SerializeField]
        private string dataInspectionForWmhStringToSoundByAli = "enable";

        [Header("文本转流式语音请求参数,从阿里云获取,url、apikey、workspace、model为必填项")]
        [SerializeField]
        private string urlForWmhStringToSoundStreamByAliSambert = "";
        [SerializeField]
        private string apiKeyForWmhStringToSoundStreamByAliSambert = "";
        [SerializeField]
        private string workspaceForWmhStringToSoundStreamByAliSambert = "";
        [SerializeField]
        private string modelForWmhStringToSoundStreamByAliSambert = "";
        [SerializeField]
        private string userAgentForWmhStringToSoundStreamByAliSambert = "";
        [SerializeField]
        private string dataInspectionForWmhStringToSoundStreamByAliSambert = "enable";

        /// <summary>
        /// Refers to the last AIChatRequestManager that ran Awake, so a second instance in the
        /// scene replaces the first.
        /// </summary>
        public static AIChatRequestManager Instance { get; set; }

        private void Awake()
        {
            //若已存在实例则先置空，再指向当前对象
            if (Instance != null)
                Instance = null;
            Instance = this;
        }
        /// <summary>
        /// 设置SpaceSource里对象的AI配置信息
        /// </summary>
        /// <param name="setAIAuths"></param>
        public void SetAIConfigForSource(ISetAIAuth[] setAIAuths)
        {
            // A null array is ignored without a warning; an empty array passes the checks below
            // and the loop does nothing.
            if (setAIAuths == null) return;
            // Without a SpacePlayerManager the method returns silently. With one, a missing space
            // or a machine code containing a dot logs the same warning, and no object receives
            // settings.
            if (SpacePlayerManager.Instance != null)
            {
                if (SpacePlayerManager.Instance.space != null)
                {
                    if (SpacePlayerManager.Instance.space.machineCode.Contains("."))
                    {
                        Debug.LogWarning("AI功能需要机器码授权方可正常使用");
                        return;
                    }
                }
                else
                {
                    Debug.LogWarning("AI功能需要机器码授权方可正常使用");
                    return;
                }
            }
            else return;
            for (int i = 0, count = setAIAuths.Length; i < count; i++)
            {
                string authInfo;
                // Type strings not listed below fall through the switch, which has no default, so
                // that object is skipped and keeps whatever settings it had.
                switch (setAIAuths[i].GetAIType())
                {
                    case "WmhMicrophoneToStringByAli":
                        authInfo = "{";
                        authInfo += "\nurl : \"" + urlForWmhMicrophoneToStringByAliCfg + "\"";
                        authInfo += "\napiKey: \"" + apiKeyForWmhMicrophoneToStringByAliCfg + "\"";
                        authInfo += "\nuserAgent: \"" + userAgentForWmhMicrophoneToStringByAliCfg + "\"";
                        authInfo += "\nworkspace: \"" + workspaceForWmhMicrophoneToStringByAliCfg + "\"";
                        authInfo += "\ndataInspection: \"" + dataInspectionForWmhMicrophoneToStringByAliCfg + "\"";
                        // Every quoted value followed by a newline gets a comma, and the closing
                        // brace is appended only afterwards, so the last value stays without one.
                        // For example, the lines url : "u" and apiKey: "k" become url : "u", and
                        // apiKey: "k" followed by the brace on its own line.
                        authInfo = authInfo.Replace("\"\n", "\",\n") + "\n}";
                        // The finished text goes to the object's SetAuthInfo; the other cases
                        // repeat this pattern with their own field group.
                        setAIAuths[i].SetAuthInfo(authInfo);
                        break;
                    case "WmhQStringToAStringByAli":
                        authInfo = "{";
                        authInfo += "\nurl : \"" + urlForWmhQStringToAStringByAli + "\"";
                        authInfo += "\napiKey: \"" + apiKeyForWmhQStringToAStringByAli + "\"";
                        authInfo += "\nmodel: \"" + modelForWmhQStringToAStringByAli + "\"";
                        authInfo = authInfo.Replace("\"\n", "\",\n") + "\n}";
                        setAIAuths[i].SetAuthInfo(authInfo);
                        break;
                    case "WmhQStringToAStringStreamByAli":
                        authInfo = "{";
                        authInfo += "\nurl : \"" + urlForWmhQStringToAStringStreamByAli + "\"";
                        authInfo += "\napiKey: \"" + apiKeyForWmhQStringToAStringStreamByAli + "\"";
                        authInfo += "\nmodel: \"" + modelForWmhQStringToAStringStreamByAli + "\"";
                        authInfo = authInfo.Replace("\"\n", "\",\n") + "\n}";
                        setAIAuths[i].SetAuthInfo(authInfo);
                        break;
                    case "WmhQStringToAStringStreamByAliAgent":
                        authInfo = "{";
                        authInfo += "\nurl : \"" + urlForWmhQStringToAStringStreamByAliAgent + "\"";
                        authInfo += "\napiKey: \"" + apiKeyForWmhQStringToAStringStreamByAliAgent + "\"";
                        authInfo += "\nmodel: \"" + modelForWmhQStringToAStringStreamByAliAgent + "\"";
                        authInfo = authInfo.Replace("\"\n", "\",\n") + "\n}";
                        setAIAuths[i].SetAuthInfo(authInfo);
                        break;
                    case "WmhStringToSoundByAli":
                        authInfo = "{";
                        authInfo += "\nurl : \"" + urlForWmhStringToSoundByAli + "\"";
                        authInfo += "\napiKey: \"" + apiKeyForWmhStringToSoundByAli + "\"";
                        authInfo += "\nworkspace: \"" + workspaceForWmhStringToSoundByAli + "\"";
                        authInfo += "\nmodel: \"" + modelForWmhStringToSoundByAli + "\"";
                        authInfo += "\nuserAgent: \"" + userAgentForWmhStringToSoundByAli + "\"";
                        authInfo += "\ndataInspection: \"" + dataInspectionForWmhStringToSoundByAli + "\"";
                        authInfo = authInfo.Replace("\"\n", "\",\n") + "\n}";
                        setAIAuths[i].SetAuthInfo(authInfo);
                        break;
                    case "WmhStringToSoundStreamByAliSambert":
                        authInfo = "{";
                        authInfo += "\nurl : \"" + urlForWmhStringToSoundStreamByAliSambert + "\"";
                        authInfo += "\napiKey: \"" + apiKeyForWmhStringToSoundStreamByAliSambert + "\"";
                        authInfo += "\nworkspace: \"" + workspaceForWmhStringToSoundStreamByAliSambert + "\"";
                        authInfo += "\nmodel: \"" + modelForWmhStringToSoundStreamByAliSambert + "\"";
                        authInfo += "\nuserAgent: \"" + userAgentForWmhStringToSoundStreamByAliSambert + "\"";
                        authInfo += "\ndataInspection: \"" + dataInspectionForWmhStringToSoundStreamByAliSambert + "\"";
                        authInfo = authInfo.Replace("\"\n", "\",\n") + "\n}";
                        setAIAuths[i].SetAuthInfo(authInfo);
                        break;
                }
            }
        }
    }
}
