/*
 * Builds a loading screen shown in two places, a world view and an XR view. Init hides the action
 * button, places the optional left and right logos, instantiates the loading image under each
 * anchor that still exists, and then listens to NotifyManager messages. The loading image prefab
 * comes from a static slot shared by every instance, with the serialized prefab used when that
 * slot is empty. Later loading_show_button and loading_hide_button messages fill, wire and toggle
 * the button, then refresh the stretch layout under the XR anchor's parent. Init must run before
 * any message arrives, because it registers the handler.
 */
using System;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR {
    public class LoadingScreen : MonoBehaviour {
        #region Nested Classes
        [System.Serializable]
        public class LogoData {
            #region Member Fields
            [SerializeField]
            [Validator.Required]
            Transform _xrAnchor;
            [SerializeField]
            [Validator.Required]
            Transform _worldAnchor;
            [SerializeField]
            [Validator.Optional]
            Sprite _logo;
            [SerializeField]
            [Validator.Optional]
            string _text;
            #endregion

            #region Public Member Methods
            /// <summary>
            /// side is the horizontal pivot written to every IUIManualLayoutElement under both
            /// anchors; Init passes 0 for the left logo and 1 for the right one. With no sprite
            /// nothing is instantiated and the anchors are left untouched.
            /// </summary>
            public void SetupImage(GameObject prefab, GameObject worldPrefab, float side) {
                if(_logo != null) {
                    Transform logoXR = GameObject.Instantiate(prefab, _xrAnchor).transform;
                    Transform logoWorld = GameObject.Instantiate(worldPrefab, _worldAnchor).transform;
                    logoXR.GetComponentInChildren<Image>().sprite = _logo;
                    logoWorld.GetComponentInChildren<Image>().sprite = _logo;

                    if(!string.IsNullOrEmpty(_text)) {
                        logoXR.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = _text;
                        logoWorld.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = _text;

                        // Only side 1 changes alignment, and the two copies get opposite
                        // alignments: XR text left, world text right. Side 0 keeps the prefabs'
                        // own alignment.
                        if(side == 1f) {
                            logoXR.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().horizontalAlignment = HorizontalAlignmentOptions.Left;
                            logoWorld.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().horizontalAlignment = HorizontalAlignmentOptions.Right;
                        }
                    } else {
                        // Without a caption the text object is deactivated on both copies, so only
                        // the image shows.
                        logoXR.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(false);
                        logoWorld.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(false);
                    }

                    var xrLayoutElements = _xrAnchor.GetComponentsInChildren<IUIManualLayoutElement>();
                    for(int i = 0; i < xrLayoutElements.Length; i++) {
                        // Only x is replaced and each element keeps its own vertical pivot: with
                        // side 1, (0.5, 0.3) becomes (1, 0.3).
                        xrLayoutElements[i].customPivot = new Vector2(side, xrLayoutElements[i].customPivot.y);
                    }

                    var worldLayoutElements = _worldAnchor.GetComponentsInChildren<IUIManualLayoutElement>();
                    for(int i = 0; i < worldLayoutElements.Length; i++) {
                        worldLayoutElements[i].customPivot = new Vector2(side, worldLayoutElements[i].customPivot.y);
                    }

                }
            }
            #endregion
        }
        #endregion

        #region Variables
        [SerializeField]
        [Validator.Required]
        [Header("World screen")]
        Transform _WORLD_loadingImageAnchor;
        [SerializeField]
        [Validator.Required]
        protected Transform _WORLD_loadingTextTransform;
        /// <summary>
        /// Cached wrapper for the world label, refreshed by WORLD_loadingText.
        /// </summary>
        ITextMeshProUGUI_Wrapper _WORLD_loadingText;

        [SerializeField]
        [Validator.Required]
        [Header("Collaborative screen")]
        Transform _XR_loadingImageAnchor;
        [SerializeField]
        [Validator.Required]
        Transform _XR_loadingTextTransform;
        ITextMeshProUGUI_Wrapper _XR_loadingText;

        [SerializeField]
        [Validator.Required]
        [Header("Other")]
        GameObject _loadingImagePrefab;

        /// <summary>
        /// Static, so a prefab set through loadingImagePrefab on any instance is used by every
        /// LoadingScreen that runs Init afterwards, until it is set again.
        /// </summary>
        public static GameObject lastLoadingImagePrefab {
            get;
            private set;
        }

        [SerializeField]
        LogoData _leftLogo;
        [SerializeField]
        LogoData _rightLogo;

        [SerializeField]
        [Validator.Required]
        GameObject _loadingLogoImagePrefab;

        [SerializeField]
        [Validator.Required]
        GameObject _loadingLogoImagePrefabWorld;

        [SerializeField]
        [Validator.Required]
        Button _loadingButton;
        #endregion

        public ITextMeshProUGUI_Wrapper WORLD_loadingText {
            get {
                // Fetches the wrapper again from its transform when the cached one reports
                // destroyed, as long as the transform itself is not destroyed; otherwise the
                // cached value is returned as it is.
                if(_WORLD_loadingText.IsDestroyed() && !_WORLD_loadingTextTransform.IsComponentDestroyed()) {
                    _WORLD_loadingText = _WORLD_loadingTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                }
                return _WORLD_loadingText;
            }
        }

        public ITextMeshProUGUI_Wrapper XR_loadingText {
            get {
                // Same re-fetch as WORLD_loadingText, for the XR label.
                if(_XR_loadingText.IsDestroyed() && !_XR_loadingTextTransform.IsComponentDestroyed()) {
                    _XR_loadingText = _XR_loadingTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
                }
                return _XR_loadingText;
            }
        }

        /// <summary>
        /// Reading returns the shared static prefab when one is set, else this instance's
        /// serialized prefab. Writing sets only the shared one, so assigning null brings back each
        /// instance's serialized prefab.
        /// </summary>
        public GameObject loadingImagePrefab {
            get {
                if(lastLoadingImagePrefab == null) {
                    return _loadingImagePrefab;
                } else {
                    return lastLoadingImagePrefab;
                }
            }
            set {
                lastLoadingImagePrefab = value;
            }
        }

        #region Initialization Methods
        public void Init() {
            // The button starts hidden and is shown only by a loading_show_button message.
            _loadingButton.gameObject.SetActive(false);
            _leftLogo.SetupImage(_loadingLogoImagePrefab, _loadingLogoImagePrefabWorld, 0);
            _rightLogo.SetupImage(_loadingLogoImagePrefab, _loadingLogoImagePrefabWorld, 1);

            // A destroyed anchor just skips its copy of the loading image; the other view is still
            // built.
            if(!_WORLD_loadingImageAnchor.IsComponentDestroyed()) {
                Transform loadingPrefab = GameObject.Instantiate(loadingImagePrefab, _WORLD_loadingImageAnchor).transform;
                if(loadingPrefab.childCount > 0) {
                    // foreach over a Transform visits only its direct children, so each top-level
                    // child of the instance gets a UIStretchToParent.
                    foreach(Transform loadingObject in loadingPrefab) {
                        loadingObject.gameObject.AddComponent<UI.UIStretchToParent>();
                    }
                }

                // The world copy is pivoted at its centre; the XR copy below uses (1, 0.5) and
                // also gets the overlay material.
                UpdateStretchPivots(loadingPrefab, new Vector2(0.5f, 0.5f));
            }

            if(!_XR_loadingImageAnchor.IsComponentDestroyed()) {
                Transform loadingPrefab = GameObject.Instantiate(loadingImagePrefab, _XR_loadingImageAnchor).transform;

                UpdateStretchPivots(loadingPrefab, new Vector2(1, 0.5f));
                ApplyOverlay(loadingPrefab);
            }
            // Each Init call adds one more handler to the NotifyManager event.
            NotifyManager.instance.OnMessage += OnMessage;
        }

        /// <summary>
        /// Expected parameters for loading_show_button: [0] the label string, [1] the EmptyEvent
        /// called on click, and optionally [2] an icon Sprite. Child 0 of the button is the icon
        /// and child 1 holds the label. With fewer than two parameters the button is left
        /// unchanged.
        /// </summary>
        void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {
            if(!_loadingButton.IsComponentDestroyed()) {
                if(message == "loading_show_button") {
                    if(parameters.Length > 1) {
                        string text = (string)parameters[0];
                        _loadingButton.transform.GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>().text = text;
                        // With exactly two parameters the icon is hidden; with a third that is not
                        // a Sprite the icon keeps whatever state it had.
                        if(parameters.Length > 2) {
                            Sprite icon = parameters[2] as Sprite;
                            if(icon != null) {
                                _loadingButton.transform.GetChild(0).gameObject.SetActive(true);
                                _loadingButton.transform.GetChild(0).GetComponent<Image>().sprite = icon;
                            }
                        } else {
                            _loadingButton.transform.GetChild(0).gameObject.SetActive(false);
                        }
                        EmptyEvent clickEvent = parameters[1] as EmptyEvent;
                        // Each show replaces the previous listeners; a hide message removes them
                        // all.
                        _loadingButton.onClick.RemoveAllListeners();
                        // The lambda captures clickEvent from this message, so a click calls the
                        // callback that was given when the button was last shown.
                        _loadingButton.onClick.AddListener(() => {
                            clickEvent();
                        });

                        _loadingButton.gameObject.SetActive(true);

                        // Showing or hiding the button changes what sits under the XR anchor's
                        // parent, so the stretch layout there is refreshed.
                        UIStretchToParent.PropagateToChildren(_XR_loadingImageAnchor.parent);
                    }
                } else if(message == "loading_hide_button") {
                    _loadingButton.onClick.RemoveAllListeners();
                    _loadingButton.gameObject.SetActive(false);

                    UIStretchToParent.PropagateToChildren(_XR_loadingImageAnchor.parent);
                }
            }
        }

        /// <summary>
        /// Sets every IUIStretch under the given transform, including one on the transform itself,
        /// to use the given custom pivot.
        /// </summary>
        void UpdateStretchPivots(Transform transform, Vector2 pivot) {
            IUIStretch[] uiStretches = transform.GetComponentsInChildren<IUIStretch>();
            for(int i = 0; i < uiStretches.Length; i++) {
                uiStretches[i].useCustomPivot = true;
                uiStretches[i].customPivot = pivot;
            }
        }
        /// <summary>
        /// Looks up the pooled material UI_Overlay and assigns it to every Image under parent. If
        /// the pool returns null, the images keep their own materials.
        /// </summary>
        void ApplyOverlay(Transform parent) {
            Material overlay = Pool<Material>.Get("UI_Overlay", typeof(MaterialPool));
            if(overlay != null) {
                Image[] graphics = parent.GetComponentsInChildren<Image>();
                foreach(Image graphic in graphics) {
                    graphic.material = overlay;
                }
            }
        }
        #endregion
    }
}
