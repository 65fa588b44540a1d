using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public static class Layer
    {
        /// <summary>
        /// Fixed index of the UI layer, used because NameToLayer("UI") does not work here.
        /// </summary>
        public const int DEFAULT_UI_LAYER = 5; // Layer.NameToLayer("UI"); does not work so we are working with the number instead
    }
}
