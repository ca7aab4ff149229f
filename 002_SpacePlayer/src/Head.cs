using UnityEngine;

namespace SpacePlayer
{
    /// <summary>
    /// 播放器视窗的头部标记：视窗初始化时挂在视窗物体上
    /// </summary>
    public class Head : MonoBehaviour
    {
    }
}
