/*
 * Names the four vector components in order X, Y, Z, W, numbered 0 to 3.
 */
namespace ZALRAZO.Core.Unity
{
    public enum VectorAxis { X, Y, Z, W }
}
