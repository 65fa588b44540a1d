/*
 * Runs a warp, or a restore to the default warp, only while the homography screen's auto-warp
 * checkbox is ticked, and stores the outcome in lastResult. A non-negative return from the warper
 * counts as success. An unticked box counts as success without calling the warper.
 */
using UnityEngine;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Launcher.UI.Settings;
using ZALRAZO.Launcher.Cave.Warping;

namespace ZALRAZO.Launcher.Cave
{

    public class Execute : MonoBehaviour
    {
        [SerializeField]
        [Required] LauncherHomographyScreen _homographyScreen;
        [SerializeField]
        [Required] Warping.Warping _warping;

        [HideInInspector]
        public bool lastResult;

        private void AutoWarp()
        {
            if (_homographyScreen.autoWarpCheckbox.isOn)
            {
                Debug.Log("Do auto warp [Execute.cs]");
                // A negative return, such as -1, sets lastResult to false.
                lastResult = _warping.Warp() >= 0;
            }
            else
            {
                lastResult = true;
            }
        }

        private void AutoUnwarp()
        {
            if (_homographyScreen.autoWarpCheckbox.isOn)
            {
                lastResult = _warping.WarpDefault() >= 0;
            }
            else
            {
                lastResult = true;
            }
        }
    }

}
