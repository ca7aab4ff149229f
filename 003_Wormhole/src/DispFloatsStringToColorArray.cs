/*
 * Colours a row of renderers from a comma-separated list of numbers. Each entry is parsed, scaled
 * by normalizationRatio and clamped to 0..1, then used as a position on the gradient. Values are
 * matched to renderers either index by index or spread end to end, as averageToTarget selects.
 * Start records each renderer's colour so Reset can restore them.
 */
using System.Globalization;
using UnityEngine;

namespace Wormhole
{
    public class DispFloatsStringToColorArray : DisplayBase
    {
        [Header("值归一化的比率，如取值范围0~8，归一化比率则为1/8，使其变为0~1之间")]
        public float normalizationRatio =1;

        [Header("要改变颜色的目标Renderer，为空会自动选择所有子物体中的Renderer")]
        public Renderer[] targetRenderers;

        [Header("当输入数据和输出数据长度不一样的时候，勾选头对头尾对尾，中间均匀插补；不勾选则从头开始对应，直到其中一个全部用完")]
        public bool averageToTarget;

        [Header("最左侧对应传入的float[]值的最小值的颜色（RGBA），最右侧对应传入的float[]值的最大值的颜色（RGBA）")]
        public Gradient gradient;


        Color[] oriValue;


        /// <summary>
        /// Awake runs before Start, so the renderers found here among the children are the ones
        /// whose colours Start records.
        /// </summary>
        private void Awake()
        {
            if (targetRenderers == null || targetRenderers.Length == 0)
            {
                targetRenderers = GetComponentsInChildren<Renderer>();
            }
        }

        public void Show(string value)
        {
            OnStartShow();

            // Both the ASCII comma and the full-width comma separate entries.
            string[] strs = value.Split(',', '，');
            float[] fs = new float[strs.Length];
            for (int i = 0, count = strs.Length; i < count; i++)
            {
                try
                {
                    // An empty or non-numeric entry counts as 0, the left end of the gradient.
                    if (!float.TryParse(strs[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fs[i]))
                    {
                        fs[i] = 0;
                    }

                    // For example, with a ratio of 0.125 the entry 4 becomes 0.5 and 10 becomes 1.
                    fs[i] =  Mathf.Clamp(fs[i] * normalizationRatio, 0,1);
                }
                catch (System.Exception e)
                {
                    Debug.Log(gameObject.name + "上的脚本DispFloatsStringToScaleArray显示出错。" + e.Message);
                }
            }

            if (targetRenderers != null && fs.Length != 0)
            {
                int targetCount = targetRenderers.Length; ;
                int valueCount = fs.Length;
                float radio = 1;
                if (averageToTarget)
                {
                    // Maps the first target to the first value, the last to the last, and spreads the
                    // rest. For example, 4 values on 8 targets gives radio 3/7, so target i uses
                    // value round(3*i/7).
                    radio = (float)(valueCount - 1) / (targetCount - 1);
                }

                // With averaging, radio times the last index is valueCount - 1, so every target
                // gets a value. With 8 values on 4 targets, the targets use values 0, 2, 5 and 7.
                for (int i = 0; i <  targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                {
                    // Without averaging, targets beyond the last value keep their colour.
                    float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                    targetRenderers[i].material.color = gradient.Evaluate(value_i);

                }

            }
            else
            {
                Debug.LogError("targetTransformsParent == null || fs.Length == 0");
            }

            OnEndShow();
        }


        void Start()
        {
            if (targetRenderers != null && targetRenderers.Length != 0)
            {
                oriValue = new Color[targetRenderers.Length];
                for (int i = 0, count = targetRenderers.Length; i < count; i++)
                {
                    oriValue[i] = targetRenderers[i].material.color;
                }
            }
        }


        public override void Reset()
        {
            // Restores only when the renderer count still matches the colours recorded in Start.
            if (targetRenderers != null && targetRenderers.Length != 0 && targetRenderers.Length == oriValue.Length)
            {
                for (int i = 0, count = targetRenderers.Length; i < count; i++)
                {
                    targetRenderers[i].material.color = oriValue[i];
                }
            }
        }
    }
}
