/*
 * Shows a single reusable yes/no popup. Show fills the title, content and optional description,
 * labels or hides the two buttons, stores the two callbacks and starts the base popup's finalize
 * coroutine. OnClickYes and OnClickNo run the stored callback, log any exception it throws, and
 * then hide the popup with true or false, so a throwing callback does not keep the box open. Other
 * code reaches the box through the static instance property.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

using ZALRAZO;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherMessageBox : PopupBase
    {
        [SerializeField, Required] private TextMeshProUGUI _title;
        [SerializeField, Required] private TextMeshProUGUI _downloadContentText;
        [SerializeField, Required] private TextMeshProUGUI _applicationDescriptionText;
        [SerializeField, Required] private Button _okButton;
        [SerializeField, Required] private Button _closeButton;
        //
        private EmptyEvent _onClickOK;
        private EmptyEvent _onClickClose;
        //
        public static LauncherMessageBox instance { get; private set; }
        //
        public override string asyncInitFamily { get { return "501_LOADING_UI_APPS"; } }
        
        public override void Awake()
        {
            // Set before base.Awake runs; if several instances wake, the last one assigned wins.
            instance = this;
            base.Awake();
        }

        protected override IEnumerator InternalInit()
        {
            // Removes the first EventTrigger found on this object or its children, if one exists,
            // then waits one frame.
            var eventTrigger = GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>();
            if(eventTrigger != null)
            {
                UnityEngine.Object.Destroy(eventTrigger);
            }
            yield return null;
        }

        public void Show(string title, string content, string applicationDescription, EmptyEvent OnClickOK = null, EmptyEvent OnClickClose = null, string okButtonLabel = "Oui", string closeButtonLabel = "Non")
        {
            // The description panel is the text's parent, and it is hidden when the description is
            // null or empty.
            _applicationDescriptionText.transform.parent.gameObject.SetActive(!String.IsNullOrEmpty(applicationDescription));
            
            _title.text = title;
            _downloadContentText.text = content;

            int nbrOfLines = String.IsNullOrEmpty(applicationDescription) ? 0 : applicationDescription.Split('\n').Length;
            int nbrOfChars = String.IsNullOrEmpty(applicationDescription) ? 0 : applicationDescription.Length;

            if(XREnvironment.isCave && (nbrOfLines > 20 || nbrOfChars > 1000)) //Split string
            {
                string[] newLineSplit = applicationDescription.Split('\n');
                string newStr = newLineSplit[0];
                
                for(int i = 1; i < nbrOfLines; ++i)
                {
                    if(i == 20)
                        break;
                    
                    newStr += String.Format("\n{0}", newLineSplit[i]);
                }
                newStr += String.Format("\n\n[...]");

                _applicationDescriptionText.text = newStr;
            }
            else
            {
                if(!String.IsNullOrEmpty(applicationDescription))
                {
                    _applicationDescriptionText.text = applicationDescription;
                }
                else
                {
                    _applicationDescriptionText.text = String.Empty;
                }
            }

            // A null or empty label hides that button, though the label text is still written.
            _okButton.gameObject.SetActive(!String.IsNullOrEmpty(okButtonLabel));
            _okButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = okButtonLabel;

            _closeButton.gameObject.SetActive(!String.IsNullOrEmpty(closeButtonLabel));
            _closeButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = closeButtonLabel;

            // Each call replaces the callbacks from the previous Show; a null callback means that
            // button only closes the box.
            _onClickOK = OnClickOK;
            _onClickClose = OnClickClose;

            // As the last sibling, the box is drawn above the other UI under the same parent.
            transform.SetAsLastSibling();
            StartCoroutine(FinalizeShowCoroutine());
        }

        public void OnClickYes()
        {
            try
            {
                // The exception is logged rather than thrown so that Hide still runs.
                _onClickOK?.Invoke();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            // true reports the OK choice to the base popup; OnClickNo passes false.
            Hide(true);
        }

        public void OnClickNo()
        {
            try
            {
                _onClickClose?.Invoke();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }

            Hide(false);
        }
    }
}
