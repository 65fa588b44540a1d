/*
 * Mirrors the help HUD's current dialog on a second screen. After a one-frame wait it finds the
 * UserHelpHUD panel and subscribes to OnDialogChanged and OnUIUpdated, then shows or hides its own
 * screen in response. It displays the entry content with the timer hidden, plus a validate button
 * when the entry allows manual validation. That button advances the shared dialog through
 * ValidateCurrentStep. asyncInitDone is set only after every hookup and the initial hidden state
 * are in place.
 */
using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR {
    public class UserHelpHUDCollaborativeInstance : SimpleAsyncInitable, ISequence {
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_UIS;
        
        [SerializeField] private UserHelpHUDScreen _screen;
        [SerializeField] [Required] private GameObject _validationContent;
        [SerializeField] [Required] private RectTransform _collaborativeHeader;

        private UserHelpHUDDialog _currentDialog;
        private UserHelpHUD _userHelpHUD;
        public override IEnumerator AsyncInit() {
            yield return null;

            _userHelpHUD = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
            _userHelpHUD.OnDialogChanged += UserHelpHUD_OnDialogChanged;
            _userHelpHUD.OnUIUpdated += UpdateUI;
            _validationContent.GetComponentInChildren<Button>().onClick.AddListener(OnClickValidate);
            _screen.Init(transform);
            UIStretchToParent.PropagateToChildren(transform);
            HideAnimation();
            Complete(true);
            asyncInitDone = true;
        }

        private void UpdateUI() {
            if (_currentDialog != null) {
                var entry = _currentDialog.currentEntry;
                // The validate button appears only for entries that allow manual validation. The
                // timer image stays hidden because this copy never runs the display timer.
                _validationContent.SetActive(entry.canValidateManually);
                _screen.UpdateUI(entry);
                _screen.timeImage.gameObject.SetActive(false);
            }
        }
        
        private void UserHelpHUD_OnDialogChanged(params object[] args) {
            // Only args[0], the new dialog, is read. Null or empty args count as no dialog and
            // hide the screen.
            if (args != null && args.Length > 0)
                _currentDialog = (UserHelpHUDDialog)args[0];
            else
                _currentDialog = null;
            if (_currentDialog != null) {
                ShowAnimation();

            }
            else {
                HideAnimation();
            }
        }

        private void OnClickValidate() {
            _userHelpHUD.ValidateCurrentStep();
        }

        private void ShowAnimation() {
            // The object is made visible before the tween is killed and rebuilt, so the show
            // animation has something to display.
            UIUtils.ShowElement(gameObject);
            Kill();
            var rt = transform.GetChild(0) as RectTransform;
            var finalPosition = rt.anchoredPosition;
            UpdateUI();
            rt.anchoredPosition = finalPosition;
            
            // A fixed start offset. Example: a header height of 60 gives (-26, -86).
            var startingPosition = new Vector2( -26,
                -(_collaborativeHeader.sizeDelta.y + 26)
            );
            _screen.ShowAnimation(startingPosition);
        }

        private void HideAnimation() {
            Kill();
            
            var rt = transform.GetChild(0) as RectTransform;
            // The screen moves right by its own width and down by 1.5 header heights. The
            // GameObject is hidden only when this tween completes.
            var destination = new Vector2(
                rt.sizeDelta.x,
                -(_collaborativeHeader.sizeDelta.y * 1.5f)
            );
            var seq = DOTweenUIUtils.CreateUnscaledSequence();
            seq.Append(_screen.HideAnimation(destination));
            seq.OnComplete(() => UIUtils.HideElement(gameObject));
        }

        public void Kill(bool complete = false) {
            _screen.Kill(complete);
        }

        public void Complete(bool withCallbacks = true) {
            _screen.Complete(withCallbacks);
        }
    }
}
