/*
 * Serialized pairing of a target with its button; Init copies the caption and the sprite of the
 * Image on the button's second child, and if the button is destroyed it logs an error and leaves
 * text and sprite null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;

namespace ZALRAZO.Launcher
{
    [Serializable]
    internal class SystemButton
    {
        public Target target;
        [Required]
        public Button button;

        public string text { get; private set; }
        public Sprite sprite { get; private set; }

        public void Init()
        {
            if (!button.IsComponentDestroyed())
            {
                this.text = button.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
                this.sprite = button.transform.GetChild(1).GetComponent<Image>().sprite;
            }
            else
            {
                Debug.LogErrorFormat("The button for the target {0} is null", this.target.ToString());
            }
        }
    }
}
