using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public static partial class UIExtensions
    {
        /// <summary>
        /// As the dropdown SetValue: an equal value fires no event, so it is invoked by hand when forced.
        /// </summary>
        public static void SetValue(this Slider slider, float value, bool forceCallValueChangedEvent = true)
        {
            if (slider.value == value)
            {
                if (forceCallValueChangedEvent)
                {
                    slider.onValueChanged.Invoke(slider.value);
                }
            }
            else
            {
                slider.value = value;
            }
        }
    }
}
