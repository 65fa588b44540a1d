namespace ZALRAZO.Unity
{
    using UnityEngine;

    /// <summary>
    /// Mirrors members that Component already has, so a MonoBehaviour meets this contract without
    /// extra code.
    /// </summary>
    public interface IGameObject
    {
        /// <summary>
        /// refer to Component's counterpart
        /// </summary>
        Transform transform { get; }

        /// <summary>
        /// refer to Component's counterpart
        /// </summary>
        GameObject gameObject { get; }

        /// <summary>
        /// use enabled property to turn on and off the appcores events, so as to use it within Unity inspector
        /// </summary>
        bool enabled { get; set; }
    }
}
