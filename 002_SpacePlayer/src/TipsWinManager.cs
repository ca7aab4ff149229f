/*
 * Scene singleton that logs a tip, shows it in the window, and hides the window showSeconds later
 * through a coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SpacePlayer
{
    /// <summary>
    /// 提示窗口管理器：场景中的单例，把提示文字显示在提示窗口上，过一段时间后隐藏窗口
    /// </summary>
    public class TipsWinManager : MonoBehaviour
    {
        public static TipsWinManager Instance { get; private set; }

        [Header("提示窗口")]
        public GameObject tipsWin;

        [Header("显示提示内容的文字")]
        public Text tipsText;

        [Header("提示显示的秒数")]
        public float showSeconds = 3f;

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// 显示提示：新的提示替换正在显示的提示，并重新计时
        /// </summary>
        public void ShowTips(string tips)
        {
            Debug.Log("提示：" + tips);
            tipsText.text = tips;
            tipsWin.SetActive(true);
            // Stopping the coroutines cancels the pending hide of the previous tip, so a tip shown
            // 2 s into a 3 s one still stays up its full 3 s.
            StopAllCoroutines();
            StartCoroutine(HideTips());
        }

        private IEnumerator HideTips()
        {
            yield return new WaitForSeconds(showSeconds);
            tipsWin.SetActive(false);
        }
    }
}
