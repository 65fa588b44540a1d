namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A target for the default device interaction.
    /// </summary>
    public interface ITargetDefault : ITargetInteractive
    {
    }
}
