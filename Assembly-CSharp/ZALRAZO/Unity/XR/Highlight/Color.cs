/*
 * Highlight colour names numbered from 0 in declaration order. None is an alias of Clear, so both
 * equal 0.
 */
namespace ZALRAZO.Unity.XR.Highlight
{
    public enum Color
    {
        Clear,
        Red,
        Orange,
        Yellow,
        Green,
        Blue,
        Cyan,
        Pink,
        Purple,
        SoftRed,
        SoftOrange,
        SoftYellow,
        SoftGreen,
        SoftCyan,
        SoftBlue,
        SoftPink,
        SoftPurple,
        White,
        InteractBlue,
        None = Clear,
    }
}
