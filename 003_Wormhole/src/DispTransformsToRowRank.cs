/*
 * Lays out the active children of a parent in a grid of cells boundsSize wide and high, with gap
 * between them, up to a set number per row, anchored at the parent's origin by one of nine
 * alignments. Show gathers the active children and places each by its list index in SortTransform.
 * The child is shifted so the centre of its renderers' bounds, not its pivot, lands on the cell
 * centre, and it is first scaled to fit the cell when forceFixToSpace is set. Awake must run first
 * to set the parent and per-row count. With autoUpdate, LateUpdate schedules Show when the child
 * count changes; Reset destroys the laid-out children.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Wormhole
{
    /// <summary>
    /// 指定的物体排列布局，根据指定的物体及其下的子物体调整自身缩放，保持指定的行数和列数
    /// </summary>
    public class DispTransformsToRowRank : DisplayBase
    {
        /// <summary>
        /// Active children from the last Show, in hierarchy order; Reset destroys exactly these.
        /// </summary>
        List<Transform> targetTransfroms = new List<Transform>();

        [Header("自动将子物体缩放到指定的本地大小空间内，本地空间的XYZ值")]
        public Vector3 boundsSize = Vector3.one;

        float spaceBoundsSide = 1;
        /// <summary>
        /// Number of laid-out children, which the row and column maths works from.
        /// </summary>
        int totalCount = 0;
        /// <summary>
        /// All children of the parent at the last Show, inactive ones included, which LateUpdate
        /// compares against.
        /// </summary>
        int childrenCount = 0;

        [Header("每行的最大个数，大于0有效")]
        public int maxInARow = 5;
        /// <summary>
        /// The per-row count actually used, set in Awake from maxInARow. A value of 0 or below
        /// becomes 1000, which keeps up to 1000 children in one row.
        /// </summary>
        [Header("每行的最大个数，大于0有效")]
        int maxCountInARow = 5;

        [Header("排列时参照的父物体，为空则设为自己，要排列的物体就是其下的所有可见子物体")]
        public Transform targetTransformsParent;

        [Header("排列方式")]
        public AlignType alignType;

        [Header("标记是否在targetTransformsParent子物体发生变化后，下一帧自动刷新")]
        public bool autoUpdate;

        /// <summary>
        /// When set, each child is scaled to fit its cell before it is placed.
        /// </summary>
        public bool forceFixToSpace = false;

        [Header("间隙产生的Transform之间的间隙")]
        public float gap;

        /// <summary>
        /// Scratch values that SortTransform rewrites for each child before placing it.
        /// </summary>
        Vector3 offset = Vector3.zero;
        float halfX;
        float halfY;

        private void Awake()
        {
            if (targetTransformsParent == null)
            {
                targetTransformsParent = transform;
            }
            if(maxInARow <= 0)
            {
                maxCountInARow = 1000;
            }
            else
            {
                maxCountInARow = maxInARow;
            }
        }

        public void Show()
        {
            OnStartShow();

            if (targetTransfroms.Count > 0)
            {
                targetTransfroms.Clear();
            }
            if (targetTransformsParent.childCount > 0)
            {
                // Counts inactive children too, so activating or deactivating a child does not
                // trigger the auto relayout; only adding or removing one does.
                childrenCount = targetTransformsParent.childCount;
                for (int i = 0; i < targetTransformsParent.childCount; i++)
                {
                    if (targetTransformsParent.GetChild(i).gameObject.activeInHierarchy)
                    {
                        targetTransfroms.Add(targetTransformsParent.GetChild(i));
                    }
                }
                totalCount = targetTransfroms.Count;
                for (int i = 0; i < totalCount; i++)
                {
                    // Indices follow list order, so the first active child takes the first cell.
                    SortTransform(i);
                }
            }
            else
            {
                // An emptied parent is recorded too, so LateUpdate does not relayout it again.
                childrenCount = 0;
                Debug.LogError(transform.name + "的脚本DispTransformsToRowRank没有合适的targetTransfroms来排布");
                return;
            }

            OnEndShow();
        }

        /// <summary>
        /// 开始布局摆放
        /// </summary>
        /// <param name="numInList"></param>
        void SortTransform(int numInList)
        {
            Transform targetTransform = null;
            if (numInList < targetTransfroms.Count)
            {
                targetTransform = targetTransfroms[numInList];
            }
            else
            {
                Debug.LogError("要修改的Transform不存在");
                return;
            }

            // Example with 3 per row and 7 children: index 5 is row 1, column 2, there are 3 rows,
            // and its row holds 3. Index 6 is row 2, column 0, and the last row holds (6 % 3) + 1
            // = 1.
            int row = numInList / maxCountInARow;//index排数
            int col = numInList % maxCountInARow;//index在当前排数的坐标
            int rows = ((totalCount - 1) / maxCountInARow) + 1; //rows总排数
            int currRowColCnt = row < (rows - 1) ? maxCountInARow : ((totalCount - 1) % maxCountInARow) + 1;//当前index所在排数的个数

            #region 确定好当前子物体的边界之后，以它的中心点所在的定点作为基准点

            if (forceFixToSpace)
            {
                // Renderer bounds are in world space and cover the child's whole hierarchy.
                var renders = targetTransform.GetComponentsInChildren<Renderer>();
                if (renders.Length == 0)
                {
                    Debug.Log("第" + (numInList + 1).ToString() + "个物体下面没有Renderer组件无法计算大小");
                    return;
                }
                var bounds = renders[0].bounds;
                for (int i = 1; i < renders.Length; i++)
                {
                    bounds.Encapsulate(renders[i].bounds);
                }
                //求出适合当前子空间的缩放
                float k = Mathf.Min(boundsSize.x * targetTransformsParent.lossyScale.x / bounds.size.x, boundsSize.y * targetTransformsParent.lossyScale.y / bounds.size.y);
                // Multiplies the current scale. A repeated Show measures the already scaled
                // bounds, so k comes out near 1 and the size holds steady.
                targetTransform.localScale = targetTransform.localScale * k;

                // The offset from pivot to bounds centre, in the parent's local units, is subtracted
                // later, so the visual centre, not the pivot, lands on the cell centre. In fit mode
                // it is multiplied by k to match the new scale.
                offset = (targetTransformsParent.InverseTransformPoint(bounds.center) - targetTransform.localPosition) * k;
                halfX = boundsSize.x / 2f;
                halfY = boundsSize.y / 2f;
            }
            else
            {
                var renders = targetTransform.GetComponentsInChildren<Renderer>();
                if (renders.Length == 0)
                {
                    Debug.Log("第" + (numInList + 1).ToString() + "个物体下面没有Renderer组件无法计算大小");
                    return;
                }
                var bounds = renders[0].bounds;
                for (int i = 1; i < renders.Length; i++)
                {
                    bounds.Encapsulate(renders[i].bounds);
                }
                // The same offset without a scale factor, so the child keeps its size and may
                // overflow its cell.
                offset = targetTransformsParent.InverseTransformPoint(bounds.center) - targetTransform.localPosition;
                halfX = boundsSize.x / 2f;
                halfY =  boundsSize.y / 2f;
            }
            #endregion

            switch (alignType)
            {
                case AlignType.TopLeft:
                    {
                        #region 上左排序
                        // Cells run right and down from the parent's origin, and column c is
                        // centred at x = (c + 1) * gap + c * width + width / 2. With gap 0.1 and
                        // width 1, column 2 sits at 0.3 + 2 + 0.5 = 2.8.
                        targetTransform.localPosition = new Vector3((col + 1) * gap + col * boundsSize.x + halfX, -((row + 1) * gap + row * boundsSize.y + halfY), 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.TopCenter:
                    {
                        #region 上中排序
                        float targetX;
                        // A lone item in a row is centred on the origin.
                        if (col == 0 && currRowColCnt == 1)
                        {
                            targetX = 0f;
                        }
                        else
                        {
                            if (currRowColCnt / 2 == 0)
                            {
                                targetX = (col - (currRowColCnt / 2f)) * halfX * 2f + (col - (currRowColCnt / 2f)) * gap;
                            }
                            else
                            {
                                // Spreads the row's items evenly about x = 0 with a pitch of width
                                // + gap. For 4 items, columns 0 to 3 get factors -1.5, -0.5, 0.5
                                // and 1.5; for 3 items they get -1, 0 and 1.
                                targetX = (col - (currRowColCnt / 2f) + 0.5f) * halfX * 2f + (col - (currRowColCnt / 2f) + 0.5f) * gap;
                            }
                        }
                        // Vertically the same as TopLeft, with rows stepping downward from the
                        // origin.
                        targetTransform.localPosition = new Vector3(targetX, -((row + 1) * gap + row * boundsSize.y + halfY), 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.TopRight:
                    {
                        #region 上右排序
                        // Mirror of TopLeft: column 0 is nearest the origin and later columns
                        // extend to the left.
                        targetTransform.localPosition = new Vector3(-((col + 1) * gap + col * boundsSize.x + halfX), -((row + 1) * gap + row * boundsSize.y + halfY), 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.MiddleLeft:
                    {
                        #region 中左排序
                        float targetY;
                        if (row == 0 && rows == 1)
                        {
                            targetY = 0f;
                        }
                        else
                        {
                            if (rows / 2 == 0)
                            {
                                targetY = (row - (rows / 2f)) * halfY * 2f + (row - (rows / 2f)) * gap;
                            }
                            else
                            {
                                // Rows are spread evenly about y = 0 by the same formula as the
                                // centred columns. The result is negated, so row 0 ends up on top.
                                // With 3 rows the factors are -1, 0 and 1, placing row 0 one pitch
                                // above the origin.
                                targetY = (row - (rows / 2f) + 0.5f) * halfY * 2f + (row - (rows / 2f) + 0.5f) * gap;
                            }
                        }
                        targetTransform.localPosition = new Vector3((col + 1) * gap + col * boundsSize.x + halfX, -targetY, 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.MiddleCenter:
                    {
                        #region 居中排序
                        float targetX;
                        if (col == 0 && currRowColCnt == 1)
                        {
                            targetX = 0f;
                        }
                        else
                        {
                            if (currRowColCnt / 2 == 0)
                            {
                                targetX = (col - (currRowColCnt / 2f)) * halfX * 2f + (col - (currRowColCnt / 2f)) * gap;
                            }
                            else
                            {
                                targetX = (col - (currRowColCnt / 2f) + 0.5f) * halfX * 2f + (col - (currRowColCnt / 2f) + 0.5f) * gap;
                            }
                        }
                        float targetY;
                        if (row == 0 && rows == 1)
                        {
                            targetY = 0f;
                        }
                        else
                        {
                            if (rows / 2 == 0)
                            {
                                targetY = (row - (rows / 2f)) * halfY * 2f + (row - (rows / 2f)) * gap;
                            }
                            else
                            {
                                targetY = (row - (rows / 2f) + 0.5f) * halfY * 2f + (row - (rows / 2f) + 0.5f) * gap;
                            }
                        }
                        // Both axes are centred, so the whole grid sits around the parent's
                        // origin.
                        targetTransform.localPosition = new Vector3(targetX, -targetY, 0) - offset;
                        break;
                        #endregion
                    }
                case AlignType.MiddleRight:
                    {
                        #region 中右排序
                        float targetY;
                        if (row == 0 && rows == 1)
                        {
                            targetY = 0f;
                        }
                        else
                        {
                            if (rows / 2 == 0)
                            {
                                targetY = (row - (rows / 2f)) * halfY * 2f + (row - (rows / 2f)) * gap;
                            }
                            else
                            {
                                targetY = (row - (rows / 2f) + 0.5f) * halfY * 2f + (row - (rows / 2f) + 0.5f) * gap;
                            }
                        }
                        // Columns extend leftward as in TopRight, and rows are centred vertically.
                        targetTransform.localPosition = new Vector3(-((col + 1) * gap + col * boundsSize.x + halfX), -targetY, 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.BottomLeft:
                    {
                        #region 下左排序
                        // Rows stack upward from the origin, with x as in TopLeft.
                        targetTransform.localPosition = new Vector3((col + 1) * gap + col * boundsSize.x + halfX, (row + 1) * gap + row * boundsSize.y + halfY, 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.BottomCenter:
                    {
                        #region 下中排序
                        float targetX;
                        if (col == 0 && currRowColCnt == 1)
                        {
                            targetX = 0f;
                        }
                        else
                        {
                            if (currRowColCnt / 2 == 0)
                            {
                                targetX = (col - (currRowColCnt / 2f)) * halfX * 2f + (col - (currRowColCnt / 2f)) * gap;
                            }
                            else
                            {
                                targetX = (col - (currRowColCnt / 2f) + 0.5f) * halfX * 2f + (col - (currRowColCnt / 2f) + 0.5f) * gap;
                            }
                        }
                        // Centred columns, with rows stacking upward.
                        targetTransform.localPosition = new Vector3(targetX, (row + 1) * gap + row * boundsSize.y + halfY, 0) - offset;
                        #endregion
                        break;
                    }
                case AlignType.BottomRight:
                    {
                        #region 下右排序
                        // Columns extend leftward and rows upward from the origin.
                        targetTransform.localPosition = new Vector3(-((col + 1) * gap + col * boundsSize.x + halfX), (row + 1) * gap + row * boundsSize.y + halfY, 0) - offset;
                        #endregion
                        break;
                    }
            }
        }

        #region 自动同步目标排列
        private void LateUpdate()
        {
            // The coroutine resumes next frame after Update and before LateUpdate. Show therefore
            // refreshes childrenCount before this check runs again, and one change triggers one
            // relayout.
            if (autoUpdate && childrenCount != targetTransformsParent.childCount)
            {
                StartCoroutine(DelaySort());
            }
        }

        IEnumerator DelaySort()
        {
            // Waiting a frame lets objects added or removed this frame settle, including deferred
            // Destroy calls.
            yield return 0;
            Show();
        }
        #endregion

        public override void Reset()
        {
            base.Reset();
            if (targetTransfroms != null)
            {
                for (int i = 0, cnt = targetTransfroms.Count; i < cnt; i++)
                {
                    // Destroy takes effect at the end of the frame. With autoUpdate, the lower
                    // child count then triggers a relayout of whatever remains.
                    Destroy(targetTransfroms[i].gameObject);
                }
                targetTransfroms.Clear();
            }
        }
    }
}
