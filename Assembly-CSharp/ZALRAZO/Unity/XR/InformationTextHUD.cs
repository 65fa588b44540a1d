using UnityEngine;
using System.Collections;
#if ODOO_PLUGIN_FULL
using ZALRAZO.Odoo;
#endif
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity.UI.Interfaces;
using static ZALRAZO.Core.Unity.PlayMode;
using ZALRAZO.Unity.XR.Types;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// HUD showing an information text to the active user.
    /// In VR the panel fades in on each new text and hides itself after a delay.
    /// </summary>
    public class InformationTextHUD : UserHUDPanel
    {
        #region Protected data

        private const float __SHOW_VR_DURATION                = 6f;                 
         
        #endregion Protected data 

        #region Private data

        [SerializeField]
        private Vector2 _classicPivot = new Vector2(1f, 0f);
        
        [SerializeField]
        private Vector2 _vrPivot = new Vector2(0.45f, 0.4f);

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        private Object _text;

        private float                           _nextHideEvent      = -1f;
        private UIStretchToParent               _stretch            = null;
        private bool                            _isVR               = false;
        private float                           _baseWidth          = 0f;
        private Vector2                         _baseLayoutSize     = Vector2.zero;

        #endregion Private data

        #region Public methods   
        
        /// <summary>
        /// The Unity's Start() method.
        /// </summary>
        void Start()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Instalizes this panel.
        /// </summary>
        /// <returns></returns>
        public override IEnumerator Init()
        {
            _stretch = transform.GetChild(0).GetComponent<UIStretchToParent>();
            _baseWidth = _stretch.fixedWidth;
            _baseLayoutSize = _stretch.transform.GetChild(0).GetComponent<IUIManualLayoutElement>().fixedSize;

            if (NotifyManager.instance.activeUser.userType == InformationProfileType.Classic)
            {
                _stretch.customPivot = _classicPivot;
            }
            else
            {
                _isVR = true;
                _stretch.customPivot = _vrPivot;
                _stretch.rectTransform.GetChild(0).GetComponent<IUIManualLayoutElement>().customPivot = Vector2.one * 0.5f;
                (_text as ITextMeshProUGUI_Wrapper).horizontalAlignment = ZALRAZO.Unity.Types.TextHorizontalAlignment.Center;
            }

            UIStretchToParent.PropagateToChildren(transform);

            if (_isVR)
            {
                gameObject.SetActive(true);
                GetComponent<CanvasGroup>().alpha = 0f;
            }
            else
                gameObject.SetActive(false);

            yield return null;
        }

        /// <summary>
        /// Updates the hud.
        /// </summary>
        public override void UpdateHUD()
        {
            if (_nextHideEvent > 0f && _isVR)
            {
                if(Time.time >= _nextHideEvent)
                {
                    HideSequence();
                    _nextHideEvent = -1f;
                }
            }
        }

        /// <summary>
        /// Update the text of the hud.
        /// It is hidden if text is null or empty.
        /// </summary>
        /// <param name="text"></param>
        public void UpdateText(string text)
        {
            if (!_isVR)
                gameObject.SetActive(!string.IsNullOrEmpty(text));
            
            var _txt = _text as ITextMeshProUGUI_Wrapper;
            var _txtStretch = _txt.transform.GetComponent<IUIStretch>();
            if (!string.IsNullOrEmpty(text))
            {
                if (_txt.text != text || (_isVR && _nextHideEvent < 0f))
                {
                    if (_isVR)
                        StartSequence();

                    var _txtRt = _txt.rectTransform;
                    _txtRt.sizeDelta = new Vector2(
                        _baseWidth  - _txtStretch.leftMargin - _txtStretch.rightMargin, 
                        _stretch.fixedHeight - _txtStretch.topMargin  - _txtStretch.bottomMargin);
                    _txt.text        = text;

                    var _prefValues   = _txt.GetPreferredValues();
                    var _parentLayout = _stretch.transform.GetChild(0).GetComponent<IUIManualLayoutElement>();
                    if(_prefValues.x < _txtRt.sizeDelta.x)
                        _parentLayout.fixedSize = new Vector2(Mathf.CeilToInt(_prefValues.x + _txtStretch.leftMargin + _txtStretch.rightMargin), 0f);
                    else
                        _parentLayout.fixedSize = _baseLayoutSize;
                    _stretch.fixedWidth = _parentLayout.fixedSize.x;

                    UIStretchToParent.PropagateToChildren(transform);

                    // Start our hide sequence timer.
                    _nextHideEvent = Time.time + __SHOW_VR_DURATION;
                }
            }
            else if (_isVR)
            {
                HideSequence();
                _nextHideEvent = -1f;
            }
        }

        /// <summary>
        /// Hides the information canvas.
        /// </summary>
        private void HideSequence()
        {
            var seq = DOTween.Sequence();
            var alphaGrp = GetComponent<CanvasGroup>();
            seq.Append(alphaGrp.DOFade(0f, 1f).SetEase(Ease.OutExpo));
        }

        /// <summary>
        /// Shows the information canvas.
        /// </summary>
        private void StartSequence()
        {
            gameObject.SetActive(true);
            var seq      = DOTween.Sequence();
            var alphaGrp = GetComponent<CanvasGroup>();
            seq.Append(alphaGrp.DOFade(1f, 1f).SetEase(Ease.OutExpo));
            seq.OnComplete(() => 
            { 
                UIStretchToParent.PropagateToChildren(transform); 
            });
        }

        #endregion Public methods 
    }
}
