/*
 * Drives a world-space dialog panel. It picks a Conversation from its DialogData by ID, fills the
 * panel's text, grid buttons and footer buttons from it, and shows or hides the panel by scaling
 * the anchor with DOTween. Once async init is done, Update measures the distance from the anchor
 * to the tracked target, which is the user's head by default. It shows the panel when the target
 * enters activationRange and hides it when the target leaves, and it broadcasts each transition
 * through NotifyManager. ShowUIDialog and HideUIDialog share one tracked tween in
 * _currentSequence, and each kills the running one first. Button clicks from the panel become
 * NotifyManager messages and then reach the conversation's UnityEvents, while replay save and load
 * restore a recorded conversation ID and whether the panel was displayed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Utils.JSON;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Serialization;
using ZALRAZO.Unity.XR.Dialog.UI;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR.Dialog
{
    ///<summary>
    /// Controller for the dialog system. This scripts allows the player to load a new conversation by settings
    /// the ID of the conversation. The player can also show or hide the dialog UI according of a specific point in the scene to another.
    ///</summary>
    public class DialogController : ReplayableBase, ISequence, IGameObject
    {
        #region Data
        /// <summary>
        /// Source of the conversations looked up by UpdateConversation. While it is null,
        /// UpdateConversation leaves activeConversation, position and icon as they are and only
        /// refreshes the panel from the current conversation.
        /// </summary>
        [Tooltip("DialogData containing the conversations you want to display on this controller.")]
        public DialogData data;
        /// <summary>
        /// Scaled between zero and one to hide and show the panel, and used as the range origin in
        /// Update. The height and radius setters and OnValidate place it locally at (radius,
        /// height, its own z).
        /// </summary>
        public Transform anchor;
        [Tooltip("This transform will trigger the display of the UI in function of the distance between it and \"Anchor\" transform.")]
        public Transform trackedTarget;
        /// <summary>
        /// When true, Init replaces trackedTarget with the active user's head, overwriting any
        /// target set in the Inspector.
        /// </summary>
        [Tooltip("User head will trigger the display of the UI in function of its position and the activationRange value.")]
        public bool userHeadAsTrackedTarget = true;
        /// <summary>
        /// A value of zero or less turns off the automatic show and hide in Update.
        /// </summary>
        [Tooltip("If the distance between \"Anchor\" and trackedTarget is closer than the activation range value, it displays the UI.")]
        public float activationRange = 2f;
        [Tooltip("Color of all the selected squares on grid buttons")]
        public Color gridButtonsSelectedSquareColor = Color.white;
        /// <summary>
        /// UpdateConversation replaces this with the DialogData lookup result, so it becomes null
        /// after an ID that matches nothing. The click handlers and ShowUIDialog check it for null.
        /// </summary>
        [Tooltip("Conversation currently loaded on UI, not necessary displayed.")]
        public Conversation activeConversation = new Conversation();
        /// <summary>
        /// Set by ShowUIDialog (true) and HideUIDialog (false) as soon as they are called, before
        /// their tween runs. SaveToJSON writes it as "displayed".
        /// </summary>
        public bool isDisplayed { get; private set; } = true;
        [Tooltip("Conversation loaded at the begining of the app.")]
        public string initialConversationID;
        public override string asyncInitFamily { get { return "051_DIALOG_CONTROLLERS"; } }

        /// <summary>
        /// ID of the conversation that was active before the latest UpdateConversation that had
        /// data set. DisplayLastConversation reopens it, and SaveToJSON writes it.
        /// </summary>
        string _lastConversationID;
        /// <summary>
        /// Local Y of the anchor. The height setter and OnValidate write it together with _radius
        /// as local X and keep the anchor's local Z.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_heigth")]
        float _height = 1.65f;
        [SerializeField]
        float _radius = 0.7f;
        
        public float height
        {
            get { return _height; }
            // Writing height moves the anchor at once. For example, height 1.8 with radius 0.7 and
            // an anchor local z of 0.2 gives a local position of (0.7, 1.8, 0.2).
            set
            {
                _height = value;
                if (anchor) anchor.localPosition = new Vector3(_radius, _height, anchor.localPosition.z);
            }
        }
        public float radius
        {
            get { return _radius; }
            // Same placement as height, with the new value on the X axis.
            set
            {
                _radius = value;
                if (anchor) anchor.localPosition = new Vector3(_radius, _height, anchor.localPosition.z);
            }
        }
        #endregion

        #region UI
        /// <summary>
        /// Its box collider is switched on by ShowUIDialog and off by HideUIDialog.
        /// </summary>
        public InteractiveCanvas interactiveCanvas;
        public Panel dialogPanel;
        public Image iconImage;
        #endregion

        #region Lookat
        /// <summary>
        /// When true, Update turns this transform toward the user's head every frame and keeps only
        /// the yaw.
        /// </summary>
        [SerializeField]
        bool _lookAtUser;
        public bool lookAtUser
        {
            get { return _lookAtUser; }
            set { _lookAtUser = value; }
        }
        /// <summary>
        /// Same yaw-only turn as lookAtUser, but applied to the anchor alone.
        /// </summary>
        [SerializeField]
        bool _anchorLookAtUser;
        public bool anchorLookAtUser
        {
            get { return _anchorLookAtUser; }
            set { _anchorLookAtUser = value; }
        }
        public float lookAtSpeed = 1f;
        /// <summary>
        /// Taken from NotifyManager during the first Init. Update and UpdateConversation skip
        /// head-based work once it reports destroyed.
        /// </summary>
        IUser _activeUser;
        #endregion

        #region Range
        /// <summary>
        /// Stays true between an in-range and an out-of-range transition in Update, which keeps the
        /// range messages from being sent every frame.
        /// </summary>
        public bool targetInRange { get { return _targetInRange; } }
        bool _targetInRange;
        #endregion

        #region Methods
        /// <summary>
        /// Wait in seconds used by DisplayDialogWithDelay when no delay is given.
        /// </summary>
        const float DEFAULT_DELAY = 1.5f;
        /// <summary>
        /// The pending delayed display. A new DisplayDialogWithDelay call stops it, so only the
        /// latest request fires.
        /// </summary>
        Coroutine _guidanceCoroutine;
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// Re-places the anchor from the serialized height and radius when values change in the
        /// editor, except while a prefab stage is active.
        /// </summary>
        private void OnValidate()
        {
            if (!EditorUtils.prefabStageActive)
                if (anchor) anchor.localPosition = new Vector3(_radius, _height, anchor.localPosition.z);
        }

        /// <summary>
        /// Waits one frame before running Init, then hands over to the base AsyncInit.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            yield return null;
            Init();
            yield return base.AsyncInit();
        }

        /// <summary>
        /// Captured on the first Init. _initialTransform also serves as the flag that the one-time
        /// setup has already run.
        /// </summary>
        Transform _initialTransform;
        Vector3 _initialPosition;
        Quaternion _initialRotation;
        /// <summary>
        /// ShowUIDialog calls Init on every show. After the first call, the _initialTransform guard
        /// leaves only the DialogData check active, so that error can be logged again on each show.
        /// </summary>
        private void Init()
        {
            if (GetComponent<DialogData>() != null)
            {
                Debug.LogError("A DialogData is not allowed on the same object as a DialogController", this);
            }

            if (_initialTransform == null)
            {
                // The initial position and rotation are copied here so UpdateConversation can
                // restore them.
                _initialTransform = transform;
                _initialPosition = transform.position;
                _initialRotation = transform.rotation;
                // Kept so UpdateConversation can restore the original icon for conversations that
                // have no icon of their own.
                _baseIconSprite = iconImage.sprite;

                if (!string.IsNullOrEmpty(initialConversationID))
                {
                    // Completing the hide-and-update sequence immediately, with callbacks, runs
                    // its UpdateConversation step within this call. The panel therefore starts
                    // with the initial conversation loaded and isDisplayed false.
                    DG.Tweening.Sequence sequence = HideUIDialogAndUpdateConversation(initialConversationID);
                    if (sequence != null)
                    {
                        sequence.Complete(true);
                    }
                }

                _activeUser = NotifyManager.instance.activeUser;

                if (userHeadAsTrackedTarget) {
                    trackedTarget = _activeUser.head.transform;
                }
            }
        }

        private void Update()
        {
            if (asyncInitDone)
            {
                // Range handling needs a conversation, a tracked target and a positive range.
                // Entering range also needs a non-empty conversation ID, while leaving range does
                // not.
                if (activeConversation != null && trackedTarget && activationRange > 0f)
                {
                    var distance = Vector3.Distance(anchor.position, trackedTarget.position);

                    // For example, with range 2, a distance of 1.5 while out of range sends
                    // user_in_range and shows the panel once. Later frames at 1.5 do nothing until
                    // the distance goes above 2, which sends user_out_of_range and hides it.
                    if (!_targetInRange && distance <= activationRange && !string.IsNullOrEmpty(activeConversation.ID))
                    {
                        NotifyManager.SendMessage(this, "user_in_range", activeConversation);
                        _targetInRange = true;

                        ShowUIDialog();
                    }
                    else if (_targetInRange && distance > activationRange)
                    {
                        NotifyManager.SendMessage(this, "user_out_of_range", activeConversation);
                        _targetInRange = false;
                        HideUIDialog();
                    }
                }

                if (!_activeUser.IsDestroyed())
                {
                    if (lookAtUser)
                    {
                        // After LookAt, the X and Z local angles are zeroed so only rotation about
                        // the vertical axis remains and the transform stays upright.
                        transform.LookAt(_activeUser.head.transform);
                        transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);
                    }
                    
                    if (anchor && anchorLookAtUser)
                    {
                        anchor.LookAt(_activeUser.head.transform);
                        anchor.localEulerAngles = new Vector3(0f, anchor.localEulerAngles.y, 0f);
                    }
                }
            }
        }
        #endregion

        #region Custom methodes
        /// <summary>
        /// Maps the footer type to a message name and broadcasts it with the active conversation
        /// and the pointer id, adding the selected grid buttons when the panel has a grid. It then
        /// invokes the footer entry's OnClick, and any exception raised inside that try block is
        /// logged and not rethrown.
        /// </summary>
        public void OnFooterButtonClicked(FooterButton.Type type, int pointerId)
        {
            if (activeConversation != null)
            {
                FooterButtonContent footerButton = activeConversation.GetFooterButtonByType(type);

                string message = null;

                switch (type)
                {
                    case FooterButton.Type.Validate:
                    message = "validate";
                    break;

                    case FooterButton.Type.Cancel:
                    message = "cancel";
                    break;

                    case FooterButton.Type.Previous:
                    message = "previous";
                    break;

                    case FooterButton.Type.Repeat:
                    message = "repeat";
                    break;
                }

                if (dialogPanel.grid != null)
                {
                    // Selected UI buttons are mapped back to their GridButtonContent by ID. The
                    // array is null when nothing is selected, and an entry is null when its ID has
                    // no content in this conversation.
                    GridButtonContent[] selectedButtons = activeConversation.ConvertUIButtonInButtonContent(dialogPanel.grid.GetSelectedButtons());
                    NotifyManager.SendMessage(this, Message.Combine(message), activeConversation, selectedButtons, pointerId);
                }
                else
                {
                    NotifyManager.SendMessage(this, Message.Combine(message), activeConversation, pointerId);
                }
                
                try
                {
                    footerButton.OnClick?.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Broadcasts "clicked" combined with the button ID, or plain "clicked" for an empty ID,
        /// along with the matching content. It then invokes that content's OnClick and logs any
        /// exception raised inside the try block.
        /// </summary>
        public void OnGridButtonClicked(string buttonID, int pointerId)
        {
            if (activeConversation != null)
            {
                GridButtonContent gridButton = activeConversation.GetGridButtonByID(buttonID);

                var message = string.IsNullOrEmpty(buttonID) ? "clicked" : Message.Combine("clicked", buttonID);
                NotifyManager.SendMessage(this, message, activeConversation, pointerId, gridButton);

                try
                {
                    gridButton.OnClick?.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Animated switch: the grid and footer tween out and are then refilled for the new
        /// conversation. The panel's scale and isDisplayed are left unchanged.
        /// </summary>
        public void DisplayConversation(string conversationID)
        {
            UpdateConversation(conversationID, true);
        }

        public void UI_UpdateConversationAndShowUIDialog(string conversationID)
        {
            UpdateConversationAndShowUIDialog(conversationID);
        }

        /// <summary>
        /// The single show or hide tween this controller tracks. The OnComplete and OnKill
        /// callbacks clear it, and Kill and Complete act on it.
        /// </summary>
        Sequence _currentSequence;
        /// <summary>
        /// Kills any running tween, swaps the content without animation, then wraps ShowUIDialog's
        /// tween in a new sequence. ShowUIDialog stores its inner tween in _currentSequence, and
        /// the assignment below replaces it with this outer sequence.
        /// </summary>
        public Sequence UpdateConversationAndShowUIDialog(string conversationID)
        {
            Kill();

            UpdateConversation(conversationID, false);

            Sequence seq = DOTween.Sequence();
            seq.Append(ShowUIDialog());

            seq.OnComplete(() => { _currentSequence = null; });
            seq.OnKill(() => { _currentSequence = null; });
            _currentSequence = seq;
            
            return seq;
        }

        public void UI_HideUIDialogAndPrepareConversation(string conversationID)
        {
            HideUIDialogAndUpdateConversation(conversationID);
        }

        /// <summary>
        /// Grid cell size recorded before content or visibility changes. HideUIDialog resizes the
        /// grid back to this size. The default matches Conversation's default gridButtonsSize.
        /// </summary>
        Vector2 _lastGridSize = new Vector2(100f, 50f);
        /// <summary>
        /// Hide the UI and prepare the conversation once the UI is hidden.
        /// </summary>
        public Sequence HideUIDialogAndUpdateConversation(string conversationID)
        {
            // The current cell size is captured before hiding starts, so the resize inside
            // HideUIDialog uses the size the grid has now.
            if (dialogPanel.grid != null)
            {
                _lastGridSize = dialogPanel.grid.GetCellSize();
            }

            Sequence seq = DOTween.Sequence();
            seq.Append(HideUIDialog());

            // The conversation swap and text fill wait for the hide tween's OnComplete, so the
            // content only changes after the panel has shrunk. A caller can Complete the returned
            // sequence to apply the change at once, as Init does.
            seq.OnComplete(() =>
            {
                UpdateConversation(conversationID, false);
                dialogPanel.text.text = activeConversation != null ? activeConversation.dialogText : string.Empty;
            });

            return seq;
        }

        public void UI_HideUIDialog()
        {
            HideUIDialog();
        }

        /// <summary>
        /// Stops text typing, disables input, marks the panel hidden and stops a playing voice clip
        /// immediately. Only the scale-down to zero over 0.3 s, joined with the grid's own hide, is
        /// animated.
        /// </summary>
        public Sequence HideUIDialog()
        {
            Kill();

            dialogPanel.text.StopDisplayText();

            interactiveCanvas.boxCollider.enabled = false;

            isDisplayed = false;

            Sequence seq = DOTween.Sequence();
            seq.Append(anchor.transform.DOScale(Vector3.zero, 0.3f));

            if (dialogPanel.grid != null)
            {
                seq.Join(dialogPanel.grid.Hide(true));
                // The grid is resized back to _lastGridSize right away, while its hide tween is
                // still running.
                dialogPanel.grid.ResizeCell((int)_lastGridSize.x, (int)_lastGridSize.y);
            }

            if (_currentAudio != null && _currentAudio.isPlaying)
            {
                _currentAudio.Stop();
                _currentAudio = null;
            }

            seq.OnComplete(() => { anchor.transform.localScale = Vector3.zero; _currentSequence = null; });
            seq.OnKill(() => { _currentSequence = null; });
            _currentSequence = seq;
            return seq;
        }

        public void UI_ShowUIDialog()
        {
            ShowUIDialog();
        }

        /// <summary>
        /// Runs Init first, so a call made before AsyncInit still gets the initial transform, icon
        /// sprite and user. It then clears the text, enables input and scales the anchor up over
        /// 0.75 s with an overshoot ease. The custom cell size, text typing, voice clip at the
        /// anchor and OnMessagePlayed all start at call time, not when the tween ends.
        /// </summary>
        public Sequence ShowUIDialog()
        {
            Init();
            Kill();

            dialogPanel.text.text = string.Empty;

            interactiveCanvas.boxCollider.enabled = true;

            isDisplayed = true;

            Sequence seq = DOTween.Sequence();

            seq.Append(anchor.transform.DOScale(Vector3.one, 0.75f).SetEase(Ease.OutBack));

            if (dialogPanel.grid != null)
            {
                if (activeConversation != null && activeConversation.useCustomButtonSize)
                {
                    dialogPanel.grid.ResizeCell((int)activeConversation.gridButtonsSize.x, (int)activeConversation.gridButtonsSize.y);
                }


                seq.Join(dialogPanel.grid.Show(true));
            }

            // Without an active conversation the text is revealed as empty.
            dialogPanel.text.DisplayTextOverTime(activeConversation != null ? activeConversation.dialogText : string.Empty, textSpeed, textDelay);

            if (activeConversation != null)
            {
                if (activeConversation.dialogAudioClip)
                {
                    // A still-playing previous clip is stopped before the new one starts. When the
                    // conversation has no clip, an earlier clip is left as it is.
                    if (_currentAudio != null && _currentAudio.isPlaying)
                    {
                        _currentAudio.Stop();
                    }

                    _currentAudio = AudioManager.instance.PlayOneShot(activeConversation.dialogAudioClip, anchor.transform, AudioManager.AudioGroup.Voices);
                }

                try
                {
                    activeConversation.OnMessagePlayed?.Invoke();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            seq.OnComplete(() => { anchor.transform.localScale = Vector3.one; _currentSequence = null; });
            seq.OnKill(() => { _currentSequence = null; });
            _currentSequence = seq;

            return seq;
        }

        /// <summary>
        /// With complete true, the tracked tween jumps to its end before being killed. In both
        /// cases its OnKill clears _currentSequence.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
            }
        }

        /// <summary>
        /// Complete the active _currentSequence.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
            }
        }

        Sprite _baseIconSprite;

        AudioSource _currentAudio;
        /// <summary>
        /// Replays the clip last started by ShowUIDialog. If HideUIDialog stopped that clip while
        /// it was playing, _currentAudio is null and only the footer toggle happens.
        /// </summary>
        public void RepeatAudioClip()
        {
            dialogPanel.HideShowFooter();

            if (_currentAudio != null)
            {
                _currentAudio.Play();
            }
        }

        [Tooltip("How fast the text will appear. 0.1f = 10 words per second")]
        public float textSpeed = 0.1f;
        [Tooltip("The delay before starting the ghosted text animation")]
        public float textDelay = 0.75f;

        /// <summary>
        /// Display given ID dialog on UI with a delay.
        /// </summary>
        /// <param name="dialogName">Conversation ID</param>
        /// <param name="delay">Delay before displaying the dialog.</param>
        public void DisplayDialogWithDelay(string dialogName, float delay = DEFAULT_DELAY)
        {
            if (_guidanceCoroutine != null)
            {
                StopCoroutine(_guidanceCoroutine);
            }

            _guidanceCoroutine = StartCoroutine(DisplayDialog(dialogName, delay));
        }

        // Display given ID dialog on UI with a delay.
        private IEnumerator DisplayDialog(string dialogName, float delay)
        {
            // Real-time wait, so the delay also runs out while Time.timeScale is zero.
            yield return new WaitForSecondsRealtime(delay);

            UpdateConversationAndShowUIDialog(dialogName);
        }

        /// <summary>
        /// With data set, it swaps in the conversation, records the previous ID, places the
        /// controller and sets the icon. It then fills the text, footer and grid, either at once
        /// or, when animated is true, after a tween hides the grid and footer.
        /// </summary>
        private void UpdateConversation(string conversationID, bool animated)
        {
            if (data != null)
            {
                Conversation newConversation = data.GetConversationByID(conversationID);

                if (activeConversation != null)
                {
                    // Skipped while no conversation is active, so a run of unknown IDs keeps the
                    // ID of the last conversation that was found.
                    _lastConversationID = activeConversation.ID;
                }

                // May become null when no conversation matches the ID; the text is then cleared and
                // the footer and grid are hidden.
                activeConversation = newConversation;

                // A non-zero customWorldPosition is used as it is. Vector3.zero instead means one
                // unit along the head's forward, for example head (0, 1.6, 0) facing +Z gives (0,
                // 1.6, 1). Rotation is left as it is in both cases.
                if (newConversation != null && newConversation.useCustomPosition)
                {
                    if (newConversation.customWorldPosition != Vector3.zero)
                    {
                        transform.position = newConversation.customWorldPosition;
                    }
                    else if (!_activeUser.IsDestroyed())
                    {
                        var userHeadTransform = _activeUser.head.transform;
                        transform.position = userHeadTransform.position + userHeadTransform.forward;
                    }
                }
                else
                {
                    // Without a custom position, the controller goes back to the position and
                    // rotation it had at the first Init.
                    transform.SetPositionAndRotation(_initialPosition, _initialRotation);
                }

                if (newConversation != null && newConversation.dialogIcon != null)
                {
                    iconImage.sprite = newConversation.dialogIcon;
                }
                else {
                    iconImage.sprite = _baseIconSprite;
                }

                if (dialogPanel.grid != null)
                {
                    _lastGridSize = dialogPanel.grid.GetCellSize();
                }
            }

            if (animated)
            {
                Sequence seq = DOTween.Sequence();

                if (dialogPanel.grid != null )
                {
                   seq.Append(dialogPanel.grid.Hide(true));
                }

                // The footer's hide is appended after the grid's, so the refill in OnComplete
                // starts only once both are hidden.
                seq.Append(dialogPanel.HideFooter(true));

                seq.OnComplete(() => {
                    if (activeConversation == null)
                    {
                        dialogPanel.text.text = string.Empty;
                        return;
                    }

                    bool withGrid = UpdateGrid(activeConversation.gridButtons);
                    // Unlike ShowUIDialog, this retypes at a fixed speed of 0.1 with no delay,
                    // ignoring textSpeed and textDelay.
                    dialogPanel.text.DisplayTextOverTime(activeConversation.dialogText, 0.1f, 0);

                    bool withFooter = UpdateFooter(activeConversation.footersButtons);
                    if (withFooter)
                    {
                        // When a footer and a grid are both present, the grid's show is appended
                        // to the footer sequence and the panel is rebuilt when that sequence
                        // completes. Otherwise the rebuild happens immediately.
                        Sequence footerSeq = dialogPanel.ShowFooter(true);
                        if (withGrid && dialogPanel.grid != null)
                        {
                            footerSeq.SetDelay(0.5f);
                            footerSeq.Append(dialogPanel.grid.Show(true));
                            footerSeq.OnComplete(() => { dialogPanel.Rebuild(); });
                        }
                        else
                        {
                            dialogPanel.Rebuild();
                        }
                    }
                    else
                    {
                        if (withGrid && dialogPanel.grid != null)
                        {
                            dialogPanel.grid.Show(true);
                        }

                        dialogPanel.Rebuild();
                    }
                });
            }
            else
            {
                // Non-animated path: everything is set immediately. The footer and grid are hidden
                // when the conversation is null or has no entries of that kind.
                dialogPanel.text.text = activeConversation != null ? activeConversation.dialogText : string.Empty;

                if (activeConversation != null && UpdateFooter(activeConversation.footersButtons))
                {
                    dialogPanel.ShowFooter(false);
                }
                else
                {
                    dialogPanel.HideFooter(false);
                }

                if (dialogPanel.grid != null)
                {
                    if (activeConversation != null && UpdateGrid(activeConversation.gridButtons))
                    {
                        dialogPanel.grid.Show(false);
                    }
                    else
                    {
                        dialogPanel.grid.Hide(false);
                    }
                }
                dialogPanel.Rebuild();
            }
        }

        /// <summary>
        /// When data is set, this reopens the previous conversation with animation. The switch
        /// records the current ID as the last one, so two calls in a row alternate between the same
        /// two conversations.
        /// </summary>
        public void DisplayLastConversation()
        {
            if (string.IsNullOrEmpty(_lastConversationID))
            {
                Debug.LogError("Last conversation is null");
                return;
            }

            DisplayConversation(_lastConversationID);
        }

        /// <summary>
        /// Duplicate types collapse to one. For example, [Validate, Validate, Cancel] turns on
        /// Validate and Cancel and turns off Repeat and Previous. The method returns true whenever
        /// the list is not empty.
        /// </summary>
        private bool UpdateFooter(List<FooterButtonContent> buttons)
        {
            List<FooterButton.Type> types = new List<FooterButton.Type>();
            foreach (var button in buttons)
            {
                types.Add(button.Type);
            }

            types = types.Distinct().ToList();

            dialogPanel.SetFooterButtonsState(
                types.Contains(FooterButton.Type.Validate),
                types.Contains(FooterButton.Type.Repeat),
                types.Contains(FooterButton.Type.Previous),
                types.Contains(FooterButton.Type.Cancel)
                );

            return types.Count > 0;
        }

        /// <summary>
        /// Clears and refills the grid. A button's own selected-square color is used only when it
        /// sets overrideSelectedSquareGlobalColor. The return value only says whether the list has
        /// entries and is computed even when the panel has no grid.
        /// </summary>
        private bool UpdateGrid(List<GridButtonContent> buttons)
        {
            if (dialogPanel.grid != null)
            {
                dialogPanel.grid.Clear();

                foreach (var button in buttons)
                {
                    Color selectedSquareColor = button.overrideSelectedSquareGlobalColor ? button.selectedSquareColor : gridButtonsSelectedSquareColor;

                    dialogPanel.grid.AddGridButton(button.ID, 
                        button.groupID, 
                        button.buttonText, 
                        button.sprite, 
                        button.color, 
                        selectedSquareColor);
                }
            }

            return buttons.Count > 0;
        }

        /// <summary>
        /// Rebuilds the grid buttons from the active conversation without showing or hiding the
        /// grid.
        /// </summary>
        public bool RefreshGrid()
        {
            return UpdateGrid(activeConversation.gridButtons);
        }

        /// <summary>
        /// Restores what SaveToJSON wrote. It finds the DialogData through ReplayManager by replay
        /// ID and uses it as data only if found. It then reopens the saved conversation, showing
        /// the panel with animation if "displayed" was true, or only loading it otherwise.
        /// </summary>
        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);

            string dialogDataReplayID = node["dialogDataReplayID"];
            
            var dialogDataObject = ReplayManager.instance.GetReplayComponent(dialogDataReplayID)?.gameObject;           
            if (dialogDataObject != null) {
                var dialogData = dialogDataObject.GetComponent<DialogData>();
                data = dialogData;
            }
            else
            {
                Debug.LogErrorFormat(gameObject, "Unable to find the dialog data with replayID={0}", dialogDataReplayID);
            }

            var lastConversationID = node["lastConversationID"];
            if (!string.IsNullOrEmpty(lastConversationID))
            {   
                if(node["displayed"].AsBool == true) UI_UpdateConversationAndShowUIDialog(lastConversationID);
                else UpdateConversation(lastConversationID, false);             
            }
        }

        /// <summary>
        /// Save registers only necessary for the DialogController. Make sure you don't need it before using it.
        /// </summary>
        public override JSONNode SaveToJSON()
        {
            // The node stays null until _lastConversationID holds an ID, which takes at least one
            // switch away from a conversation that has an ID.
            JSONNode node = null;

            if (!string.IsNullOrEmpty(_lastConversationID))
            {
                if (node == null) node = CreateDummySaveNode();

                node["dialogDataReplayID"] = data.replayId;
                // lastConversationID is the conversation that was active before the current one,
                // and LoadFromJSON reopens this ID.
                node["lastConversationID"] = _lastConversationID;
                node["displayed"].AsBool = isDisplayed;

                if (activeConversation != null)
                {
                    node["activeConversation"] = activeConversation.SaveToJSON();
                }
            }

            return node;
        }

        /// <summary>
        /// Created lazily on first access from the registered ILogging implementation. It stays
        /// null while none is registered, and later accesses try again.
        /// </summary>
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = ZALRAZO.Core.Utils.Implementator.Get<ZALRAZO.Core.Utils.Log.ILogging>();
                    if (logging != null) _logger = logging.Get("UnityLogger", "UI_DIALOG");
                }

                return _logger;
            }
        }

        static ZALRAZO.Core.Utils.Log.ILogger _logger;

        //Display a Message for debugging purpose
        [System.Diagnostics.Conditional("DEBUG_UI_DIALOG")]
        public static void Log(string format, params object[] paramList)
        {
            // Calls to Log, argument evaluation included, are removed from builds that do not
            // define DEBUG_UI_DIALOG.
            logger.Info(format, paramList);
        }
        #endregion
    }
}
