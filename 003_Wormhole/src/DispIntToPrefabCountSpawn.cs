/*
 * Keeps a number of copies of one prefab laid out in a grid under a parent. It can either rebuild
 * the set from scratch or add to and trim the existing set. Awake measures the prefab's renderer
 * once and caches its scaled size and pivot offset. Show decides the target total, stores it in
 * totalCount and then calls SpawnTransform for every index; SpawnTransform creates or reuses a
 * copy and places it from its row and column. Every position depends on totalCount, so Show must
 * set it before any SpawnTransform call, and in delta mode existing copies are repositioned too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wormhole
{
    /// <summary>
    /// 根据传进来的命令生成给定的物体的固定个数（值相同个数不变）
    /// </summary>
    public class DispIntToPrefabCountSpawn : DisplayBase
    {
        /// <summary>
        /// When true, Show treats its argument as a change to the current number of copies and
        /// keeps the existing ones. When false, every call destroys all copies and builds exactly
        /// min(argument, maxCount).
        /// </summary>
        [Header("标记给定的数值是增量还是定值，勾选则叠加生成，不勾选则清除后生成数据对应的个数")]
        public bool showAsDelta;
        //控制最大个数
        [Header("生成的最大个数，超过则会销毁最先生成的")]        
        public int maxCount = 1;
        /// <summary>
        /// Applied uniformly to each copy's localScale and to the measured prefab size, so grid
        /// spacing grows with the copies; a prefab 2 units wide with a ratio of 0.5 gives cells 1
        /// unit wide.
        /// </summary>
        [Header("缩放比例")]
        public float scaleRatio = 1;
        /// <summary>
        /// Copies per row as set in the Inspector; Awake copies it into maxCountInARow and replaces
        /// zero or a negative value with 1000, so up to 1000 copies then share one row.
        /// </summary>
        [Header("每行的最大个数，大于0有效")]
        public int maxInARow = 5;
        /// <summary>
        /// The row width the layout math actually uses; only Awake writes it.
        /// </summary>
        [Header("每行的最大个数，大于0有效")]
        private int maxCountInARow = 5;

        /// <summary>
        /// Number of copies the current Show call aims for. SpawnTransform reads it to work out how
        /// many rows there are and how full the last row is, so it must be up to date before
        /// positioning begins.
        /// </summary>
        private int totalCount;

        /// <summary>
        /// Awake reads this prefab's Renderer, so the prefab and a Renderer on the same object must
        /// be assigned before the component wakes.
        /// </summary>
        [Header("要产生的Transform的原型，Prefab可以引用资源也可以引用场景中的物体（场景中的Prefab可以设为不可见，生成会自动可见）")]
        public Transform targetPrefab;

        //产生的结果在这里
        private List<Transform> resultTransforms = new List<Transform>();

        /// <summary>
        /// Awake falls back to this object's transform, so the field is set from then on; all
        /// computed positions are local to it.
        /// </summary>
        [Header("产生的Transform的父物体,置空则就是本脚本所在物体")]
        public Transform spawnParent;

        [Header("排列方式")]
        public AlignType alignType;

        /// <summary>
        /// Space added before each copy along both axes, including before the first copy in the
        /// corner alignments, in the same units as local positions.
        /// </summary>
        [Header("间隙产生的Transform之间的间隙")]
        public float gap;

        /// <summary>
        /// Scaled size of the prefab renderer's bounds, measured once in Awake; it is the cell size
        /// for every alignment.
        /// </summary>
        private Vector3 boundsV3;

        //根据中心轴设置的偏移量
        private Vector3 offset;


        //宽高值的一半
        private float halfX;
        private float halfY;

        public bool ShowAsDelta { get => showAsDelta; set => showAsDelta = value; }
        /// <summary>
        /// 设置最大数量
        /// </summary>
        public int MaxCount { get => maxCount; set => maxCount = value; }

        private void Awake()
        {
            if (spawnParent == null)
            {
                spawnParent = transform;

            }
            if (maxInARow <= 0)
            {
                maxCountInARow = 1000;
            }
            else
            {
                maxCountInARow = maxInARow;
            }


            //初始化获得一次原型尺寸
            boundsV3 = targetPrefab.GetComponent<Renderer>().bounds.size * scaleRatio;
            // Distance from the prefab's pivot to its renderer's bounds center, scaled. Each
            // layout subtracts it so the visual center, not the pivot, lands on the computed
            // point: with the pivot at the bottom edge, a height of 2 and a ratio of 1, offset.y
            // is 1 and each pivot is placed 1 below its point.
            offset = (targetPrefab.GetComponent<Renderer>().bounds.center - targetPrefab.position) * scaleRatio;
            // Half a cell is added in the corner layouts so a copy's center, not its edge, sits
            // one gap in from the origin.
            halfX = boundsV3.x / 2;
            halfY = boundsV3.y / 2;
        }

        /// <summary>
        /// 根据给出的一组Prefab使用，生成数目匹配的物体，有按数量增减控制，也有全部清除重新按命令生成模式
        /// </summary>
        /// <param name="_targetCount"></param>
        public void Show(int _targetCount)
        {
            //check非空
            if (targetPrefab == null)
            {
                Debug.LogError(transform.name + "的脚本DispIntToPrefabSpawn未指定targetPrefab");
                return;
            }

                OnStartShow();
            //以叠加的形式生成
            if (showAsDelta)
            {
                // In delta mode the new total is the existing count plus the input, kept between 0
                // and maxCount; for example 3 existing, input 4, max 5 gives 5. Copies beyond the
                // new total (a negative input or a lowered maxCount) are destroyed, newest first.
                totalCount = Mathf.Clamp(resultTransforms.Count + _targetCount, 0, maxCount);
                // Trimming from the end keeps the oldest copies. Destroy takes effect later in the
                // frame, but removing the entry at once keeps Count in step with totalCount.
                while (resultTransforms.Count > totalCount)
                {
                    Destroy(resultTransforms[resultTransforms.Count - 1].gameObject);
                    resultTransforms.RemoveAt(resultTransforms.Count - 1);
                }
                // Indices below the list size reuse and reposition existing copies, because a new
                // total can change the row count and the last row's width. Once i reaches the list
                // size, each call appends, so Count grows with i. With 3 existing and a total of
                // 5, i 0 to 2 move and i 3 and 4 create.
                for (var i = 0; i < totalCount; i++)
                {
                    SpawnTransform(i, i >= resultTransforms.Count);
                }
            }
            else
            {
                Reset();//提v4前加了这行，防止重复生成
                // Only the upper bound is applied here; zero or a negative argument leaves the
                // loop empty, so the call just clears all copies.
                totalCount = Mathf.Min(_targetCount, maxCount);
                for (var i = 0; i < totalCount; i++)
                {
                    SpawnTransform(i);
                }
            }

            

            OnEndShow();
        }



        /// <summary>
        /// Either creates a new copy and appends it to resultTransforms or, with create false,
        /// fetches the existing one at numInList; it then sets the copy's local position from its
        /// grid cell. With create false and an index past the list, it logs and changes nothing.
        /// </summary>
        private void SpawnTransform(int numInList, bool create = true)
        {
            Transform tempTransform;
            if (create)
            {
                tempTransform = Instantiate(targetPrefab, spawnParent);
                // Scale is set, not multiplied, so the prefab's own localScale is replaced by
                // scaleRatio on every axis.
                tempTransform.localScale = new Vector3(scaleRatio, scaleRatio, scaleRatio);
                // Activating the copy lets an inactive object in the scene serve as the prefab
                // while the copies still appear.
                tempTransform.gameObject.SetActive(true);
                resultTransforms.Add(tempTransform);
            }
            else
            {
                if (numInList < resultTransforms.Count)
                {
                    tempTransform = resultTransforms[numInList];
                }
                else
                {
                    Debug.LogError("要修改的Transform不存在");
                    return;
                }

            }


            //当前行数，从0开始
            int curRow = numInList / maxCountInARow;
            //当前列数，从0开始
            int curColumn = numInList % maxCountInARow;

            //总行数
            int totalRow = (totalCount - 1) / maxCountInARow + 1;
            //当前行的总列数
            int curRowColumnNum = (curRow >= (totalRow - 1)) ? ((totalCount - 1) % maxCountInARow + 1) : maxCountInARow;


            // Row and column come from the index. With 5 per row and 7 copies, index 6 is row 1,
            // column 1; there are 2 rows, the last holds (7-1)%5+1 = 2 copies and earlier rows
            // hold 5.
            switch (alignType)
            {
                // The parent origin is the top-left corner: x grows right, y grows down, and each
                // cell is preceded by a gap. For column 2 with gap 0.1 and width 1, x = 3*0.1 +
                // 2*1 + 0.5 = 2.8.
                case AlignType.TopLeft:

                    tempTransform.localPosition = new Vector3((curColumn + 1) * gap + curColumn * boundsV3.x + halfX, -((curRow + 1) * gap + curRow * boundsV3.y + halfY), 0) - offset;
                    break;
                // Each row is centered horizontally on x = 0 using its own copy count, so a short
                // last row is centered too; y grows down as in TopLeft.
                case AlignType.TopCenter:
                    {
                        //当前的图片是这一行的第1到curRowColumnNum个
                        //要进行x坐标分布求解
                        float x;

                        if (curColumn == 0 && curRowColumnNum == 1)//特殊情况，这一行就这一个不要调整直接为0
                        {
                            x = 0;
                        }
                        else
                        {
                            //数量为偶数的时候
                            if (curRowColumnNum / 2 == 0)
                            {
                                x = (curColumn - curRowColumnNum / 2f) * halfX * 2 + (curColumn - curRowColumnNum / 2f) * gap;
                            }
                            else//否则就是数量为奇数的时候
                            {
                                // Centers the row with a step of width plus gap. With width 1 and
                                // gap 0.2, 3 copies get x = -1.2, 0 and 1.2, and 2 copies get -0.6
                                // and 0.6.
                                x = (curColumn - curRowColumnNum / 2f + 0.5f) * halfX * 2 + (curColumn - curRowColumnNum / 2f + 0.5f) * gap;
                            }
                        }

                        tempTransform.localPosition = new Vector3(x, -((curRow + 1) * gap + curRow * boundsV3.y + halfY), 0) - offset;
                        break;
                    }
                // Mirror of TopLeft: columns run leftward from the parent origin, so the origin
                // marks the top-right corner.
                case AlignType.TopRight:

                    tempTransform.localPosition = new Vector3(-((curColumn + 1) * gap + curColumn * boundsV3.x + halfX), -((curRow + 1) * gap + curRow * boundsV3.y + halfY), 0) - offset;
                    break;

                // Columns run right from the origin while the rows are centered vertically on y =
                // 0. Unlike the Top cases, row 0 gets the lowest y, so later rows stack upward.
                case AlignType.MiddleLeft:
                    {
                        //当前的图片是这一行的第1到curRowColumnNum个
                        //要进行y坐标分布求解
                        float y;
                        if (curRow == 0 && totalRow == 1)//特殊情况，这一行就这一个不要调整直接为0
                        {
                            y = 0;
                        }
                        else
                        {
                            //数量为偶数的时候
                            if (totalRow / 2 == 0)
                            {
                                y = (curRow - totalRow / 2f) * halfY * 2 + (curRow - totalRow / 2f) * gap;
                            }
                            else//否则就是数量为奇数的时候
                            {
                                // With 3 rows of height 1 and gap 0, the rows sit at y = -1, 0 and
                                // 1.
                                y = (curRow - totalRow / 2f + 0.5f) * halfY * 2 + (curRow - totalRow / 2f + 0.5f) * gap;
                            }
                        }

                        tempTransform.localPosition = new Vector3((curColumn + 1) * gap + curColumn * boundsV3.x + halfX, y, 0) - offset;
                        break;
                    }
                // Combines both centerings: each row is centered on x = 0 by its own copy count
                // and the rows are centered on y = 0, forming a block around the parent origin.
                case AlignType.MiddleCenter:
                    {
                        //当前的图片是这一行的第1到curRowColumnNum个
                        //要进行y坐标分布求解
                        float x;
                        float y;
                        if (curColumn == 0 && curRowColumnNum == 1)//特殊情况，这一行就这一个不要调整直接为0
                        {
                            x = 0;
                        }
                        else
                        {
                            //数量为偶数的时候
                            if (curRowColumnNum / 2 == 0)
                            {
                                x = (curColumn - curRowColumnNum / 2f) * halfX * 2 + (curColumn - curRowColumnNum / 2f) * gap;
                            }
                            else//否则就是数量为奇数的时候
                            {
                                x = (curColumn - curRowColumnNum / 2f + 0.5f) * halfX * 2 + (curColumn - curRowColumnNum / 2f + 0.5f) * gap;
                            }
                        }

                        if (curRow == 0 && totalRow == 1)//特殊情况，这一行就这一个不要调整直接为0
                        {
                            y = 0;
                        }
                        else
                        {
                            //数量为偶数的时候
                            if (totalRow / 2 == 0)
                            {
                                y = (curRow - totalRow / 2f) * halfY * 2 + (curRow - totalRow / 2f) * gap;
                            }
                            else//否则就是数量为奇数的时候
                            {
                                y = (curRow - totalRow / 2f + 0.5f) * halfY * 2 + (curRow - totalRow / 2f + 0.5f) * gap;
                            }
                        }

                        tempTransform.localPosition = new Vector3(x, y, 0) - offset;
                        break;
                    }
                // Vertical centering as in MiddleLeft, with columns running leftward from the
                // origin.
                case AlignType.MiddleRight:
                    {
                        //当前的图片是这一行的第1到curRowColumnNum个
                        //要进行y坐标分布求解
                        float y;
                        if (curRow == 0 && totalRow == 1)//特殊情况，这一行就这一个不要调整直接为0
                        {
                            y = 0;
                        }
                        else
                        {
                            //数量为偶数的时候
                            if (totalRow / 2 == 0)
                            {
                                y = (curRow - totalRow / 2f) * halfY * 2 + (curRow - totalRow / 2f) * gap;
                            }
                            else//否则就是数量为奇数的时候
                            {
                                y = (curRow - totalRow / 2f + 0.5f) * halfY * 2 + (curRow - totalRow / 2f + 0.5f) * gap;
                            }
                        }

                        tempTransform.localPosition = new Vector3(-((curColumn + 1) * gap + curColumn * boundsV3.x + halfX), y, 0) - offset;
                        break;
                    }
                // The parent origin is the bottom-left corner: x grows right, y grows up, and row
                // 0 is at the bottom.
                case AlignType.BottomLeft:

                    tempTransform.localPosition = new Vector3((curColumn + 1) * gap + curColumn * boundsV3.x + halfX, (curRow + 1) * gap + curRow * boundsV3.y + halfY, 0) - offset;
                    break;
                // Rows are centered on x = 0 as in TopCenter but stacked upward from the origin.
                case AlignType.BottomCenter:
                    {
                        //当前的图片是这一行的第1到curRowColumnNum个
                        //要进行x坐标分布求解
                        float x;

                        if (curColumn == 0 && curRowColumnNum == 1)//特殊情况，这一行就这一个不要调整直接为0
                        {
                            x = 0;
                        }
                        else
                        {
                            //数量为偶数的时候
                            if (curRowColumnNum / 2 == 0)
                            {
                                x = (curColumn - curRowColumnNum / 2f) * halfX * 2 + (curColumn - curRowColumnNum / 2f) * gap;
                            }
                            else//否则就是数量为奇数的时候
                            {
                                x = (curColumn - curRowColumnNum / 2f + 0.5f) * halfX * 2 + (curColumn - curRowColumnNum / 2f + 0.5f) * gap;
                            }
                        }

                        tempTransform.localPosition = new Vector3(x, (curRow + 1) * gap + curRow * boundsV3.y + halfY, 0) - offset;
                        break;
                    }
                // Columns run leftward and rows upward, so the origin is the bottom-right corner.
                case AlignType.BottomRight:

                    tempTransform.localPosition = new Vector3(-((curColumn + 1) * gap + curColumn * boundsV3.x + halfX), (curRow + 1) * gap + curRow * boundsV3.y + halfY, 0) - offset;
                    break;
                // Any other alignment value leaves a new copy where Instantiate placed it under
                // the parent, and a reused copy keeps its previous position.
                default:
                    break;
            }


        }

        /// <summary>
        /// Runs the base reset first, then destroys every copy and empties the list.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            if (spawnParent != null)
            {
                for (int i = 0, length = resultTransforms.Count; i < length; i++)
                {
                    Destroy(resultTransforms[i].gameObject);
                }
                resultTransforms.Clear();

            }
        }
    }
}
