using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Singleton root view. A second instance destroys its own GameObject, and base.Awake runs only
    /// for the kept instance.
    /// </summary>
    public class UIClassicView : UIWindow
    {
        public static UIClassicView instance { get; private set; }

        [SerializeField]
        [Required]
        private GameObject _worldEventSystem;

        [SerializeField]
        [Required]
        private GameObject _graphicEventSystem;

        [SerializeField]
        [Required]
        private UIClassicMainMenu _mainMenu;

        public UIClassicMainMenu mainMenu
        {
            get => _mainMenu;
        }

        public override void Awake()
        {
            if (instance.IsDestroyed())
            {
                instance = this;

                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public override void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }

            base.OnDestroy();
        }

        public override void DoUpdate()
        {
            base.DoUpdate();

            // The cursor is free while the view is visible and locked otherwise. This is reapplied
            // on every update.
            Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
        }

        public override void Show(bool rebuildLayout = true)
        {
            // Event systems are swapped before showing so that only the graphic one is active
            // while the menu is open. Hide does the reverse.
            _worldEventSystem.SetActive(false);
            _graphicEventSystem.SetActive(true);
            base.Show(rebuildLayout);
            _mainMenu.Show(rebuildLayout);
            RebuildLayout();
        }

        public override void Hide(bool result = false)
        {
            _graphicEventSystem.SetActive(false);
            _worldEventSystem.SetActive(true);
            base.Hide(result);
            _mainMenu.Hide(result);

            // A Hide that arrives before AsyncInit completes is undone by showing again, so the
            // view starts visible.
            if (!asyncInitDone)
            {
                Show();
            }
        }
    }
}
