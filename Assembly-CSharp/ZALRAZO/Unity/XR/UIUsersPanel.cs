using System.Collections;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Users panel where all five buttons open the single UIUser child in different modes.
    /// </summary>
    public class UIUsersPanel : UIDoublePanels
    {
        public Unity.XR.UI.UIUser uiUser { get; private set; }

        [SerializeField]
        [Required]
        private UIAdvancedButton _changeUserButton;
        [SerializeField]
        [Required]
        private UIAdvancedButton _editUserButton;
        [SerializeField]
        [Required]
        private UIAdvancedButton _createNewUser;
        

        [SerializeField]
        [Required]
        private UIAdvancedButton _editClass;
        [SerializeField]
        [Required]
        private UIAdvancedButton _newClass;

        protected override IEnumerator SetupUI()
        {
            yield return base.SetupUI();
            
            // UIUser is looked up among children, inactive ones included.
            uiUser = GetComponentInChildren<UI.UIUser>(true);

            uiTitle = "Paramètres";

            _changeUserButton.OnClick += (Object s, PointerEventData ped) =>
            {
                uiUser.Show(UI.UIUser.WindowType.change);
            };

            _editUserButton.OnClick += (Object s, PointerEventData ped) =>
            {
                uiUser.Show(UI.UIUser.WindowType.edit);
            };
            _createNewUser.OnClick += (Object s, PointerEventData ped) =>
            {
                uiUser.Show(UI.UIUser.WindowType.newUser);
            };

            // The class actions pass 1 as the second argument, while the user actions omit it.
            _editClass.OnClick += (Object s, PointerEventData ped) =>
            {
                uiUser.Show(UI.UIUser.WindowType.edit, 1);
            };
            _newClass.OnClick += (Object s, PointerEventData ped) =>
            {
                uiUser.Show(UI.UIUser.WindowType.newUser, 1);
            };
            
            AssignTextColorChangeEvent();
            uiUser.Hide(false);

            Hide(false);
        }

        /// <summary>
        /// Always opens in change mode with the change-user button highlighted. rebuildLayout is
        /// ignored, and the layout is rebuilt after UIUser is shown.
        /// </summary>
        public override void Show(bool rebuildLayout = true)
        {
            base.Show(false);
            OnClickLeftPanelButton(_changeUserButton, null);
            uiUser.Show(UI.UIUser.WindowType.change, 0);
            RebuildLayout();
        }
    }
}
