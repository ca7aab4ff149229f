/*
 * Picks whether a bool fires its event on true or on false.
 */
namespace Wormhole
{
    /// <summary>
    /// bool值驱动事件的方式：值为真时驱动，或值为假时驱动
    /// </summary>
    public enum BoolDrivingType
    {
        True,
        False
    }
}
