/*
 * Menu with two buttons that ask, through OnRequestWindowChange, to switch to the save screen or
 * to the activity selector. ChangeSaveState and ChangeLoadState only toggle whether each button
 * can be clicked, and the buttons do nothing until Init has added their listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemMainTypeSelector : SaveSystemUIContentBase
    {
        [SerializeField] [Validator.Required] private Button _saveButton = null;
        [SerializeField] [Validator.Required] private Button _loadButton = null;

        internal override void Init()
        {
            base.Init();
            _saveButton.onClick.AddListener(() =>
            {
                OnRequestWindowChange(typeof(SaveSystemSaveScreen));
            });

            _loadButton.onClick.AddListener(() =>
            {
                OnRequestWindowChange(typeof(SaveSystemActivitySelector));
            });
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
