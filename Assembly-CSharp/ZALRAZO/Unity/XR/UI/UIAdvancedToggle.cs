/*
 * Pairs a required Unity Toggle with the UIAdvancedBehaviour base in the "003_XR_UI" init family.
 */
using ZALRAZO.Core.Unity.Validator;

using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    public class UIAdvancedToggle : UIAdvancedBehaviour
    {
        [Required] public Toggle toggle;

        public override string asyncInitFamily => "003_XR_UI";
    }
}
