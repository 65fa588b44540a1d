/*
 * Device that targets ITargetDefault objects, with only DeviceBase behaviour.
 */
using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR
{
    public class DeviceDefault : DeviceBase<ITargetDefault>
    {
    }
}
