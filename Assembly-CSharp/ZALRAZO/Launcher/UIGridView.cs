/*
 * Wraps a grid section object: a header at child 0 with a title text and an optional logo, the
 * content items at child 1, and an action button whose logo is the button's first child. SetActive
 * shows or hides the whole section through its canvas, canvas group and raycaster.
 * SetVisibilityFromChilds does the same based on whether any content item is active.
 */
using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Launcher
{
    class UIGridView
    {
        private Canvas _canvas;
        private CanvasGroup _canvasGroup;
        private UnityEngine.EventSystems.BaseRaycaster _baseRaycaster;

        public string tag { get; set; }
        public GameObject gameObject { get; set; }

        public ITextMeshProUGUI_Wrapper title { get; private set; }
        public Image titleLogo { get; set; }
        public Transform contentParent { get; set; }

        public Button actionButton { get; set; }
        public Image actionButtonLogo { get; set; }
        public ITextMeshProUGUI_Wrapper actionButtonText { get; private set; }

        /// <summary>
        /// The header logo is hidden when no title logo sprite is given, and the action button logo
        /// is hidden when logoSprite is null.
        /// </summary>
        public UIGridView(string tag, GameObject gameObject, Sprite logoSprite, Sprite titleLogoSprite = null)
        {
            this.tag = tag;
            this.gameObject = gameObject;
            _canvas = gameObject.GetComponent<Canvas>();
            _canvasGroup = gameObject.GetComponent<CanvasGroup>();
            _baseRaycaster = gameObject.GetComponent<UnityEngine.EventSystems.BaseRaycaster>();

            this.title = gameObject.transform.GetChild(0).GetChild(1).GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            this.titleLogo = gameObject.transform.GetChild(0).GetChild(0).GetComponentInChildren<Image>();
            this.titleLogo.sprite = titleLogoSprite;
            this.titleLogo.gameObject.SetActive(titleLogoSprite != null);

            // The search includes inactive children, so the button is found even while hidden.
            this.actionButton = gameObject.GetComponentInChildren<Button>(true);
            this.actionButtonLogo = this.actionButton.transform.GetChild(0).GetComponent<Image>();
            this.actionButtonLogo.gameObject.SetActive(logoSprite != null);
            this.actionButtonLogo.sprite = logoSprite;
            this.actionButtonText = this.actionButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();

            this.contentParent = gameObject.transform.GetChild(1);
        }

        /// <summary>
        /// Listeners accumulate: each call adds one more, and a click runs every callback
        /// registered so far.
        /// </summary>
        public void ActivateActionButton(string text, EmptyEvent callback)
        {
            this.actionButton.gameObject.SetActive(true);
            this.actionButtonText.text = text;
            this.actionButton.onClick.AddListener(() =>
            {
                callback();
            });
        }

        public void HideActionButton()
        {
            this.actionButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only the activeSelf of direct children counts; an empty content parent hides the section
        /// and returns false.
        /// </summary>
        public bool SetVisibilityFromChilds()
        {
            bool childActive = false;

            for (int i = 0; i < contentParent.childCount; i++)
            {
                if (contentParent.GetChild(i).gameObject.activeSelf)
                {
                    childActive = true;
                    break;
                }
            }

            this.SetActive(childActive);

            return childActive;
        }

        public void SetActive(bool state)
        {
            UIUtils.SetVisible(_canvasGroup, _canvas, _baseRaycaster, state);
        }
    }
}
