using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Lists the trash ids this object may be thrown into.
    /// </summary>
    public interface ITrashableElement : IGameObject
    {
        /// <summary>
        /// Authorized IDs for current object.
        /// </summary>
        string[] authorizedTrashIDs { get; }
    }
}
