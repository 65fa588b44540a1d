// System
using System;
using System.Collections;
using UnityEngine;

// Unity & UI
using UnityEngine.UI;

// ZALRAZO
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Unity.Types;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Extensions;

// DOTween
using DG.Tweening;



namespace ZALRAZO.Unity
{
#pragma warning disable 1591
    /// <summary>
    /// World-space tooltip that fades a canvas in and out and hangs under an emitter through a
    /// dynamically created anchor. It points an arrow back at the emitter and can turn toward the
    /// active user each frame. Show does no layout work until AsyncInit has finished.
    /// </summary>
    [ZALRAZOCustomEditor]
    public class Tooltip : SimpleAsyncInitable, ITooltip
    {
        /// <summary>
        /// When false, UpdateRotation and Show reset both local rotations to identity instead of
        /// following the user.
        /// </summary>
        [SerializeField]
        private bool _lookAtUser = true;

        public bool lookAtUser
        {
            get { return this._lookAtUser; }
            set { this._lookAtUser = value; }
        }
     
        public bool visible
        {
            get { return this._visible; }
        }
        /// <summary>
        /// Set true as a show starts and false only when a hide completes or is killed, so it stays
        /// true during the fade-out.
        /// </summary>
        private bool _visible = false;

        public string text
        {
            set { (this._text as ITextMeshProUGUI_Wrapper).text = value; }
            get { return (this._text as ITextMeshProUGUI_Wrapper).text; }
        }

        /// <summary>
        /// Checked in UpdateRotation after the user's orientation is copied; the default value sets
        /// no flags.
        /// </summary>
        public RotationAxis freezeRotation { get; set; }

        //-------------------------------------------
        private Sequence _currentSequence = default;
        /// <summary>
        /// Created in AsyncInit as a child of this tooltip. Show moves it under the emitter and
        /// puts the tooltip under it, and a completed Hide moves it back.
        /// </summary>
        private Transform _mainAnchor = default;


        [SerializeField]
        private RectTransform _arrow = default;

        [SerializeField]
        private Canvas _canvas = default;
        private CanvasGroup _canvasGroup = default;

        [SerializeField]
        private UnityEngine.UI.Image _banner = default;

        [SerializeField, Interface(typeof(ITextMeshProUGUI_Wrapper))] 
        private UnityEngine.Object _text = default;

        [SerializeField]
        private Transform _leftAnchor = default;
        /// <summary>
        /// All four anchor positions are cached once in AsyncInit, and Show offsets by these cached
        /// values, not by live positions.
        /// </summary>
        private Vector3 _leftAnchorLocalPosition = default;

        [SerializeField]
        private Transform _rightAnchor = default;
        private Vector3 _rightAnchorLocalPosition = default;

        [SerializeField]
        private Transform _upAnchor = default;
        private Vector3 _upAnchorLocalPosition = default;

        [SerializeField]
        private Transform _downAnchor = default;
        private Vector3 _downAnchorLocalPosition = default;

        /// <summary>
        /// Null until the first Show, so before then UpdateRotation does not follow the user.
        /// </summary>
        private Transform _selectedAnchor = default;

        /// <inheritdoc/>
        public override string asyncInitFamily { get { return ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_BEHAVIOURS; } }

        /// <inheritdoc/>
        public override IEnumerator AsyncInit()
        {
            yield return null;


            this._canvasGroup = this._canvas.GetComponent<CanvasGroup>();
            this._mainAnchor = new GameObject("__DYNAMIC_TooltipAnchor").transform;
            this._mainAnchor.SetParent(this.transform);


            this._leftAnchorLocalPosition = this._leftAnchor.localPosition;
            this._rightAnchorLocalPosition = this._rightAnchor.localPosition;
            this._upAnchorLocalPosition = this._upAnchor.localPosition;
            this._downAnchorLocalPosition = this._downAnchor.localPosition;

            // Starts fully transparent so the first show fades in from 0.
            this._canvasGroup.alpha = 0;
            asyncInitDone = true;
        }


        /// <summary>
        /// Update handler
        /// </summary>
        private void Update()
        {
            if(asyncInitDone == true && visible == true)                            
                UpdateRotation();
        }

        /// <summary>
        /// Check the rotation
        /// </summary>
        private void UpdateRotation()
        {
            if (lookAtUser == true)
            {
                if (this._selectedAnchor != null)
                {
                    var activeUser = NotifyManager.instance.activeUser; // Find the active user in any interaction we do so we can use its pose to check the rotation.
                    if (activeUser != null)
                    {
                        // The orientation is applied in world space. Each frozen axis then
                        // overwrites one local Euler component: X with 0, Y with 180, Z with 0.
                        this._mainAnchor.rotation = activeUser.orientation;
                        if (freezeRotation.HasFlag(RotationAxis.X) == true)
                            this._mainAnchor.localEulerAngles = this._mainAnchor.localEulerAngles.X(0);

                        if (freezeRotation.HasFlag(RotationAxis.Y) == true)
                            this._mainAnchor.localEulerAngles = this._mainAnchor.localEulerAngles.Y(180);

                        if (freezeRotation.HasFlag(RotationAxis.Z) == true)
                            this._mainAnchor.localEulerAngles = this._mainAnchor.localEulerAngles.Z(0);
                    }
                }
            }
            else
            {
                // With lookAtUser off, both levels are reset on every frame the tooltip is
                // visible.
                this._mainAnchor.localRotation = Quaternion.identity;
                this.transform.localRotation = Quaternion.identity;
            }
        }

