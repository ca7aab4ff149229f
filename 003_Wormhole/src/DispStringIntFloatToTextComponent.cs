/*
 * Writes a string, float or int to every assigned TextMesh, UI Text and TMP_Text, all receiving
 * the same text, with each call bracketed by the inherited OnStartShow and OnEndShow. Strings can
 * be clipped to a maximum length, and floats are formatted to a fixed number of decimals.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Wormhole
{
    public class DispStringIntFloatToTextComponent : DisplayBase
    {
        [Header("如果显示字符串，等于0不限制，大于0表示最大显示字符数，小数和整数没影响")]
        public int stringMaxLength = 0;
        [Header("如果显示小数，小数点后面保留的位数，字符串和整数没影响")]
        public int floatLength = 2;

        [Header("字符串显示的载体，TMP_Text专用，不用则留空即可")]
        public TMP_Text targetTMPText;
        [Header("字符串显示的载体，UI_Text专用，不用则留空即可")]
        public Text targetUIText;
        [Header("字符串显示的载体，TextMesh专用，不用则留空即可")]
        public TextMesh targetTextMesh;
        public void ShowString(string str)
        {
            OnStartShow();
            // Clipping keeps the first stringMaxLength characters: with a limit of 5, "Wormhole"
            // becomes "Wormh". A limit of 0 or less disables clipping.
            if (stringMaxLength > 0 && str.Length > stringMaxLength)
            {
                str = str.Substring(0, stringMaxLength);
            }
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
            OnEndShow();
        }
        public void ShowFloat(float str)
        {
            OnStartShow();
            if (targetTextMesh != null)
            {
                // "F" + floatLength builds a fixed-point format: with floatLength 2, 3.14159f
                // shows as 3.14 and 2f as 2.00, with the decimal separator following the current
                // culture.
                targetTextMesh.text = str.ToString("F" + floatLength);
            }
            if (targetUIText != null)
            {
                targetUIText.text = str.ToString("F" + floatLength);
            }
            if (targetTMPText != null)
            {
                targetTMPText.text = str.ToString("F" + floatLength);
            }
            OnEndShow();
        }
        public void ShowInt(int str)
        {
            OnStartShow();
            // Uses the default int ToString, so no grouping separators or padding are added.
            if (targetTextMesh != null)
            {
                targetTextMesh.text = str.ToString();
            }
            if (targetUIText != null)
            {
                targetUIText.text = str.ToString();
            }
            if (targetTMPText != null)
            {
                targetTMPText.text = str.ToString();
            }
            OnEndShow();
        }
    }
}
