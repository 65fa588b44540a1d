using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Input module that exposes its pointer data per pointer ID.
    /// </summary>
    public interface ICustomInputModule : IGameObject
    {
        /// <summary>
        /// Get pointer event data on the specified ID
        /// </summary>
        /// <param name="id"> The ID of the pointer event data </param>
        /// <param name="data"> Container of the pointer event data </param>
        /// <param name="create"> If true, pointer event data will be created when its ID does not exist </param>
        bool GetPointerEventData(int id, out PointerEventData data, bool create);
    }
}
