using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Objects marked this way can be ignored by the teleport ray.
    /// </summary>
    public interface ITeleporterPassThrough : IGameObject, IActivable
    {
        /* Check if a component isn't visible from a raycast controller */
        bool passThroughActive { get; set; }
    }
}
