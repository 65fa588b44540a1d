/*
 * Fills and shows a launcher yes/no dialog with a title, content text, an optional description and
 * two labelled buttons, then runs the stored callback for whichever button is pressed. The static
 * ShowMessageBox finds the popup instance through LauncherRoot and only calls Show once async
 * initialization has finished. Show writes the texts, trims long descriptions in a CAVE setup,
 * hides buttons whose label is empty, and keeps the callbacks until OnClickYes or OnClickNo runs
 * one and hides the box.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherMessageBox : PopupBase
    {
        [SerializeField, Required]
        TextMeshProUGUI _title;
        [SerializeField, Required]
        TextMeshProUGUI _downloadContentText;
        [SerializeField, Required]
        TextMeshProUGUI _applicationDescriptionText;
        [SerializeField, Required]
        Button _okButton;
        [SerializeField, Required]
        Button _closeButton;

        EmptyEvent _onClickOK;
        EmptyEvent _onClickClose;

        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

        /// <summary>
        /// PopupBase.AsyncInit adds a click-to-hide entry to this EventTrigger before calling
        /// InternalInit, so destroying the trigger here means the box can only be closed through
        /// its buttons.
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            EventTrigger eventTrigger = GetComponentInChildren<EventTrigger>();
            if (eventTrigger != null)
            {
                Destroy(eventTrigger);
            }

            yield return null;
        }

        /// <summary>
        /// Returns false and shows nothing when the popup is missing, destroyed or not yet
        /// initialized, so callers can tell whether the question was actually asked.
        /// </summary>
        public static bool ShowMessageBox(string title, string content, string applicationDescription, EmptyEvent onClickOK = null, EmptyEvent onClickClose = null, string okButtonLabel = "Oui", string closeButtonLabel = "Non")
        {
            bool result = false;
            LauncherMessageBox msgBox = LauncherRoot.GetPopupFromType<LauncherMessageBox>();
            if (!IGameObjectHelper.IsDestroyed(msgBox) && msgBox.asyncInitDone)
            {
                msgBox.Show(title, content, applicationDescription, onClickOK, onClickClose, okButtonLabel, closeButtonLabel);
                result = true;
            }

            return result;
        }

        public void Show(string title, string content, string applicationDescription, EmptyEvent onClickOK = null, EmptyEvent onClickClose = null, string okButtonLabel = "Oui", string closeButtonLabel = "Non")
        {
            // The description's parent panel is shown only when there is a description, so an
            // empty one leaves no blank block in the layout.
            _applicationDescriptionText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(applicationDescription));

            _title.text = title;
            _downloadContentText.text = content;

            // Lines are counted by splitting on '\n', so "a\nb" counts 2 and a trailing newline
            // adds one more empty line.
            int nbLinesDescription = string.IsNullOrEmpty(applicationDescription) ? 0 : applicationDescription.Split('\n').Length;
            int nbCharactereDescription = string.IsNullOrEmpty(applicationDescription) ? 0 : applicationDescription.Length;

            if (XREnvironment.isCave && (nbLinesDescription > 20 || nbCharactereDescription > 1000))
            {
                string[] tab = applicationDescription.Split('\n');
                string result = tab[0];

                for (int i = 1; i < nbLinesDescription; i++)
                {
                    if (i == 20)
                        break;

                    result = $"{result}\n{tab[i]}";
                }

                result = $"{result}\n\n[...]";
                _applicationDescriptionText.text = result;
            }
            else
            {
                if (!string.IsNullOrEmpty(applicationDescription))
                {
                    _applicationDescriptionText.text = applicationDescription;
                }
                else
                {
                    _applicationDescriptionText.text = string.Empty;
                }
            }

            // An empty or null label hides its button, so passing an empty closeButtonLabel gives
            // a single-button box; the label text is still written to the hidden button.
            _okButton.gameObject.SetActive( !string.IsNullOrEmpty(okButtonLabel));
            _okButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true).text = okButtonLabel;

            _closeButton.gameObject.SetActive(!string.IsNullOrEmpty(closeButtonLabel));
            _closeButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true).text = closeButtonLabel;

            // Each call replaces the callbacks of the previous one, so only the latest Show
            // decides what the buttons do.
            _onClickOK = onClickOK;
            _onClickClose = onClickClose;
            
            // Moving the popup to the last sibling makes Unity UI draw it above the other children
            // of the same parent.
            this.transform.SetAsLastSibling();
            Show();
            RebuildLayoutAsync();
        }

        /// <summary>
        /// An exception thrown by the callback is logged and not rethrown, so the box still hides
        /// after a failing handler.
        /// </summary>
        public void OnClickYes()
        {
            try
            {
                _onClickOK?.Invoke();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }

            Hide(false);
        }

        public void OnClickNo()
        {
            try
            {
                _onClickClose?.Invoke();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }

            Hide(false);
        }
    }
}
