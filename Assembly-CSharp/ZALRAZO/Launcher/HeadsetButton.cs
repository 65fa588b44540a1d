/*
 * Serialized pairing of a controller type with its button and sprite; Init must run before text is
 * read, because it copies the caption from the button's child text component, and if the button is
 * destroyed it logs an error and leaves text null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;
using static ZALRAZO.Unity.XR.UserBase;

namespace ZALRAZO.Launcher
{
    [Serializable]
    internal class HeadsetButton
    {
        public ControllerType headset;
        [Required]
        public Button button;
        [SerializeField, Required]
        private Sprite _sprite;

        public Sprite sprite
        {
            get
            {
                return _sprite;
            }
        }
        public string text { get; private set; }

        public void Init()
        {
            if (!button.IsComponentDestroyed())
            {
                this.text = button.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
            }
            else
            {
                Debug.LogErrorFormat("The button for the target {0} is null", this.headset.ToString());
            }
        }
    }
}
