/*
 * Drives the alpha of a renderer's material from a float. Awake captures the colour, Show reuses
 * it, and Reset restores it.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 将Float值显示为渲染组件的透明度
    /// </summary>
    public class DispFloatToAlpha : DisplayBase
    {
        [Header("要改变透明度的目标渲染组件")]
        public Renderer targetRenderer;


        private Color oriColor;

        private void Awake()
        {

            if (targetRenderer != null)
            {
                // Show reuses only the RGB of this captured colour, while Reset writes it back
                // whole, alpha included.
                oriColor = targetRenderer.material.color;
            }
        }

        public void Show(float value)
        {
            OnStartShow();

            // For example, 1.5 becomes alpha 1 and -0.2 becomes 0.
            value = Mathf.Clamp(value, 0, 1);

            if (targetRenderer != null)
            {
                targetRenderer.material.color = new Color(oriColor.r, oriColor.g, oriColor.b, value);
            }


            OnEndShow();
        }

        public override void Reset()
        {
            if (targetRenderer != null)
            {
                targetRenderer.material.color = oriColor;
            }
            
        }

    }
}
