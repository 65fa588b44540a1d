/*
 * Waits for user-change messages until it has both a collaborative user and another user. It then
 * calls StartVersionCheckup once, after checking that neither user is destroyed. It unsubscribes
 * right after that call, so the check cannot run again.
 */
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity {
    [RequireComponent(typeof(UIWindow))]
    public class UIVersionChecker : MonoBehaviour {
        private UIWindow _uiWindow;
        private IUser _activeUser;
        private IUser _collaborativeUser;

        private void Start() {
            _uiWindow = GetComponent<UIWindow>();

            NotifyManager.instance.OnMessage += OnMessage;
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {
            if (message == "user_change" && sender is IUser) {
                // The collaborative user and the other user are stored separately, and a later
                // message for the same kind replaces the earlier one.
                if(sender is CollaborativeUser) {
                    _collaborativeUser = sender as CollaborativeUser;
                } else {
                    _activeUser = sender as IUser;
                }

                if (!_activeUser.IsDestroyed() && !_collaborativeUser.IsDestroyed()) {
                    StartVersionCheckup();
                    // Unsubscribes so the checkup cannot be started a second time.
                    NotifyManager.instance.OnMessage -= OnMessage;
                }
            }
        }

        private void StartVersionCheckup() {
        }
    }
}
