/*
 * Creates, stores and checks a four-character PIN in a popup with two views. ShowPinCodeEdit shows
 * two inputs that must match before the confirm button enables, then stores the encrypted text
 * through LauncherStatic under a fixed key. ShowPinCodeConfirmation shows one input; once it holds
 * four characters, it is compared with the decrypted stored value. A match records the time, calls
 * the caller's callback and hides. needToAskForPIN uses that time to skip asking again within
 * thirty seconds, and Close from the edit view deletes the stored PIN.
 */
using ZALRAZO.Encryption;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
    public class PinCodePopup : PopupBase
    {
        /// <summary>
        /// Seconds that a successful confirmation stays valid for needToAskForPIN.
        /// </summary>
        private const float __PIN_VAILIDITY = 30.0f;
        private const string __SALT_KEY = "PIN_CODE";
        private const string __PIN_KEY = "PIN";

        /// <summary>
        /// Set in Awake; every static member reads through it.
        /// </summary>
        private static PinCodePopup _instance;

        [SerializeField, Required]
        private GameObject _editionContent;

        [SerializeField, Required]
        private GameObject _confirmationContent;

        [SerializeField, Required]
        private Transform _firstPinInputTransform;
        private ITextMeshProInputField_Wrapper _firstPinInput;

        [SerializeField, Required]
        private Image _firstPinValidationSprite;


        [SerializeField, Required]
        private Transform _secondPinInputTransform;
        private ITextMeshProInputField_Wrapper _secondPinInput;

        [SerializeField, Required]
        private Image _secondPinValidationSprite;

        [SerializeField, Required]
        private Transform _confirmationPinInputTransform;
        private ITextMeshProInputField_Wrapper _confirmationPinInput;

        [SerializeField, Required]
        private Image _confirmationValidationSprite;

        [SerializeField, Required]
        private Sprite _validSprite;

        [SerializeField, Required]
        private Sprite _notValidSprite;


        [SerializeField, Required]
        private Button _editConfirmationButton;
        public static bool hasPIN => LauncherStatic.HasValue(__PIN_KEY);
        /// <summary>
        /// True when a PIN is stored and it was either never confirmed or confirmed over 30 s ago.
        /// E.g. if confirmed at 100 s, it is false at 125 s and true at 131 s. Reads _instance, so
        /// this popup must have woken.
        /// </summary>
        public static bool needToAskForPIN => hasPIN && (_instance._lastPinValidation < 0.0f || Time.time > _instance._lastPinValidation + __PIN_VAILIDITY);
        /// <summary>
        /// A negative value means no confirmation has happened yet.
        /// </summary>
        private float _lastPinValidation = -1.0f;
        private EmptyEvent PinConfirmationDone;

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        public override void Awake()
        {
            _instance = this;
            base.Awake();
        }
        /// <summary>
        /// Listeners are added once here: both edit inputs share OnEditValueChanged, and the
        /// confirmation input uses OnValueChanged.
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            _firstPinInput = _firstPinInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _firstPinInput.onValueChanged.AddListener(OnEditValueChanged);

            _secondPinInput = _secondPinInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _secondPinInput.onValueChanged.AddListener(OnEditValueChanged);

            _confirmationPinInput = _confirmationPinInputTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _confirmationPinInput.onValueChanged.AddListener(OnValueChanged);

            _editConfirmationButton.onClick.AddListener(OnClickCodeCreationConfirmation);

            yield return null;
        }


        /// <summary>
        /// Clears both inputs, resets their indicators and disables the confirm button until
        /// OnEditValueChanged sees two equal four-character entries. End-edit on the first input
        /// moves focus to the second; end-edit on the second confirms if allowed.
        /// </summary>
        public static void ShowPinCodeEdit()
        {
            _instance._editConfirmationButton.gameObject.SetActive(true);
            _instance._editConfirmationButton.interactable = false;

            _instance._editionContent.SetActive(true);
            _instance._confirmationContent.SetActive(false);

            _instance._firstPinInput.text = string.Empty;
            _instance._firstPinValidationSprite.sprite = _instance._notValidSprite;
            _instance._firstPinInput.onEndEdit.AddListener(_instance.GoToSecondInput);
            _instance._firstPinInput.Select();

            _instance._secondPinInput.text = string.Empty;
            _instance._secondPinValidationSprite.sprite = _instance._notValidSprite;
            _instance._secondPinInput.onEndEdit.AddListener(_instance.ConfirmFromEnterInput);

            _instance.FinalizeShow();
        }

        private void GoToSecondInput(string text)
        {
            _secondPinInput.Select();
        }

        /// <summary>
        /// Enter on the second input confirms only while the button is enabled, so a short or
        /// mismatched PIN is not stored this way.
        /// </summary>
        private void ConfirmFromEnterInput(string text)
        {
            if (_editConfirmationButton.interactable)
            {
                OnClickCodeCreationConfirmation();
            }
        }

        /// <summary>
        /// Stores the second input's text, encrypted with the salt key, over any earlier PIN, then
        /// hides with true.
        /// </summary>
        private void OnClickCodeCreationConfirmation()
        {

            LauncherStatic.WriteToRegistry(__PIN_KEY, Encrypter.Encrypt(_secondPinInput.text, __SALT_KEY));
            Hide(true);
        }

        /// <summary>
        /// Hides the edit button and shows the confirmation view. The callback is kept until the
        /// next call and fires only on a correct entry.
        /// </summary>
        public static void ShowPinCodeConfirmation(EmptyEvent PinConfirmationDone)
        {
            _instance._editConfirmationButton.gameObject.SetActive(false);

            _instance._editionContent.SetActive(false);
            _instance._confirmationContent.SetActive(true);


            _instance.PinConfirmationDone = PinConfirmationDone;
            _instance._confirmationPinInput.text = string.Empty;
            _instance._confirmationValidationSprite.sprite = _instance._notValidSprite;
            _instance._confirmationPinInput.Select();

            _instance.FinalizeShow();
        }

        /// <summary>
        /// Checks only when the input holds exactly four characters, decrypting the value read from
        /// the registry and comparing it with the text. A mismatch just marks the indicator invalid
        /// and leaves the popup open.
        /// </summary>
        private void OnValueChanged(string newValue)
        {
            var inputText = _confirmationPinInput.text;
            if (inputText.Length == 4)
            {
                var result = Encrypter.Decrypt(LauncherStatic.ReadStringFromRegistry(__PIN_KEY, ""), __SALT_KEY);
                if (result == inputText)
                {
                    _confirmationValidationSprite.sprite = _validSprite;
                    _lastPinValidation = Time.time;
                    PinConfirmationDone?.Invoke();
                    Hide(true);
                }
                else
                {
                    _confirmationValidationSprite.sprite = _notValidSprite;
                }
            }
            else
            {
                _confirmationValidationSprite.sprite = inputText.Length == 4 ? _validSprite : _notValidSprite;
            }
        }

        /// <summary>
        /// The first input is marked valid at four characters. The second is valid only when both
        /// have four characters and are equal, or, while the first is incomplete, when it alone has
        /// four. E.g. "1234"/"1234" enables confirm, while "1234"/"1243" marks the second invalid
        /// and keeps the button disabled.
        /// </summary>
        private void OnEditValueChanged(string newValue)
        {
            var inputText = _firstPinInput.text;
            var inputText2 = _secondPinInput.text;
            var bothOk = inputText.Length == 4 && inputText2.Length == 4;
            _firstPinValidationSprite.sprite = inputText.Length == 4 ? _validSprite : _notValidSprite;

            if (inputText.Length == 4)
            {
                _secondPinValidationSprite.sprite = (bothOk && inputText == inputText2) ? _validSprite : _notValidSprite;
            }
            else
            {
                _secondPinValidationSprite.sprite = inputText2.Length == 4 ? _validSprite : _notValidSprite;
            }

            _editConfirmationButton.interactable = (inputText == inputText2 && bothOk);

        }

        /// <summary>
        /// Closing from the edit view deletes the stored PIN, so hasPIN becomes false. Closing from
        /// the confirmation view keeps the PIN and invokes no callback.
        /// </summary>
        public void Close()
        {
            if (_editionContent.activeInHierarchy)
            {
                LauncherStatic.DeleteValue(__PIN_KEY);
            }
            Hide(true);
        }
    }
}
