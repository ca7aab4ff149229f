/*
 * Fires the UnityEvent of the first configured entry whose key is close enough to an incoming
 * string. Closeness is the Levenshtein edit distance divided by the longer string's length. Show
 * walks the entries in array order and stops at the first match, so entry order sets priority when
 * several keys would qualify. Any exception during matching is logged and swallowed, and OnEndShow
 * still runs afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Wormhole
{
    /// <summary>
    /// One key-to-event entry. tolerance is the allowed fraction of differing characters: 0 demands
    /// an exact match, and 1 accepts any string.
    /// </summary>
    [Serializable]
    public class DicStringEvent
    {
        [Header("目标字符串")]
        public string dicKey;
        [Header("和目标字符串的相似程度的容差，容差为0，则Show传入的字符串必须与dicKey完全一致才会触发目标事件targetEvent")]
        public float tolerance = 0;
        [Header("Show传入的文本与目标字符串的差异小于等于阈值tolerance时要执行的目标事件")]
        public UnityEvent targetEvent;
    }
    public class DispStringToDicStringEvent : DisplayBase
    {
        [Header("string整形对应的触发事件")]
        public DicStringEvent[] stringToEventsDictionary;
        public void Show(string value)
        {
            OnStartShow();
            try
            {
                foreach (var item in stringToEventsDictionary)
                {
                    // Skipping when both strings are empty avoids dividing zero by zero below. An
                    // empty value against a non-empty key gives proximity 0, so it matches only
                    // when tolerance is 1.
                    if (value.Length == 0 && item.dicKey.Length == 0)
                    {
                        continue;
                    }
                    int distance = LevenshteinDistance(value, item.dicKey);
                    Debug.Log("value[" + value + "]和item.dicKey[" + item.dicKey + "]的编辑距离:" + distance);
                    // Example: value "cut" and key "cat" give distance 1 and longer length 3, so
                    // proximity is 1 - 1/3 ≈ 0.667 and the event fires once tolerance is roughly
                    // 0.34 or more.
                    float proximity = 1 - ((float)distance / Mathf.Max(value.Length, item.dicKey.Length));
                    if (proximity >= 1 - item.tolerance)
                    {
                        if (item.targetEvent != null)
                        {
                            item.targetEvent.Invoke();
                        }
                        else
                        {
                            Debug.Log("stringToEventsDictionary的dicKey项" + item.dicKey + "对应的targetEvent为空");
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("DispIntToDicEvent运行出错." + ex.Message);
            }
            OnEndShow();
        }

        //定义一个矩阵，用来记录源字符串和目标字符串之间的距离 
        public static int LevenshteinDistance(string source, string target)
        {
            var sourceLength = source.Length;
            var targetLength = target.Length;
            if (sourceLength == 0) return targetLength;
            if (targetLength == 0) return sourceLength;

            // Dynamic-programming table in which rows follow target positions and columns follow
            // source positions. Cell [j, i] holds the distance between the first j target
            // characters and the first i source characters. Row 0 and column 0 are the cost of
            // building from an empty string.
            var distance = new int[targetLength + 1, sourceLength + 1];

            for (int i = 0; i <= sourceLength; i++)
            {
                distance[0, i] = i;
            }

            for (int j = 1; j <= targetLength; j++)
            {
                distance[j, 0] = j;
            }

            for (int j = 0; j < targetLength; j++)
            {
                for (int i = 0; i < sourceLength; i++)
                {
                    int substitutionCost;
                    if (source[i].Equals(target[j]))
                    {
                        //如果对应位置字符相同，记为0
                        substitutionCost = 0;
                    }
                    else
                    {
                        //如果替换之后相同，修改就是的距离加1
                        substitutionCost = 1;
                    }
                    // Each cell takes the cheapest of three steps: substituting (diagonal plus
                    // cost), inserting (left neighbour plus 1) or deleting (upper neighbour plus
                    // 1).
                    distance[j + 1, i + 1] = Math.Min(
                                                        Math.Min((
                                                        distance[j, i] + substitutionCost),
                                                        (distance[j + 1, i] + 1)),//增加
                                                        (distance[j, i + 1] + 1)//减少 
                                                        );
                }
            }

            return distance[targetLength, sourceLength];
        }

    }
}
