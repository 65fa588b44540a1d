/*
 * Popup whose init family is set in the inspector and whose initialization does nothing beyond
 * waiting one frame.
 */
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Launcher.UI
{
    public class SimplePopup : PopupBase
    {
        [SerializeField]
        [ZALRAZO.Unity.Validator.Required]
        private string _asyncInitFamily = "501_LOADING_UI_APPS";
        public override string asyncInitFamily => _asyncInitFamily;

        protected override IEnumerator InternalInit()
        {
            yield return null;
        }
    }
}
