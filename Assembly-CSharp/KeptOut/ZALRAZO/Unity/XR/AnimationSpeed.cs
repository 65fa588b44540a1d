/*
 * Three relative speed settings: slower, normal and faster than normal.
 */
namespace ZALRAZO.Unity.XR
{
    public enum AnimationSpeed
    {
        Slower,
        Normal,
        Faster,
    }
}
