/*
 * Sets the local scales of a parent's children along chosen axes from a comma-separated list of
 * numbers. Show parses each entry, with empty or non-numeric entries counting as 0, and multiplies
 * it by scaleRatio. It then maps the values to children in sibling order, index by index or spread
 * first-to-last as averageToTarget selects. Awake falls back to this object as the parent, Start
 * records each child's local scale, and Reset restores them while the child count is unchanged.
 */
using System.Globalization;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// Like the position component, but writes localScale.
    /// </summary>
    public class DispFloatsStringToScaleArray : DisplayBase
    {
        [Header("要改变Scale的Transform序列的父物体,数值进来时会按照数值顺序和子物体顺序进行驱动，为空就默认当前物体")]
        public Transform targetTransformsParent;

        [Header("当输入数据和输出数据长度不一样的时候，勾选头对头尾对尾，中间均匀插补；不勾选则从头开始对应，直到其中一个全部用完")]
        public bool averageToTarget;

        /// <summary>
        /// The two-axis cases write one value to both axes. Any value outside the six named cases
        /// writes it to all three.
        /// </summary>
        [Header("指定驱动的轴，其它轴保持原样")]
        public Axis drivingAxis;

        /// <summary>
        /// The product is not clamped, so an entry of 0 collapses a child on the driven axes and a
        /// negative entry mirrors it.
        /// </summary>
        [Header("输入的float映射到目标物体的LocalScale的时候的调整比率")]
        public float scaleRatio = 1;

        /// <summary>
        /// Start fills this with one entry per child. It stays null when the parent had no children
        /// at that point.
        /// </summary>
        private Vector3[] oriValue;


        /// <summary>
        /// Awake runs before Start, so the parent used for the snapshot is already set.
        /// </summary>
        private void Awake()
        {
            if (targetTransformsParent == null)
            {
                targetTransformsParent = transform;
            }
        }

        /// <summary>
        /// value must not be null, since Split needs an instance to work on.
        /// </summary>
        public void Show(string value)
        {
            OnStartShow();

            // The ASCII comma and the full-width comma both separate entries, so "1,2，3" gives
            // three values.
            string[] strs = value.Split(',', '，');

            float[] fs = new float[strs.Length];
            for (int i = 0, count = strs.Length; i < count; i++)
            {
                try
                {
                    // Parsing uses the invariant culture, so the decimal separator is a dot
                    // whatever the device locale.
                    if (!float.TryParse(strs[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fs[i]))
                    {
                        fs[i] = 0;
                    }

                    // For example, scaleRatio 2 turns "0.5" into a scale of 1 and an unparsable
                    // entry into 0.
                    fs[i] = fs[i] * scaleRatio;
                }
                catch (System.Exception e)
                {
                    Debug.Log(gameObject.name + "上的脚本DispFloatsStringToScaleArray显示出错。" + e.Message);
                }
            }

            if (targetTransformsParent != null && fs.Length != 0)
            {
                // The count is read on each call, so children added after Start are driven as
                // well.
                int targetCount = targetTransformsParent.childCount; ;
                int valueCount = fs.Length;
                float radio = 1;
                if (averageToTarget)
                {
                    // For example, 3 values on 6 children gives 0.4, so children 0..5 use values
                    // 0,0,1,1,2,2.
                    radio = (float)(valueCount - 1) / (targetCount - 1);
                }

                // With averaging, the last child takes the last value, since radio times the last
                // index equals valueCount - 1.
                switch (drivingAxis)
                {

                    case Axis.X:
                        // Every axis stops once the rounded index reaches valueCount, which can
                        // only happen when not averaging.
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            // The current scale is read so that the undriven axes keep their
                            // value.
                            Vector3 ori = targetTransformsParent.GetChild(i).localScale;
                            targetTransformsParent.GetChild(i).localScale = new Vector3(value_i, ori.y, ori.z);
                        }
                        break;
                    case Axis.Y:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 ori = targetTransformsParent.GetChild(i).localScale;
                            targetTransformsParent.GetChild(i).localScale = new Vector3(ori.x, value_i, ori.z);
                        }
                        break;
                    case Axis.Z:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 ori = targetTransformsParent.GetChild(i).localScale;
                            targetTransformsParent.GetChild(i).localScale = new Vector3(ori.x, ori.y, value_i);
                        }
                        break;
                    case Axis.XZ:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 ori = targetTransformsParent.GetChild(i).localScale;
                            targetTransformsParent.GetChild(i).localScale = new Vector3(value_i, ori.y, value_i);
                        }
                        break;
                    case Axis.XY:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 ori = targetTransformsParent.GetChild(i).localScale;
                            targetTransformsParent.GetChild(i).localScale = new Vector3(value_i, value_i, ori.z);
                        }
                        break;
                    case Axis.YZ:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 ori = targetTransformsParent.GetChild(i).localScale;
                            targetTransformsParent.GetChild(i).localScale = new Vector3(ori.x, value_i, value_i);
                        }
                        break;
                    default:
                        // Without averaging, for example with 2 values on 4 children, children 2
                        // and 3 keep their scale.
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            // All three axes are replaced here, so the current scale is not read.
                            targetTransformsParent.GetChild(i).localScale = new Vector3(value_i, value_i, value_i);
                        }
                        break;
                }
            }

            OnEndShow();
        }

        /// <summary>
        /// The snapshot is taken once. Later Show calls leave it as it was at Start.
        /// </summary>
        void Start()
        {
            if (targetTransformsParent != null && targetTransformsParent.childCount > 0)
            {
                oriValue = new Vector3[targetTransformsParent.childCount];
                for (int i = 0, count = targetTransformsParent.childCount; i < count; i++)
                {
                    oriValue[i] = targetTransformsParent.GetChild(i).localScale;
                }
            }
        }


        public override void Reset()
        {
            // If the child count has changed since Start, nothing is restored.
            if (targetTransformsParent != null && targetTransformsParent.childCount > 0 && oriValue != null && targetTransformsParent.childCount == oriValue.Length)
            {
                for (int i = 0, count = targetTransformsParent.childCount; i < count; i++)
                {
                    targetTransformsParent.GetChild(i).localScale = oriValue[i];
                }
            }
        }
    }
}
