/*
 * Menu panel with two buttons: once Init has run, Save and Load raise OnRequestWindowChange with
 * the save screen or activity selector type, and the two ChangeState methods only set each
 * button's interactable flag.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemMainTypeSelector : SaveSystemUIContentBase
    {
        [SerializeField, Required] private Button _saveButton;
        [SerializeField, Required] private Button _loadButton;

        internal override void Init()
        {
            base.Init();
            _saveButton.onClick.AddListener(()=> OnRequestWindowChange(typeof(SaveSystemSaveScreen)));
            _loadButton.onClick.AddListener(()=> OnRequestWindowChange(typeof(SaveSystemActivitySelector)));
        }

        internal void ChangeSaveState(bool state)
        {
            _saveButton.interactable = state;
        }

        internal void ChangeLoadState(bool state)
        {
            _loadButton.interactable = state;
        }
    }
}
