/*
 * Interface for a controller model that is also an IGameObject. Init hands it an IControllerInput,
 * DoUpdate is its refresh call, and GetButton maps a ButtonID to that button's Transform.
 */
using Exception=System.Exception;
using Object=UnityEngine.Object;
using Type=System.Type;

using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public interface IControllerModel : IGameObject
    {
        /// <summary>
        /// Transform that offsets the pointer ray.
        /// </summary>
        Transform rayOffsetAnchor { get; }
		
        UserBase.ControllerType controllerType { get; }
        string                  controllerTypeKey { get; }

        /// <summary>
        /// Transforms for the action, release, inventory and teleport mappings.
        /// </summary>
        Transform actionMapping  { get; }
        Transform releaseMapping { get; }
        Transform inventoryMapping { get; }
        Transform teleportMapping { get; }

        void Init(IControllerInput controllerInput);
        void DoUpdate();

        Transform GetButton(ButtonID buttonID);
    }
}
