/*
 * Each frame, moves to the active CaveUser's multiFacer position. Any other kind of active user
 * deactivates this object, which stops Update, and with no active user nothing changes.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.Cave
{
    public class UISystemCenter : MonoBehaviour
    {
        void Update()
        {
            if (NotifyManager.instance.activeUser != null)
            {
                if (NotifyManager.instance.activeUser is CaveUser)
                    transform.position = (NotifyManager.instance.activeUser as CaveUser).multiFacer.transform.position;
                else
                    gameObject.SetActive(false);
            }
        }
    }
}
