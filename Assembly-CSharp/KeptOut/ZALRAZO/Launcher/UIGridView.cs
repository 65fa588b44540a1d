/*
 * Wraps a section found by fixed child positions. Child 0 holds the title logo at index 0 and the
 * title text at index 1, and child 1 is the content parent. Callers fill the content, and
 * SetVisibilityFromChilds hides the section when no content child is active.
 */
using ZALRAZO.Unity;

using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher
{
	internal class UIGridView
	{
		public string tag { get; set; }
		public GameObject gameObject { get; set; }
		public ITextMeshProUGUI_Wrapper title { get; private set; }
		public Image titleLogo { get; set; }
		public Transform contentParent { get; set; }

		public Button actionButton { get; set; }
		public Image actionButtonLogo { get; set; }
		public ITextMeshProUGUI_Wrapper actionButtonText { get; private set; }

		public UIGridView(string tag, GameObject gameObject, Sprite logoSprite, Sprite titleLogoSprite = null)
		{
			this.tag = tag;
			this.gameObject = gameObject;
			this.title = gameObject.transform.GetChild(0).GetChild(1).GetComponentInChildren<ITextMeshProUGUI_Wrapper>();

			this.titleLogo = gameObject.transform.GetChild(0).GetChild(0).GetComponentInChildren<Image>();
			this.titleLogo.sprite = titleLogoSprite;
			this.titleLogo.gameObject.SetActive(titleLogoSprite != null);

			// The search includes inactive objects, so the button is found even while hidden.
			this.actionButton = gameObject.GetComponentInChildren<Button>(true);

			this.actionButtonLogo = this.actionButton.transform.GetChild(0).GetComponent<Image>();
			this.actionButtonLogo.gameObject.SetActive(logoSprite!=null);
			this.actionButtonLogo.sprite = logoSprite;

			this.actionButtonText = this.actionButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			this.contentParent = gameObject.transform.GetChild(1);
		}

		/// <summary>
		/// Each call adds a listener without removing earlier ones, so after two calls a click runs
		/// the callback twice.
		/// </summary>
		public void ActivateActionButton(string text, EmptyEvent callback)
		{
			this.actionButton.gameObject.SetActive(true);
			this.actionButtonText.text = text;
			this.actionButton.onClick.AddListener(() => { callback(); });
		}

		public void HideActionButton()
		{
			this.actionButton.gameObject.SetActive(false);
		}

		public bool SetVisibilityFromChilds()
		{
			bool hasVisibleChilds = false;
			for (int i = 0; i < this.contentParent.childCount; i++)
			{
				if (this.contentParent.GetChild(i).gameObject.activeSelf)
				{
					hasVisibleChilds = true;
					break;
				}
			}

			this.gameObject.SetActive(hasVisibleChilds);
			return hasVisibleChilds;
		}
	}
}
