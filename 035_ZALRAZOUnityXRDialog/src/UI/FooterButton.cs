using UnityEngine;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// Footer button of the dialog panel; its type tells the DialogController which action was chosen.
    /// </summary>
    public class FooterButton : MonoBehaviour
    {
        public enum Type { Validate, Cancel, Previous, Repeat }

        public Type type;
    }
}
