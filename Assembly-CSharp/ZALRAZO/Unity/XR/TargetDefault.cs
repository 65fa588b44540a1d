using UnityEngine;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// Implements the most common functions of a Target, intended to be used as a base for custom Targets.
    /// Note that this implementation is desined to be robust with inheritance. For example you can inherit
    /// from this class for deriving custom buttons and use function such as <see cref="DoInteract(IUserDevice)">DoInteract</see> and
    /// <see cref="Highlight(string, float, float, Color?, IUserDevice, bool)">Hightlight</see> in
    /// a simple way.
    /// 
    /// <para><see cref="TargetDevice"/> is a use example of this base class. </para>
    /// </summary>
    public class TargetDefault : TargetBase, ITargetDefault {
        /// <summary>
        /// Implements the default progress to check if the button has been pressed by an important user.
        /// custom<see cref="TargetBase.DoInteract(IUserDevice)">DoInteract</see> and
        /// <see cref="TargetBase.Highlight(string, float, float, Color?, IUserDevice, bool)">Hightlight</see>.
        /// </summary>
        /// <returns>Returns the result of the interaction.</returns>
        /// <param name="userDevice">The device that wants to interact and perform operations in the custom overrides</param>
        protected override bool DoInteract (ZALRAZO.Unity.XR.IUserDevice userDevice) {
            bool result = false;
            if (userDevice.input.IsButtonDown(ButtonID.Select)) {
                result = true;
            }
            return result;
		}

        /// <summary>
        /// Empty hook; derived targets override it to react to an inventory item used on them.
        /// </summary>
        public virtual void UseInventoryItem (IUserDevice userDevice, TargetDefault target) { }
    }
}
