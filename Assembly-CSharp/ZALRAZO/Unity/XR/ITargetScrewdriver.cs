namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Target that only a screwdriver device may act on (a screw).
    /// </summary>
    public interface ITargetScrewdriver : ITargetInteractive
    {
    }
}
