/*
 * Plain holder that ties a slider button to the reference, download URL and full product name of
 * an update.
 */
using UnityEngine;

namespace ZALRAZO.Launcher
{
    class UpdateData
    {
        public ZALRAZO.Unity.UI.UISliderButton uiSliderButton;
        public string reference;
        public string downloadURL;
        public string fullProductName;
    }
}
