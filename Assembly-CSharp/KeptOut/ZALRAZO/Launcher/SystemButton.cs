/*
 * Pairs a target with a required Button. Init copies the label text and the sprite of the button's
 * second child's Image; both stay null until Init is called.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using TMPro;

namespace ZALRAZO.Launcher
{
	[System.Serializable]
	internal class SystemButton
	{
		public Target target;

		[Required]
		public Button button;

		public string text { get; private set; }
		public Sprite sprite { get; private set; }

		public void Init()
		{
			this.text = this.button.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text;
			this.sprite = this.button.transform.GetChild(1).GetComponent<Image>().sprite;
		}
	}
}
