/*
 * Save form of the save system, showing the screenshot, an editable save name, the user, activity
 * and last-save labels, and a Save button. Init resolves the text wrappers from their Transforms,
 * so the public label fields are null before it runs. SaveSystemGlobalUI fills these fields and
 * listens to OnClickSave.
 */
using ZALRAZO.Unity.Validator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemSaveScreen : SaveSystemUIContentBase
    {
        #region Inspector
        [SerializeField] [Required] private Image _saveImage = null;
        public ITextMeshProInputField_Wrapper saveName = null;
        [SerializeField] [Required] private Transform _saveNameTransform = null;
        public ITextMeshProUGUI_Wrapper _user = null;
        [SerializeField] [Required] private Transform _userTransform = null;
        public ITextMeshProUGUI_Wrapper activity { get; private set; }
        [SerializeField] [Required] private Transform _activityTransform = null;
        public ITextMeshProUGUI_Wrapper lastSave = null;
        [SerializeField] [Required] private Transform _lastSaveTransform = null;
        [SerializeField] [Required] private Button _saveButton = null;
        #endregion

        #region Public
        public Sprite saveScreenshot
        {
            get => _saveImage.sprite;
            set => _saveImage.sprite = value;
        }
        public event EmptyEvent OnClickSave;
        #endregion

        internal override void Init()
        {
            base.Init();
            saveName = _saveNameTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            saveName.onValueChanged.AddListener(SaveNameValueChanged);
            _user = _userTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            activity = _activityTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            lastSave = _lastSaveTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _saveButton.onClick.AddListener(ClickSave);

        }

        internal override void Show()
        {
            // The user label is refreshed every time the screen is shown.
            _user.text = string.Format("Utilisateur : {0}", SaveSystemGlobalUI.RetrieveUserName(NotifyManager.instance.activeUser.userName));
            base.Show();
        }

        private void SaveNameValueChanged(string text)
        {
            // Save is clickable only while the name is not empty.
            _saveButton.interactable = string.IsNullOrEmpty(text) == false;
        }

        private void ClickSave()
        {
            try
            {
                // Exceptions thrown by handlers are logged here instead of reaching the button's
                // click event; with no subscriber nothing happens.
                OnClickSave?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    } 
}
