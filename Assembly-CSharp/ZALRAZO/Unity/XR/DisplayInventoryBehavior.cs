/*
 * For Model and VR360Animator users, a TriggerTips press on one device is forwarded as a press of
 * that hand's tips button on the opposite device. It returns false in every case.
 */
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    public class DisplayInventoryBehavior : TargetDefault
    {
        protected override bool DoInteract(IUserDevice userDevice)
        {
            if (userDevice.activeUser.userType == UserType.Model || userDevice.activeUser.userType == UserType.VR360Animator)
            {
                if (userDevice.input.IsButtonDown(ButtonID.TriggerTips))
                {
                    // Example: a press on the Left device marks TriggerTipsLeft as pressed on the
                    // Right device.
                    Side oppositeSide = userDevice.side == Side.Left ? Side.Right : Side.Left;
                    ButtonID buttonTips = userDevice.side == Side.Left ? ButtonID.TriggerTipsRight : ButtonID.TriggerTipsLeft;
                    userDevice.activeUser.GetDevice(oppositeSide).input.UpdateButtonValues(buttonTips, true, true, false);
                }
            }
            return false;
        }
    }
}
