/*
 * Builds a loading screen that exists twice, as a world-space copy and an XR copy, and can move
 * its canvas content onto the active user's XR display. Init hides the button, fills the left and
 * right logo slots, and instantiates the background prefab under each anchor with its own stretch
 * pivot. The background prefab comes from a static value shared by every LoadingScreen, falling
 * back to the serialized default while that value is null. ShowLoadingButton and HideLoadingButton
 * toggle a single button and re-run stretch layout from the XR anchor's parent. ParentToXR
 * reparents the canvas content and sizes it to the screen in pixels.
 */
using System;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using Validator = ZALRAZO.Core.Unity.Validator;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    [ZALRAZOCustomEditor]
    public class LoadingScreen : CoreMonoBehaviour
    {
        #region Editor spec

        /// <summary>
        /// One logo slot: the same logo and optional caption are instantiated once under the XR
        /// anchor and once under the world anchor.
        /// </summary>
        [System.Serializable]
        public class LogoData
        {
            [UnityEngine.SerializeField, Validator.Required] private UnityEngine.Transform _xrAnchor;
            [UnityEngine.SerializeField, Validator.Required] private UnityEngine.Transform _worldAnchor;

            [UnityEngine.SerializeField, Validator.Optional]
            private Sprite _logo;

            [UnityEngine.SerializeField, Validator.Optional]
            private string _text;

            /// <summary>
            /// Does nothing while _logo is null. side becomes the x pivot of the layout elements:
            /// Init passes 0 for the left slot and 1 for the right one.
            /// </summary>
            public void SetupImage(GameObject prefab, GameObject worldPrefab, float side)
            {
                if (_logo != null)
                {
                    var xr = UnityEngine.GameObject.Instantiate(prefab, _xrAnchor).transform;
                    var world = UnityEngine.GameObject.Instantiate(worldPrefab, _worldAnchor).transform;
                    // GetComponentInChildren also checks the instance root, so the first Image
                    // found anywhere in the copy receives the logo.
                    xr.GetComponentInChildren<Image>().sprite = _logo;
                    world.GetComponentInChildren<Image>().sprite = _logo;
                    if (!string.IsNullOrEmpty(_text))
                    {
                        xr.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = _text;
                        world.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = _text;
						
                        // Only the right slot (side 1) changes alignment: the XR caption goes left
                        // and the world caption goes right. The left slot keeps the prefab's
                        // alignment.
                        if (side == 1)
                        {
                            xr.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().horizontalAlignment =
                                ZALRAZO.Unity.Types.TextHorizontalAlignment.Left;
                            world.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().horizontalAlignment =
                                ZALRAZO.Unity.Types.TextHorizontalAlignment.Right;
                        }
                    }
                    else
                    {
                        // A null or empty caption hides the text object in both copies rather than
                        // leaving it blank.
                        xr.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(false);
                        world.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(false);
                    }

                    // The search starts at the anchor, not the new instance, so layout elements
                    // already under the anchor also get the new x pivot. Their y is kept, e.g.
                    // (0.3, 0.7) becomes (1, 0.7) for side 1.
                    var uiElements = _xrAnchor.GetComponentsInChildren<IUIManualLayoutElement>();
                    for (int i = 0; i < uiElements.Length; i++)
                    {
                        uiElements[i].customPivot = new Vector2(side, uiElements[i].customPivot.y);
                    }

                    uiElements = _worldAnchor.GetComponentsInChildren<IUIManualLayoutElement>();
                    for (int i = 0; i < uiElements.Length; i++)
                    {
                        uiElements[i].customPivot = new Vector2(side, uiElements[i].customPivot.y);
                    }
                }
            }
        }

        [UnityEngine.SerializeField, Validator.Required, UnityEngine.Header("World screen")]
        private UnityEngine.Transform _WORLD_loadingImageAnchor;

        [UnityEngine.SerializeField, Validator.Required]
        protected UnityEngine.Transform _WORLD_loadingTextTransform;

        /// <summary>
        /// Cached lazily by WORLD_loadingText from _WORLD_loadingTextTransform.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _WORLD_loadingText;

        [UnityEngine.SerializeField, Validator.Required, UnityEngine.Header("Collaborative screen")]
        private UnityEngine.Transform _XR_loadingImageAnchor;

        [UnityEngine.SerializeField, Validator.Required]
        private UnityEngine.Transform _XR_loadingTextTransform;

        private ITextMeshProUGUI_Wrapper _XR_loadingText;

        [UnityEngine.SerializeField, Validator.Required, UnityEngine.Header("Other")]
        private GameObject _loadingImagePrefab;

        [UnityEngine.SerializeField]
        private LogoData _leftLogo;

        [UnityEngine.SerializeField]
        private LogoData _rightLogo;

        [UnityEngine.SerializeField, Validator.Required]
        private GameObject _loadingLogoImagePrefab;

        [UnityEngine.SerializeField, Validator.Required]
        private GameObject _loadingLogoImagePrefabWorld;

        [UnityEngine.SerializeField, Validator.Required]
        private UnityEngine.UI.Button _loadingButton;


        #endregion


        #region Fields and properties

        /// <summary>
        /// Re-fetches the wrapper from the serialized transform only when the cache is null or
        /// destroyed and the transform still exists. Otherwise it returns the cache, which can be
        /// null.
        /// </summary>
        public ITextMeshProUGUI_Wrapper WORLD_loadingText
        {
            get
            {
                if (IGameObjectHelper.IsDestroyed(_WORLD_loadingText) &&
                    !IGameObjectHelper.IsComponentDestroyed(_WORLD_loadingTextTransform))
                    _WORLD_loadingText = _WORLD_loadingTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                
                return _WORLD_loadingText;
            }
        }

        /// <summary>
        /// Same lazy re-fetch as WORLD_loadingText, using the XR text transform.
        /// </summary>
        public ITextMeshProUGUI_Wrapper XR_loadingText
        {
            get
            {
                if (IGameObjectHelper.IsDestroyed(_XR_loadingText) &&
                    !IGameObjectHelper.IsComponentDestroyed(_XR_loadingTextTransform))
                    _XR_loadingText = _XR_loadingTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                
                return _XR_loadingText;
            }
        }

        /// <summary>
        /// Static, so a value set through any instance stays in effect for every later
        /// LoadingScreen until it is set again. Setting null restores the serialized default.
        /// </summary>
        public static GameObject lastLoadingImagePrefab { get; private set; }

        /// <summary>
        /// La dernière capture d'écran utilisé comme background.
        /// 
        /// Si il n'y a pas de nouvelle capture, c'est le background par défaut qui est utilisé.
        /// </summary>
        public GameObject loadingImagePrefab { get { return lastLoadingImagePrefab ?? _loadingImagePrefab; } set { lastLoadingImagePrefab = value; } }

        #endregion

        #region Unity callbacks

        #endregion

        #region Public methods
        
        /// <summary>
        /// Every call instantiates new logo and background copies, so calling it twice duplicates
        /// them. Order: logos first, then the world background, then the XR background.
        /// </summary>
        [Obsolete]
        public void Init()
        {
            _loadingButton.gameObject.SetActive(false);
            _leftLogo.SetupImage(_loadingLogoImagePrefab, _loadingLogoImagePrefabWorld, 0);
            _rightLogo.SetupImage(_loadingLogoImagePrefab, _loadingLogoImagePrefabWorld, 1);

            if (!IGameObjectHelper.IsComponentDestroyed(_WORLD_loadingImageAnchor))
            {
                Transform loadingImageTransform =
                    GameObject.Instantiate(loadingImagePrefab, _WORLD_loadingImageAnchor).transform;

                if (loadingImageTransform.childCount > 0)
                {
                    // foreach over a Transform visits only direct children. Each child of the
                    // world background instance is stretched to its parent.
                    foreach (Transform t in loadingImageTransform)
                    {
                        t.gameObject.AddComponent<UIStretchToParent>();
                    }
                }

                // The world background is pivoted on its centre, while the XR copy below uses the
                // right-middle point (1, 0.5).
                UpdateStretchPivots(loadingImageTransform, new Vector2(0.5f, 0.5f));
            }

            if (!IGameObjectHelper.IsComponentDestroyed(_XR_loadingImageAnchor))
            {
                Transform loadingImageTransform =
                    GameObject.Instantiate(loadingImagePrefab, _XR_loadingImageAnchor).transform;

                UpdateStretchPivots(loadingImageTransform, new Vector2(1f, 0.5f));
            }
        }

        #endregion
        
        /// <summary>
        /// Show a new loading button :
        /// </summary>
        /// <param name="label">Its text</param>
        /// <param name="clickEvent">Event triggered if button is pressed</param>
        /// <param name="sprite">its (optional) unity sprite</param>
        public void ShowLoadingButton(string label, ZALRAZO.Core.EmptyEvent clickEvent, Sprite sprite = null){
            // Relies on the button's child layout: child 1 holds the label and child 0 holds the
            // optional icon.
            _loadingButton.transform.GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>().text = label;
            if (sprite != null)
            {
                _loadingButton.transform.GetChild(0).gameObject.SetActive(true);
                _loadingButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite = sprite;
            }
            else
            {
                _loadingButton.transform.GetChild(0).gameObject.SetActive(false);
            }

            // Each call replaces the previous listeners; HideLoadingButton removes them.
            _loadingButton.onClick.RemoveAllListeners();
            // With a null clickEvent the button is shown with no listener at all, because the
            // previous ones were already removed.
            if (clickEvent != null)
            {
                _loadingButton.onClick.AddListener(() =>
                {
                    clickEvent?.Invoke();
                });
            }

            _loadingButton.gameObject.SetActive(true);
            // Showing the button changes the XR layout, so stretch sizing is re-run from the
            // anchor's parent downwards.
            UIStretchToParent.PropagateToChildren(_XR_loadingImageAnchor.parent);
        }

        
        /// <summary>
        /// Hide the associated loading button
        /// </summary>
        public void HideLoadingButton()
        {
            _loadingButton.onClick.RemoveAllListeners();
            _loadingButton.gameObject.SetActive(false);
            UIStretchToParent.PropagateToChildren(_XR_loadingImageAnchor.parent);
        }


        /// <summary>
        /// Moves the first child of the first Canvas under this object, inactive ones included, and
        /// returns it as a RectTransform. With a live user, the XR screen is used when the player
        /// has an assistant and a screen; otherwise the player canvas is used; if neither exists,
        /// the content stays put. Without a user, canvasParent is used and any exception is only
        /// logged.
        /// </summary>
        public RectTransform ParentToXR(IUser activeUser, Transform canvasParent)
        {
            GameObject canvasContent = GetComponentInChildren<Canvas>(true).transform.GetChild(0).gameObject;
            if (canvasContent != null)
            {
                if (IGameObjectHelper.IsDestroyed(activeUser) == false)
                {
                    XRPlayer xrPlayer = activeUser.transform.GetComponentInParent<XRPlayer>();
                    if (IGameObjectHelper.IsComponentDestroyed(xrPlayer.assistant) == false &&
                        IGameObjectHelper.IsDestroyed(xrPlayer.ui.screen) == false)
                    {
                        canvasContent.transform.SetParentResetLocals(xrPlayer.ui.screen.transform);
                    }
                    else if (IGameObjectHelper.IsDestroyed(xrPlayer.ui.canvas) == false)
                    {
                        canvasContent.transform.SetParentResetLocals(xrPlayer.ui.canvas.transform);
                    }
                }
                else
                {
                    try
                    {
                        if (canvasParent != null) canvasContent.transform.SetParentResetLocals(canvasParent);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                RectTransform rectTransform = canvasContent.transform as RectTransform;
                // The size is in screen pixels, e.g. 1920×1080 on a 1080p display, and is copied
                // onto the content's first child.
                rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
                (canvasContent.transform.GetChild(0) as RectTransform).sizeDelta = rectTransform.sizeDelta;

                UIStretchToParent.PropagateToChildren(canvasContent.transform);
                // The content may no longer sit under this object, so stretch layout is propagated
                // from both roots.
                UIStretchToParent.PropagateToChildren(transform);
            }


            return canvasContent.transform as RectTransform;
        }

        #region Private and protected methods

        /// <summary>
        /// Every IUIStretch under the given root, the root included, switches to a custom pivot.
        /// The parameter hides the component's own transform.
        /// </summary>
        private void UpdateStretchPivots(Transform transform, Vector2 pivot)
        {
            var uiElements = transform.GetComponentsInChildren<IUIStretch>();
            for (int i = 0; i < uiElements.Length; i++)
            {
                uiElements[i].useCustomPivot = true;
                uiElements[i].customPivot = pivot;
            }
        }

        #endregion
    }
}