        /// <param name="complete">If set to <c>true</c> the sequence is completed before being killed.</param>
        public void Kill(bool complete = false)
        {
            // Kill and Complete do nothing when idle, because each sequence clears
            // _currentSequence on complete and on kill.
            this._currentSequence?.Kill(complete);
        }

        /// <param name="withCallbacks">If set to <c>true</c> execute on complete callbacks.</param>
        public void Complete(bool withCallbacks = true)
        {
            this._currentSequence?.Complete(withCallbacks);
        }

        private void ShowSequence()
        {
            float time = 0.25f;
            // Kill runs before _visible is set. Killing a running hide fires its OnKill, which
            // sets _visible false, and skips the hide's reparenting, so the tooltip stays on the
            // emitter.
            this.Kill();
            this._visible = true;

            UpdateRotation();

            var sequence = DOTween.Sequence();
            // DOFade starts from the current alpha, so a show that interrupts a hide resumes from
            // partial transparency over 0.25 seconds.
            sequence.Append(this._canvasGroup.DOFade(1, time).SetEase(Ease.OutCirc));
            sequence.OnComplete(() => { this._currentSequence = null; });
            sequence.OnKill(() => { this._currentSequence = null; });

            this._currentSequence = sequence;
        }

        /// <param name="tooltipPosition">Tooltip position.</param>
        /// <param name="emitter">Emitter.</param>
        /// <param name="headerColor">Header color.</param>
        public void Show(Vector3 tooltipPosition, Transform emitter, Color? headerColor = null)
        {
            if (asyncInitDone == true)
            {            
                // The anchor goes to the emitter's origin and takes the tooltip as its child; the
                // world target, converted to emitter space, becomes the tooltip's local position.
                this._mainAnchor.SetParent(emitter);
                this.transform.SetParent(this._mainAnchor);
                this._mainAnchor.localPosition = Vector3.zero;

                this.transform.localPosition = emitter.InverseTransformPoint(tooltipPosition);
            
                this.ShowSequence();
              
                this._banner.color = (headerColor != null) ? (Color) headerColor : ZALRAZOColors.interactBlue;
              
                Vector3 anchorPosition;

                var localPosition = this.transform.localPosition;
                // Index 0 selects the horizontal arrow layout; any other index selects the
                // vertical one.
                var axisIndex = localPosition.GetMaxAxis(true);
                
                if (axisIndex == 0)
                {
                    // Keeps the arrow 32 units inside the canvas edge: with a canvas 400 wide,
                    // limit is 168 and the arrow sits at x 168 or -168.
                    var limit = (this._canvas.transform as RectTransform).sizeDelta.x / 2 - 32.0f;

                    // At or left of the emitter (x of 0 included), the arrow and anchor go on the
                    // right side, facing the emitter; the other branch mirrors this.
                    if (localPosition.x <= 0)
                    {
                        this._arrow.anchoredPosition = new Vector2(limit, 0);
                        this._arrow.localEulerAngles = new Vector3(0,0,90);
                        this._selectedAnchor = this._rightAnchor;
                        anchorPosition = this._rightAnchorLocalPosition;
                    }
                    else
                    {
                        this._arrow.anchoredPosition = new Vector2(-limit, 0);
                        this._arrow.localEulerAngles = new Vector3(0, 0, -90);
                        this._selectedAnchor = this._leftAnchor;
                        anchorPosition = this._leftAnchorLocalPosition;
                    }
                }
                else
                {
                    var limit = (this._canvas.transform as RectTransform).sizeDelta.y / 2 - 32.0f;

                    // Same rule on y: at or below the emitter the arrow and anchor go up, above it
                    // they go down.
                    if (localPosition.y <= 0)
                    {
                        this._arrow.anchoredPosition = new Vector2(0, limit);
                        this._arrow.localEulerAngles = new Vector3(0,0,180);
                        this._selectedAnchor = this._upAnchor;
                        anchorPosition = this._upAnchorLocalPosition;
                    }
                    else
                    {                
                        this._arrow.anchoredPosition = new Vector2(0, -limit);
                        this._arrow.localEulerAngles = new Vector3(0, 0, 0);
                        this._selectedAnchor = this._downAnchor;
                        anchorPosition = this._downAnchorLocalPosition;
                    }
                }

                // Moving by the negated anchor offset puts the chosen anchor at the requested
                // point, given no local rotation or scale. For a target of (-1,0,0) and a right
                // anchor at (0.2,0,0), the tooltip ends at (-1.2,0,0).
                var gap = -anchorPosition;
                this.transform.localPosition += gap;

                if (this.lookAtUser == false)
                {
                    this._mainAnchor.localRotation = Quaternion.identity;
                    this.transform.localRotation = Quaternion.identity;
                }
            }
            else
            {
                // Before initialization the call is replayed with the same arguments once
                // AsyncInit is done; each early call adds its own handler.
                this.OnAsyncInitDone += (IAsyncInitable initable) => {
                    this.Show(tooltipPosition, emitter, headerColor);
                };
            }
        }

        public void Hide()
        {
            // Stops a running show first; its OnKill clears _currentSequence.
            this.Kill();

            var sequence = DOTween.Sequence();
            sequence.Append(this._canvasGroup.DOFade(0, 0.25f).SetEase(Ease.OutCirc));
            // Only a completed fade moves the tooltip under the shared Tooltips parent and takes
            // the anchor back from the emitter. A killed fade only clears visibility and leaves
            // both in place.
            sequence.OnComplete(() => { DynamicParent.SetParent(this.transform, "Tooltips"); this._mainAnchor.SetParent(this.transform); this._visible = false; this._currentSequence = null; });
            sequence.OnKill(() => { this._visible = false; this._currentSequence = null; });

            this._currentSequence = sequence;
        }
    }
}
