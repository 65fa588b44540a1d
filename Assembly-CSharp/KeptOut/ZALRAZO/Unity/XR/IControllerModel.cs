/*
 * Contract for a controller model: initialised from an XR input device, typed, replayable, and
 * able to return the transform for a button.
 */
using ZALRAZO.Unity.XR.Generic;
using UnityEngine;
using UnityEngine.XR;
using static ZALRAZO.Unity.XR.UserBase;

namespace ZALRAZO.Unity.XR
{
    public interface IControllerModel : ZALRAZO.Unity.IGameObject, IReplayable
    {
        void Init(InputDevice inputDevice);
        ControllerType controllerType { get; }

        Transform GetButton(ButtonID buttonID);
    }
}
