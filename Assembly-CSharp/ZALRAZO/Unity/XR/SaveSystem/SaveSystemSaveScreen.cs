/*
 * Save panel that fills in the current user's name and collects a save name. Init must run before
 * Show, because it resolves the text wrappers from the assigned transforms and hooks up the name
 * field and the save button. The save button is enabled only while the name field is non-empty. A
 * click is forwarded through OnClickSave, and any listener exception is logged.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Activity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.Types;

using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemSaveScreen : SaveSystemUIContentBase
    {
        #region Inspector
        [SerializeField, Required] private Image _saveImage = null;
        /// <summary>
        /// Not serialized; it is assigned in Init from _saveNameTransform.
        /// </summary>
        public ITextMeshProInputField_Wrapper saveName = null;
        [SerializeField, Required] private Transform _saveNameTransform = null;
        [SerializeField, Required] private Transform _userTransform = null;
        private ITextMeshProUGUI_Wrapper _user = null;
        [SerializeField, Required] private Transform _activityTransform = null;
        public ITextMeshProUGUI_Wrapper activity { get; private set; } = null;
        public ITextMeshProUGUI_Wrapper lastSave = null;
        [SerializeField, Required] private Transform _lastSaveTransform = null;
        [SerializeField, Required] private Button _saveButton = null;
        #endregion


        #region Property
        public Sprite saveScreenshot
        {
            get
            {
                return _saveImage.sprite;
            }
            set
            {
                _saveImage.sprite = value;
            }
        }
        #endregion
        #region Event
        public event EmptyEvent OnClickSave = null;
        #endregion


        #region Method Override
        internal override void Init()
        {
            base.Init();

            // Get elements
            saveName = _saveNameTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            saveName.onValueChanged.AddListener(SaveNameValueChanged);

            _user = _userTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            activity = _activityTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            lastSave = _lastSaveTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            _saveButton.onClick.AddListener(ClickSave);
        }

        public override void Show(bool rebuildLayout)
        {
            // Requires NotifyManager.instance and its activeUser to be set when the panel is
            // shown.
            _user.text = $"Utilisateur : {ActivityUtils.RetrieveUserName(NotifyManager.instance.activeUser.userName)}";

            base.Show(rebuildLayout);
        }
        #endregion


        #region Method
        private void SaveNameValueChanged(string text)
        {
            // Runs only on a value change, so the button's state before the first edit comes from
            // how it was set up in the scene.
            _saveButton.interactable = !string.IsNullOrEmpty(text);
        }

        private void ClickSave()
        {
            try
            {
                OnClickSave?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        #endregion
    }
}
