/*
 * Chooses the axes that apply: both, horizontal only, or vertical only.
 */
namespace ZALRAZO.Unity.XR
{
    public enum AxisOptions { Both, Horizontal, Vertical }
}
