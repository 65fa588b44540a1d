/*
 * Forwards scroll events it receives to a ManualScrollRect, so a parent scroll view still scrolls
 * when the pointer is over this object. AsyncInit waits one frame, falls back to the nearest
 * parent ManualScrollRect when none is assigned, and looks for an enclosing input field wrapper
 * before setting asyncInitDone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Validator;

using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.UI
{
    public class ScrollPropagator : SimpleAsyncInitable, IScrollHandler
    {
        [SerializeField] [Required] ManualScrollRect _manualScrollRect;
        public ManualScrollRect manualScrollRect { get => _manualScrollRect; set => _manualScrollRect = value; }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_01;

        private ITextMeshProInputField_Wrapper _inputField;

        public override IEnumerator AsyncInit()
        {
            yield return null;

            if (manualScrollRect.IsComponentDestroyed())
                manualScrollRect = GetComponentInParent<ManualScrollRect>();

            _inputField = GetComponentInParent<ITextMeshProInputField_Wrapper>();
            
            asyncInitDone = true;
        }

        public void OnScroll(PointerEventData data)
        {
            var propagate = true;
            // With no input field, scrolling always propagates; a multi-line field keeps the
            // scroll for its own text instead.
            if(!_inputField.IsDestroyed())
                propagate = !_inputField.multiLine;
                                                                                
            if (active && !manualScrollRect.IsComponentDestroyed() && propagate)
                manualScrollRect.OnScroll(data);
        }
    }

}
