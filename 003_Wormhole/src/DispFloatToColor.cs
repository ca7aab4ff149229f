/*
 * Drives the colour of a set of renderers from a float. Start resolves the renderer list and
 * records each material's colour. Show maps the clamped input through the gradient and paints
 * every renderer with that one colour. Reset writes the recorded colours back by index, so Start
 * must have run before Reset.
 */
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 接收float值后，对物体的颜色进行变换
    /// </summary>
    public class DispFloatToColor : DisplayBase
    {
        [Header("要改变颜色的目标渲染组件，为空的话直接遍历所有子物体")]
        public Renderer[] targetRenderers;

        [Header("根据Show方法收到的Float值（0-1之间）确定再Gradient的之间取出颜色来使用")]
        public Gradient gradient;

        /// <summary>
        /// 缓存目标物体运行前的颜色，用于重置（不缓存每帧驱动时会出错）
        /// </summary>
        private Color[] oriColors;

        private float value;

        private void Start()
        {
            if (targetRenderers == null || targetRenderers.Length == 0)
            {
                // Falls back to every Renderer on this object and its children, so an empty
                // inspector array means the whole hierarchy.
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

        public void Show(float _value)
        {
            OnStartShow();

            // Out-of-range input is clamped before sampling, so 1.7 picks the gradient's end
            // colour and -0.2 its start colour.
            value = Mathf.Clamp(_value, 0f, 1f);
            if (targetRenderers != null)
            {
                var ratioColor = gradient.Evaluate(value);
                foreach (var item in targetRenderers)
                {
                    item.material.color = ratioColor;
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
                    // Index i matches the order recorded in Start, so replacing targetRenderers
                    // after Start would restore colours onto the wrong renderers.
                    targetRenderers[i].material.color = oriColors[i];
                }
            }
        }
    }

}
