/*
 * Names voices for speech synthesis; Unity stores enum fields as integers, so inserting a name
 * mid-list shifts saved selections.
 */
namespace Wormhole
{
    /// <summary>
    /// 阿里CosyVoice语音合成的音色，名称即发送给服务的voice参数；对应的模型见GeneralUtility.GetModelViaVoice
    /// </summary>
    public enum AliCosyVoice
    {
        longxiaochun,
        loongstella,
        longxiaocheng,
        longcheng,
        longshuo,
        longjielidou,
        longtong,
        longjielidou_v3,
        longshanshan_v3,
        longniuniu_v3,
        longhuhu_v3,
        longfei_v3,
        longxiaochun_v3,
        longxiaoxia_v3,
        longyumi_v3,
        longanyun_v3,
        longanlang_v3,
        longanwen_v3,
        longanyang,
        longanhuan
    }
}
