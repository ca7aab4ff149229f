/*
 * Sets the local positions of a parent's children along chosen axes from a comma-separated list of
 * numbers. Show parses each entry and multiplies it by scaleRatio. It then maps the values to
 * children in sibling order, either index by index or spread first-to-last as averageToTarget
 * selects. Awake falls back to this object as the parent, Start records each child's local
 * position, and Reset writes those back while the child count is unchanged.
 */
using System.Globalization;
using UnityEngine;

namespace Wormhole
{
    public class DispFloatsStringToPositionArray : DisplayBase
    {
        /// <summary>
        /// Children are taken in sibling order, so reordering them in the hierarchy changes which
        /// value each one receives.
        /// </summary>
        [Header("要改变Scale的Transform序列的父物体,数值进来时会按照数值顺序和子物体顺序进行驱动，为空就默认当前物体")]
        public Transform targetTransformsParent;

        [Header("当输入数据和输出数据长度不一样的时候，勾选头对头尾对尾，中间均匀插补；不勾选则从头开始对应，直到其中一个全部用完")]
        public bool averageToTarget;

        /// <summary>
        /// The two-axis cases write the same value to both axes. Any value outside the six named
        /// cases writes it to all three.
        /// </summary>
        [Header("指定驱动的轴，其它轴保持原样")]
        public Axis drivingAxis;

        /// <summary>
        /// Unlike in the colour array, the product is not clamped, so negative and large values
        /// pass through as positions.
        /// </summary>
        [Header("输入的float映射到目标物体的LocalPosition的时候的调整比率")]
        public float scaleRatio = 1;


        /// <summary>
        /// Start fills this with one entry per child. It stays null when the parent had no children
        /// at that point.
        /// </summary>
        private Vector3[] oriValue;


        /// <summary>
        /// Awake runs before Start, so the fallback parent is set before the positions are
        /// recorded.
        /// </summary>
        private void Awake()
        {
            if (targetTransformsParent == null)
            {
                targetTransformsParent = transform;
            }
        }

        public void Show(string value)
        {
            OnStartShow();


            // An empty or non-numeric entry becomes 0, as in the scale and colour arrays; a decimal is
            // read with a dot on any locale, as the list itself is split on commas.
            string[] strs = value.Split(',', '，');

            float[] fs = new float[strs.Length];
            for (int i=0,count = strs.Length;i<count;i++)
            {
                float.TryParse(strs[i], NumberStyles.Float, CultureInfo.InvariantCulture, out fs[i]);
                // For example, with scaleRatio 0.5 the entry 3 places its child at 1.5 on the
                // driven axis.
                fs[i] = fs[i] * scaleRatio;
            }

            // With no parent, nothing moves and nothing is logged.
            if(targetTransformsParent!=null && fs.Length!=0)
            {
                // Children are counted on each call, so children added or removed since Start are
                // driven too, but they break the count match that Reset needs.
                int targetCount = targetTransformsParent.childCount; ;
                int valueCount = fs.Length;
                float radio= 1;
                if (averageToTarget)
                {
                    // The first child takes the first value and the last child the last. With a single
                    // child this divides by zero, and the clamp below gives it the first value.
                    radio = (float)(valueCount - 1) / (targetCount - 1);
                }

                // The same index mapping repeats in every case. Only the axes written differ.
                switch (drivingAxis)
                {

                    case Axis.X:
                        // Without averaging, the loop stops once the values run out.
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            // The clamp keeps the rounded index inside fs. With radio 1, the loop
                            // condition already guarantees this.
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            // The current position is read so that the undriven axes are written
                            // back unchanged.
                            Vector3 tar = targetTransformsParent.GetChild(i).localPosition;
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(value_i, tar.y, tar.z);
                        }
                        break;
                    case Axis.Y:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 tar = targetTransformsParent.GetChild(i).localPosition;
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(tar.x, value_i, tar.z);
                        }
                        break;
                    case Axis.Z:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 tar = targetTransformsParent.GetChild(i).localPosition;
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(tar.x, tar.y, value_i);
                        }
                        break;
                    case Axis.XZ:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 tar = targetTransformsParent.GetChild(i).localPosition;
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(value_i, tar.y, value_i);
                        }
                        break;
                    case Axis.XY:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 tar = targetTransformsParent.GetChild(i).localPosition;
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(value_i, value_i, tar.z);
                        }
                        break;
                    case Axis.YZ:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            Vector3 tar = targetTransformsParent.GetChild(i).localPosition;
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(tar.x, value_i, value_i);
                        }
                        break;
                    default:
                        for (int i = 0; i < targetCount && Mathf.RoundToInt(radio * i) < valueCount; i++)
                        {
                            float value_i = fs[Mathf.Clamp(Mathf.RoundToInt(radio * i), 0, valueCount - 1)];
                            // All three axes are replaced here, so the current position is not
                            // read.
                            targetTransformsParent.GetChild(i).localPosition = new Vector3(value_i, value_i, value_i);
                        }
                        break;
                }
            }

            OnEndShow();
        }

        /// <summary>
        /// Records each child's local position once. Later Show calls do not update this snapshot,
        /// so Reset returns the children to their state at Start.
        /// </summary>
        void Start()
        {
            if (targetTransformsParent != null && targetTransformsParent.childCount > 0)
            {
                oriValue = new Vector3[targetTransformsParent.childCount];
                for (int i = 0, count = targetTransformsParent.childCount; i < count; i++)
                {
                    oriValue[i] = targetTransformsParent.GetChild(i).localPosition;
                }
            }
        }


        public override void Reset()
        {
            // A changed child count skips the restore entirely rather than restoring part of it.
            if (targetTransformsParent != null && targetTransformsParent.childCount > 0 && oriValue != null && targetTransformsParent.childCount == oriValue.Length)
            {
                for (int i = 0, count = targetTransformsParent.childCount; i < count; i++)
                {
                    targetTransformsParent.GetChild(i).localPosition = oriValue[i];
                }
            }
        }


    }
}
