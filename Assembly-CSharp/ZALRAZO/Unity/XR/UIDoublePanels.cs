using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Base for windows with a column of left buttons and a content area. While shown, the
    /// collaborative user's navigation is locked, and hiding unlocks it.
    /// </summary>
    public class UIDoublePanels : UIWindow
    {
        [SerializeField]
        [Required]
        private Button _exitButton;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _header;

        [SerializeField]
        [Required]
        private Transform _leftPanelParent;

        [SerializeField]
        private AssetReferenceGameObject _leftPanelButtonPrefabAddressable;

        [SerializeField]
        [Required]
        private Transform _contentParent;

        public string uiTitle
        {
            get => (_header as ITextMeshProUGUI_Wrapper).text;
            set => (_header as ITextMeshProUGUI_Wrapper).text = value;
        }

        protected Transform leftPanelParent
        {
            get => _leftPanelParent;
        }

        protected GameObject _leftPanelButtonPrefab { get; private set; }

        public Transform contentParent
        {
            get => _contentParent;
        }

        /// <summary>
        /// Registration comes before SetupUI. Base AsyncInit runs last, after a subclass's SetupUI
        /// has finished.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            UIRoot.RegisterWindow(this);

            yield return SetupUI();
            
            yield return base.AsyncInit();
        }

        protected virtual IEnumerator SetupUI()
        {
            _exitButton.onClick.AddListener(OnClickExit);
            
            // _leftPanelButtonPrefab is set only through this callback, so subclasses check it
            // before instantiating.
            yield return AddressablesUtils.LoadAddressable<GameObject>(
                _leftPanelButtonPrefabAddressable,
                (GameObject result) => { _leftPanelButtonPrefab = result; });
            
            // Only content windows that have finished AsyncInit are hidden.
            HideAllUIWindows();
        }
        
        private void OnClickExit()
        {
            Hide();
        }
        
        /// <summary>
        /// Subscribes only the buttons that exist under the left panel at call time, so call it
        /// after they are created. Calling it twice subscribes twice.
        /// </summary>
        protected void AssignTextColorChangeEvent()
        {
            UIAdvancedButton[] buttons = leftPanelParent.GetComponentsInChildren<UIAdvancedButton>();
            foreach (UIAdvancedButton button in buttons)
            {
                button.OnClick += OnClickLeftPanelButton;
            }
        }

        /// <summary>
        /// The sender is highlighted blue and every other left button white. If the sender is not
        /// one of those buttons, all of them end up white. Each button needs a
        /// UISubAdvancedTextEntity child, which may be inactive.
        /// </summary>
        protected void OnClickLeftPanelButton(Object sender, PointerEventData pointerEventData)
        {
            UIAdvancedButton selectedButton = sender as UIAdvancedButton;

            UIAdvancedButton[] buttons = leftPanelParent.GetComponentsInChildren<UIAdvancedButton>();
            for (int i = 0; i < buttons.Length; i++)
            {
                UISubAdvancedTextEntity _textLabel = buttons[i].GetComponentInChildren<UISubAdvancedTextEntity>(true);
                ColorBlock _textColors = _textLabel.colorBlock;

                if (buttons[i] == selectedButton)
                {
                    _textColors.normalColor = ZALRAZOColors.interactBlue;
                }
                else
                {
                    _textColors.normalColor = ZALRAZOColors.white;
                }

                _textLabel.colorBlock = _textColors;
                // The graphic is recoloured immediately as well as the colour block.
                _textLabel.graphic.color = _textColors.normalColor;
            }
        }

        public override void Show(bool rebuildLayout = true)
        {
            if (NotifyManager.isCollaborativeUserAssigned)
            {
                NotifyManager.instance.collaborativeUser.activeNavigation.locked = true;                
            }

            base.Show(rebuildLayout);
        }

        public override void Hide(bool result = false)
        {
            if (NotifyManager.isCollaborativeUserAssigned)
            {
                NotifyManager.instance.collaborativeUser.activeNavigation.locked = false;                
            }
            
            base.Hide(result);
        }

        protected void HideAllUIWindows()
        {
            for (int i = 0; i < contentParent.childCount; i++)
            {
                if (contentParent.GetChild(i).TryGetComponent(out UIWindow window) && window.asyncInitDone)
                {
                    window.Hide(false);
                }
            }
        }
    }
}
