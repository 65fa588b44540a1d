/*
 * When enabled while PlayMode reports the editor and it is stopped, this component asks its
 * sibling IUser component to check its license.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    [ExecuteInEditMode]
    public sealed class UserEditMode : MonoBehaviour {
        private void OnEnable() {
            if (PlayMode.isEditor && PlayMode.editor.isStopped) {
                CheckLicense();
            }
        }

        private void CheckLicense() {
            // An IUser component must be on the same GameObject, or GetComponent returns null and
            // this call throws.
            GetComponent<IUser>().CheckLicense();
        }
    }
}
