using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A medicine checks the target body part first and then applies its effect.
    /// </summary>
    public interface IMedicine
    {
        /// <summary>
        /// Returns whether the given body part is allowed for interaction and add effects that can be triggered on that body part.
        /// </summary>
        public bool IsBodyPartAllowed(MonoBehaviour sender);
        /// <summary>
        /// Triggers the implemented effects or even changes witch conditions can be used in a play script dependent on the medicine.
        /// </summary>
        public void UseMedicine(MonoBehaviour sender);
        /// <summary>
        /// Return the replay id of the medicine instance object
        /// </summary>
        public string GetReplayID();
    }
}
