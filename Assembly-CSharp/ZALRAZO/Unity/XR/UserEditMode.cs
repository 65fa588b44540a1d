/*
 * In the editor while play mode is stopped, enabling this component asks the IUser on the same
 * object to run CheckLicense.
 */
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    [ExecuteInEditMode]
    public sealed class UserEditMode : MonoBehaviour
    {
        private void OnEnable()
        {
            if(PlayMode.isEditor && PlayMode.editor.isStopped) CheckLicense();
        }

        private void CheckLicense()
        {
            if(TryGetComponent(out IUser user)) user.CheckLicense();
        }
    }
}
