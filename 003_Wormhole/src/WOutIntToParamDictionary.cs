using UnityEngine;
using Wormhole;

namespace Wormhole
{
    /// <summary>
    /// 将int类数据直接输出到参数字典
    /// </summary>
    public class WOutIntToParamDictionary : WOutBase
    {
        //继承了WormholeBase之后，可以直接使用基类的字段，这些字段会显示在inspector上
        //例如，HeaderAttribute的作用是在inspector显示一个标题，以帮助使用者看懂这些字段是如何被使用的
        //修饰字段的SerializeField属性可以使私有字段在inspector窗口显示(类似字段左侧的图标可以切换inspector上字段的编辑状态)
        [Header("要存入的目标参数字典的参数名称")]
        public string targetParamNameInDictionary;

        /// <summary>
        /// 虫洞对外输出接口
        /// </summary>
        /// <param name="value"></param>
        public void Out(int value)
        {
            //虫洞输出逻辑开始
            OnStartOut();//该方法会通知输出的虫洞绑定的输出端输出
            //虫洞输出逻辑内容
            ParamDictionary.Instance.RecordParam(this.targetParamNameInDictionary + "|" + value.ToString());
            //虫洞输出逻辑结束
            OnEndOut();//该方法会通知输出的虫洞绑定的输出端输出
        }
    }
}
