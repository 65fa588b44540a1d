namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Device that acts as a key: it targets ITargetKey objects (locks) and is placed on their key mountpoint.
    /// </summary>
    public class DeviceKey : DeviceBase<ITargetKey>
    {
    }
}
