/*
 * Collects one controller model per controller type from its children and shows only the current
 * type's model. Updates and anchor lookups are forwarded to that model. Init must run before any
 * other member, because the dictionary stays null until then. Changing currentControllerType hides
 * the previous model and shows the new one.
 */
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [ZALRAZOCustomEditor]
    public class HandControllerModelHandler : CoreMonoBehaviour
    {
        private Dictionary<UserBase.ControllerType, IControllerModel> _controllers;
        /// <summary>
        /// Quest2 is shown until another type is assigned.
        /// </summary>
        private UserBase.ControllerType _controllerType = UserBase.ControllerType.Quest2;
        
        public UserBase.ControllerType currentControllerType
        {
            get
            {
                return _controllerType;
            }

            set
            {
                // If no model exists for the new type, nothing stays visible. Assigning the same
                // type hides the model and then shows it again.
                if (_controllers.TryGetValue(_controllerType, out IControllerModel controller))
                    controller.gameObject.SetActive(false);
                
                _controllerType = value;
                
                if (_controllers.TryGetValue(_controllerType, out IControllerModel nextController))
                    nextController.gameObject.SetActive(true);
            }
        }
        
        public bool ContainsControllerType(UserBase.ControllerType controllerType)
        {
            return _controllers.ContainsKey(controllerType);
        }

        internal void Init(IControllerInput controllerInput)
        {
            _controllers = new Dictionary<UserBase.ControllerType, IControllerModel>();
            
            // Inactive children are included so that hidden models are still registered.
            var list = gameObject.GetComponentsInChildren<IControllerModel>(true);
            for (int i = 0; i < list.Length; i++)
            {
                // Dictionary.Add throws if two children report the same controller type.
                _controllers.Add(list[i].controllerType, list[i]);
                
                list[i].gameObject.SetActive(list[i].controllerType == currentControllerType);
                // Every model receives the same input source, whether or not it is shown.
                list[i].Init(controllerInput);
            }
        }

        internal void DoUpdate()
        {
            // If no model exists for the current type, nothing is updated.
            if (_controllers.TryGetValue(currentControllerType, out var controller))
            {
                controller.DoUpdate();
            }
        }

        internal Transform GetRayOffsetAnchor()
        {
            Transform rayOffset = null;
            
            if (_controllers.TryGetValue(currentControllerType, out var controller))
            {
                rayOffset = controller.rayOffsetAnchor;
            }

            return rayOffset;
        }

        /// <summary>
        /// Returns the model's mapping anchors, not the button parts from GetButton. For example,
        /// Grab maps to releaseMapping. It returns null when there is no model or the ID is not
        /// listed.
        /// </summary>
        public Transform GetButtonTransform(ButtonID buttonID)
        {
            if (_controllers.TryGetValue(currentControllerType, out var controller))
            {
                switch (buttonID)
                {
                    case ButtonID.Trigger:
                        return controller.actionMapping;
                    case ButtonID.PrimaryTouch:
                    case ButtonID.PrimaryButton:
                    case ButtonID.Grab:
                        return controller.releaseMapping;
                    case ButtonID.SecondaryTouch:
                    case ButtonID.SecondaryButton:
                        return controller.inventoryMapping;
                    case ButtonID.Thumbstick:
                        return controller.teleportMapping;
				
                    default:
                        return null;
                }
            }
			
            return null;
        }
    }
}
