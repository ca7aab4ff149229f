/*
 * Scales each renderer's recorded colour by a float between 0 and 1. Start resolves the renderers
 * and records their colours, Show multiplies each recorded colour by the clamped value, and Reset
 * restores the recorded colours. Show always starts from the recorded colour rather than the
 * current one, so repeated calls do not compound.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，对物体的颜色亮度进行变换
    /// </summary>
    public class DispFloatToColorBrightness : DisplayBase
    {
        [Header("要改变颜色的目标渲染组件，为空的话直接遍历所有子物体")]
        public Renderer[] targetRenderers;

        /// <summary>
        /// 缓存目标物体运行前的颜色，用于重置（不缓存每帧驱动时会出错）
        /// </summary>
        private Color[] oriColors;

        private void Start()
        {
            if (targetRenderers == null || targetRenderers.Length == 0)
            {
                targetRenderers = transform.GetComponentsInChildren<Renderer>();
            }
            if (targetRenderers != null && targetRenderers.Length > 0)
            {
                oriColors = new Color[targetRenderers.Length];
                for (int i = 0, length = targetRenderers.Length; i < length; i++)
                {
                    oriColors[i] = targetRenderers[i].material.color;
                }
            }
        }

        public void Show(float value)
        {
            OnStartShow();

            value = Mathf.Clamp(value, 0f, 1f);
            if (targetRenderers != null)
            {
                for (int i = 0, length = targetRenderers.Length; i < length; i++)
                {
                    // Colour times float scales all four channels, alpha included: a recorded (1,
                    // 0.5, 0, 1) at 0.5 becomes (0.5, 0.25, 0, 0.5), and 0 gives black with zero
                    // alpha.
                    targetRenderers[i].material.color = oriColors[i] * value;
                }
            }

            OnEndShow();
        }

        public override void Reset()
        {
            if (targetRenderers != null)
            {
                for (int i = 0, length = targetRenderers.Length; i < length; i++)
                {
                    targetRenderers[i].material.color = oriColors[i];
                }
            }
        }
    }

}
