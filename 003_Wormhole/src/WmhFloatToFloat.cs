/*
 * Maps a float from an input range onto an output range and fires drivingEventByFloatOut with the
 * result. Initialize validates the input range and precomputes the coefficients a and c for the
 * chosen curve (linear, exponential, logarithmic or power). Each curve passes through (input
 * start, output start) and (input end, output end). StartTransData fires
 * drivingEventWhenWrongFloatIn for values outside the input range, and otherwise applies the same
 * curve's formula with those coefficients. Initialize must run again after the ranges or
 * distributionType change, since a and c are cached.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Wormhole
{
    /// <summary>
    /// WmhFloatToFloat是WormHoleBase的派生类，插座数据转换端口–浮点数转浮点数
    /// WmhFloatToFloat主要有以下属性和方法：
    /// 
    /// 属性：
    /// 
    /// startEndOfInputArea：输入值有效数据的起始和终止值，如输入数据为1-100，输出数据的标准要求为0-1，那么目标数据转换成和标准要求相匹配的数据的计算标的为1-100
    /// startEndOfOutputArea：输出值的起始和终止值
    /// 
    /// 方法：
    /// 
    /// StartTransData(float _value)浮点数数据转换后数据驱动的方法：
    /// 
    /// drivingEventByFloatOut：浮点数作为参数的后续UnityEvent事件组
    /// </summary>
    public class WmhFloatToFloat : WormHoleBase
    {

        //我的计算公式最初类似：y=ax+b，尺寸范围10到20，转化为0到10，于是有10=20a+b，0=10a+b，解得a=1,b=-10，于是y=x-10

        private float value;

        /// <summary>
        /// 有效数据区间范围
        /// </summary>
        [Header("有效输入值的范围起始和终止值,超出该范围的值不予解析和驱动")]
        public Vector2 startEndOfInputArea;
        /// <summary>
        ///  输出值的最小和最大值
        /// </summary>
        [Header("输出值的最小和最大值，startEndOfInputArea的范围起始终止值对应的输出起始终止值")]
        public Vector2 startEndOfOutputArea;

        /// <summary>
        /// Curve coefficients set by Initialize. Their meaning depends on distributionType; for the
        /// linear case, a is the slope and c is the output start.
        /// </summary>
        private float a, c, baseValue;
        /// <summary>
        /// 输入数据区间是否有效
        /// </summary>
        private bool minMaxIsEffect;

        [Header("原始数据与目标坐标值变化的对应关系：线性、指数和对数分布")]
        public DistributionType distributionType;

        /// <summary>
        /// 浮点数转换出参数类型为浮点数的后续UnityEvent事件
        /// </summary>
        [Header("【方法参数必须是float值】输出的float值直接驱动的目标事件")]
        public UnityEvent drivingEventByFloatOut;

        /// <summary>
        /// 浮点数转换时输入的值不在指定范围内时触发的UnityEvent事件
        /// </summary>
        [Header("输入值不在startEndOfInputArea指定范围内时触发的事件")]
        public UnityEvent drivingEventWhenWrongFloatIn;

        private bool haveDriven;
        /// <summary>
        /// If the range check fails, minMaxIsEffect stays false and later StartTransData calls log
        /// an error and return.
        /// </summary>
        public override void Initialize()
        {
            AreaIsEffective();
            if (!minMaxIsEffect)
            {
                return;
            }
            switch (distributionType)
            {
                case DistributionType.Exp10:
                    // Exponential curve out = c·10^(a·x): a is log10 of the output ratio per input
                    // unit, and c scales the curve to hit the output start. Example: input 0..2
                    // and output 1..100 give a = 1 and c = 1, so x = 1 maps to 10. Both output
                    // ends must be non-zero with the same sign for the log of their ratio to
                    // exist.
                    a = Mathf.Log10(startEndOfOutputArea.y / startEndOfOutputArea.x) / (startEndOfInputArea.y - startEndOfInputArea.x);
                    c = startEndOfOutputArea.x / Mathf.Pow(10, (Mathf.Log10(startEndOfOutputArea.y / startEndOfOutputArea.x) / (startEndOfInputArea.y - startEndOfInputArea.x)) * startEndOfInputArea.x);
                    return;

                case DistributionType.Exp2:
                    a = Mathf.Log(startEndOfOutputArea.y / startEndOfOutputArea.x, 2) / (startEndOfInputArea.y - startEndOfInputArea.x);
                    c = startEndOfOutputArea.x / Mathf.Pow(2, (Mathf.Log(startEndOfOutputArea.y / startEndOfOutputArea.x, 2) / (startEndOfInputArea.y - startEndOfInputArea.x)) * startEndOfInputArea.x);
                    return;

                case DistributionType.ExpE:
                    a = Mathf.Log(startEndOfOutputArea.y / startEndOfOutputArea.x) / (startEndOfInputArea.y - startEndOfInputArea.x);
                    c = startEndOfOutputArea.x / Mathf.Exp((Mathf.Log(startEndOfOutputArea.y / startEndOfOutputArea.x) / (startEndOfInputArea.y - startEndOfInputArea.x)) * startEndOfInputArea.x);
                    return;

                case DistributionType.Log10:
                    // Log curve out = c·log10(a·x), solved so both ends match; the output ends
                    // must differ. Example: input 1..100 and output 0..2 give c = 1 and a = 1, so
                    // x = 10 maps to 1.
                    a = Mathf.Pow(10, (startEndOfOutputArea.x * Mathf.Log10(startEndOfInputArea.y) - startEndOfOutputArea.y * Mathf.Log10(startEndOfInputArea.x)) / (startEndOfOutputArea.y - startEndOfOutputArea.x));
                    c = (startEndOfOutputArea.y - startEndOfOutputArea.x) / (Mathf.Log10(startEndOfInputArea.y) - Mathf.Log10(startEndOfInputArea.x));
                    return;

                case DistributionType.Log2:
                    a = Mathf.Pow(2, (startEndOfOutputArea.x * Mathf.Log(startEndOfInputArea.y, 2) - startEndOfOutputArea.y * Mathf.Log(startEndOfInputArea.x, 2)) / (startEndOfOutputArea.y - startEndOfOutputArea.x));
                    c = (startEndOfOutputArea.y - startEndOfOutputArea.x) / (Mathf.Log(startEndOfInputArea.y, 2) - Mathf.Log(startEndOfInputArea.x, 2));
                    return;

                case DistributionType.Ln:
                    a = Mathf.Exp((startEndOfOutputArea.x * Mathf.Log(startEndOfInputArea.y) - startEndOfOutputArea.y * Mathf.Log(startEndOfInputArea.x)) / (startEndOfOutputArea.y - startEndOfOutputArea.x));
                    c = (startEndOfOutputArea.y - startEndOfOutputArea.x) / (Mathf.Log(startEndOfInputArea.y) - Mathf.Log(startEndOfInputArea.x));
                    return;

                case DistributionType.Power:
                    // Power curve out = c·x^a. Example: input 1..4 and output 1..16 give a =
                    // ln16/ln4 = 2 and c = 1, so x = 2 maps to 4.
                    a = (float)(Math.Log(startEndOfOutputArea.y / startEndOfOutputArea.x) / Math.Log(startEndOfInputArea.y / startEndOfInputArea.x));
                    c = startEndOfOutputArea.x / Mathf.Pow(startEndOfInputArea.x, a);
                    return;

                default:
                    // Linear case: a is the slope over the input span and c is the output start,
                    // and StartTransData offsets by the input start. For example, input 10..20 and
                    // output 0..1 map 15 to 0.1·5 + 0 = 0.5.
                    a = (startEndOfOutputArea.y - startEndOfOutputArea.x) / (startEndOfInputArea.y - startEndOfInputArea.x);
                    c = startEndOfOutputArea.x;
                    return;
            }
        }
        /// <summary>
        /// 浮点数转换之前数据驱动的方法
        /// </summary>
        public void StartTransData(float _value)
        {
            if (!minMaxIsEffect)
            {
                Debug.LogError(transform.name + "物体的WmhFloatToFloat脚本的");
                return;
            }
            // Bounds are inclusive and assume x < y; with a reversed range such as 20..10, every
            // input counts as out of range.
            if (_value < startEndOfInputArea.x || _value > startEndOfInputArea.y)
            {
                if (drivingEventWhenWrongFloatIn != null)
                {
                    drivingEventWhenWrongFloatIn.Invoke();
                    return;
                }
                return;
            }
            // OnStartTransData is reached only for in-range values, so rejected inputs leave the
            // base state untouched.
            OnStartTransData();

            value = _value;

            float output = 0;
            switch (distributionType)
            {
                case DistributionType.Log10:
                    output = Mathf.Log10(a * value) * c;
                    break;
                case DistributionType.Log2:
                    output = Mathf.Log(a * value, 2) * c;
                    break;
                case DistributionType.Ln:
                    output = Mathf.Log(a * value) * c;
                    break;
                case DistributionType.Exp10:
                    output = c*Mathf.Pow(10, a * value) ;
                    break;
                case DistributionType.Exp2:
                    output = c * Mathf.Pow(2, a * value);
                    break;
                case DistributionType.ExpE:
                    output = c * Mathf.Exp(a * value);
                    break;
                case DistributionType.Power:
                    output = c*Mathf.Pow(value, a);
                    break;
                default:
                    output = a * (value - startEndOfInputArea.x) + c;
                    break;
            }
            haveResultData = true;
            // haveDataIn is not set in this class; the result is sent only when the base's state
            // marks data as arrived.
            if (haveDataIn && haveResultData)
            {
                DriveEventWithFloat(drivingEventByFloatOut, output, out haveDriven);
            }
        }

        private void AreaIsEffective()
        {
            // Log curves need a non-zero input start and end, since the coefficients take their
            // logarithms.
            if (distributionType == DistributionType.Log10 || distributionType == DistributionType.Log2 || distributionType == DistributionType.Ln)
            {
                if (startEndOfInputArea.x == 0 || startEndOfInputArea.y == 0)
                {
                    minMaxIsEffect = false;
                    Debug.LogError(transform.name + "数据无效，对数分布的情况下数据区间的最小值和最大值都不能为0");
                    return;
                }
            }

            // An input range that is a single point would divide by zero in every curve.
            if (startEndOfInputArea.x == startEndOfInputArea.y)
            {
                minMaxIsEffect = false;
                Debug.LogError(transform.name + "数据无效，需要区间值的数据显示组件不允许源数据的取值区间为一个点，即inputMinMax .x 和 inputMinMax.y不能相等");
                return;
            }

            minMaxIsEffect = true;

        }

    }
}
