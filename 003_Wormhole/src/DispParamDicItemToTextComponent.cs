/*
 * Copies one string entry from the ParamDictionary singleton into whichever of the three text
 * targets are assigned. This happens on demand through Show, or every frame when update is ticked.
 * When the singleton does not exist yet, Show logs and returns before OnStartShow.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Wormhole
{
    public class DispParamDicItemToTextComponent : DisplayBase
    {
        [Header("要显示的目标参数的键值名称")]
        public string targetParamKey = "";
        [Header("是否主动刷新显示")]
        public bool update = false;
        [Header("字符串显示的载体，TMP_Text专用，不用则留空即可")]
        public TMP_Text targetTMPText;
        [Header("字符串显示的载体，UI_Text专用，不用则留空即可")]
        public Text targetUIText;
        [Header("字符串显示的载体，TextMesh专用，不用则留空即可")]
        public TextMesh targetTextMesh;
        public void Show()
        {
            if (ParamDictionary.Instance == null)
            {
                Debug.Log("参数字典（ParamDictionary）尚未创建");
                return;
            }
            OnStartShow();

            // A null or empty value leaves every target unchanged, so the last shown text stays
            // visible rather than being blanked.
            string str = ParamDictionary.Instance.GetStringParam(this.targetParamKey);
            if (!string.IsNullOrEmpty(str))
            {
                if (targetTextMesh != null)
                {
                    targetTextMesh.text = str;
                }
                if (targetUIText != null)
                {
                    targetUIText.text = str;
                }
                if (targetTMPText != null)
                {
                    targetTMPText.text = str;
                }
            }
            OnEndShow();
        }
        // Update is called once per frame
        void Update()
        {
            // Polling calls Show every frame; checking the singleton here keeps Show's log message
            // from repeating each frame before the dictionary exists.
            if (update && ParamDictionary.Instance != null)
            {
                Show();
            }
        }
    }
}
