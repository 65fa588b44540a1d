namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A target for the handler device interaction.
    /// </summary>
    public interface ITargetHandler : ITargetInteractive
    {
    }
}
