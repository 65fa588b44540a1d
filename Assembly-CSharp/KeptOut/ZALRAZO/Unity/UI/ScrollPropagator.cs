using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//========================================================
namespace ZALRAZO.Unity.UI
//==================

{
    /////////////////////////////////////////////////////////////////////////
    ///Scroll Propagator
    public class ScrollPropagator : MonoBehaviour, IScrollHandler, IAsyncInitable
    ////////////////////////////
    {
        #region Editor Fields
        /// <summary> ManualScrollRect Component </summary>
        [SerializeField]
        [Required]
        private ManualScrollRect _manualScrollRect;
        #endregion

        #region Fields
        /// <summary> TMP_InputField component </summary>
        private ITextMeshProInputField_Wrapper _inputField;
        #endregion
        
        #region IScrollHandler
        /// <summary>
        /// Propagate OnScroll if we're not on a input multiline
        /// </summary>
        /// <param name="data"></param>
        public void OnScroll(PointerEventData data)
        {
            // Forwards wheel input to the enclosing ManualScrollRect unless a multiline input
            // field would use it to scroll its own text.
            bool propagate = true;
            if (!IGameObjectHelper.IsDestroyed(_inputField))
            {
                propagate = !_inputField.multiLine;
            }

            // The non-short-circuit & evaluates both checks every time. Scrolling is skipped only
            // when the scroll rect is gone or propagation is off.
            if (!IGameObjectHelper.IsComponentDestroyed(_manualScrollRect) & propagate)
            {
                _manualScrollRect.OnScroll(data);
            }
        }
        #endregion

        #region IAsyncInitable implementation
        /// <summary>
        /// Returns the various group of AsyncInitInterable.
        /// </summary>
        public string asyncInitFamily { get { return "003_XR_UI"; } }

        /// <summary>
        /// Gets a value indicating whether the async initialization is done.
        /// </summary>
        public bool asyncInitDone { get; private set; }
        #endregion

        #region Unity methods
        public void Awake()
        {
            ZALRAZO.Unity.AsyncInitializerManager.Register(this, 1);
        }

        public void OnDestroy()
        {
            ZALRAZO.Unity.AsyncInitializerManager.Unregister(this);
        }

        /// <summary>
        /// Initialize properties once all other scirpts in scene are awake
        /// </summary>
        /// <returns></returns>
        public IEnumerator AsyncInit()
        {
            // Waits a frame so that parent components exist before they are looked up.
            yield return null;

            if (IGameObjectHelper.IsComponentDestroyed(_manualScrollRect))
            {
                // Uses the nearest ManualScrollRect up the hierarchy when none is assigned.
                _manualScrollRect = GetComponentInParent<ManualScrollRect>();
            }

            _inputField = GetComponentInParent<ITextMeshProInputField_Wrapper>();

            asyncInitDone = true;
        }
        #endregion
    }
}
