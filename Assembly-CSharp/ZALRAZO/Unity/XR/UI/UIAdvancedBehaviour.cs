/*
 * Base MonoBehaviour for UI elements that raises its own events for EventSystem pointer and move
 * callbacks and passes each callback on to sub entities found under it. Awake registers with
 * AsyncInitializerManager and OnDestroy unregisters. AsyncInit waits one frame, gathers
 * IUISubAdvancedEntityBase components in children, drops those on this same transform unless
 * _changeSelfRendering is set, and calls Init on each. It then sets asyncInitDone and raises
 * OnAsyncInitDone. Until AsyncInit has gathered them, the handlers raise only the element's own
 * events. A lazily resolved logger backs static log helpers that compile away unless DEBUG_TABLET
 * is defined.
 */
using System.Collections;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.UI.Interfaces;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine.UI;
using UnityEngine.Serialization;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.UI
{
    public abstract class UIAdvancedBehaviour : MonoBehaviour, 
        IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler,  IPointerUpHandler, IMoveHandler,
        IPointerClickHandler, IAsyncInitable
    {
        public EmptyEvent   OnEnter { get; set; }
        public EmptyEvent   OnExit  { get; set; }
        public EmptyEvent   OnUp    ;
        public EmptyEvent   OnDown  ;
        public EmptyEvent   OnClick ;
        public EmptyEvent   OnMoveEvent ;
        
        
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old field name load into this field.
        /// </summary>
        [SerializeField, Optional]
        [FormerlySerializedAs("highlighText")]
        private string _highlightText = "";
        public string highlightText
        {
            get => _highlightText;
            set
            {
                _highlightText = value;
            }
        }
        
        /// <summary>
        /// When false, sub entities on this GameObject's own transform are left out in AsyncInit
        /// and get neither Init nor events from this class.
        /// </summary>
        [SerializeField]
        protected bool                  _changeSelfRendering    = false;
        protected IUISubAdvancedEntityBase[]     _childEntities;
        
        private RectTransform           _rectTransform;
        /// <summary>
        /// Cached on first read. The value is null when the transform is not a RectTransform, and
        /// then the cast is retried on each read.
        /// </summary>
        public  RectTransform           rectTransform
        {
            get
            {
                if( _rectTransform == null )
                    _rectTransform = transform as RectTransform;
                
                return _rectTransform;
            }
        }

        #region IAsyncInitable

        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this);
            
            this.PointerFix2021_3_5();
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public abstract string asyncInitFamily { get; }
        public bool            asyncInitDone { get; protected set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        public virtual IEnumerator AsyncInit()
        {
            // The search for sub entities starts one frame after the coroutine begins.
            yield return null;
            
            // The true argument includes inactive children, and the result also includes
            // components on this GameObject itself.
            _childEntities = GetComponentsInChildren<IUISubAdvancedEntityBase>(true);
            if( !_changeSelfRendering )
            {
                for (int i = 0; i < _childEntities.Length; i++)
                {
                    // This loop only checks whether any entity sits on this transform. The first
                    // match runs one filtering pass over the whole array and ends the loop.
                    if( _childEntities[i].transform == transform)
                    {
                        var entities = _childEntities;
                        // The array starts at Length - 1 and is trimmed to the kept count once
                        // every sub entity on this object's transform has been skipped.
                        _childEntities = new IUISubAdvancedEntityBase[entities.Length - 1];
                        int idx = 0;
                        for (int j = 0; j < entities.Length; j++)
                        {
                            if( entities[j].transform != transform)
                            {
                                _childEntities[idx] = entities[j];
                                idx++;
                            }
                        }
                        // Example: 5 entities, 2 on this transform: the new array has 4 slots, idx
                        // ends at 3, and the array is trimmed to 3.
                        System.Array.Resize(ref _childEntities, idx);
                        break;
                    }
                }
            }
            
            // Every kept entity is initialised before asyncInitDone is set and listeners are told.
            for (int i = 0; i < _childEntities.Length; i++)
                _childEntities[i].Init();
            
            asyncInitDone = true;
            OnAsyncInitDone?.Invoke(this);
        }
        #endregion // IAsyncInitable
        
        #region IEvents
        
        public virtual void OnPointerEnter(PointerEventData ped)
        {
            // The listener call sits in try/catch so that an exception is logged and the sub
            // entities still get the event. The same pattern is used in each handler below.
            try { OnEnter?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            // _childEntities is null until AsyncInit has run, so early events reach only OnEnter.
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                    _childEntities[i].OnPointerEnter(ped);
            }
        }
        
        public virtual void OnMove(AxisEventData aed)
        {
            try { OnMoveEvent?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                    _childEntities[i].OnMove(aed);
            }
        }

        public virtual void OnPointerExit(PointerEventData ped)
        {
            try { OnExit?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                    _childEntities[i].OnPointerExit(ped);
            }
        }
        
        public virtual void OnPointerUp(PointerEventData ped)
        {
            try { OnUp?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                    _childEntities[i].OnPointerUp(ped);
            }
        }
        
        public virtual void OnPointerDown(PointerEventData ped)
        {
            try { OnDown?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                    _childEntities[i].OnPointerDown(ped);
            }
        }

        public virtual void OnPointerClick(PointerEventData ped)
        {
            try { OnClick?.Invoke(); } catch (System.Exception e) { Debug.LogException(e); }
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; i++)
                    _childEntities[i].OnPointerClick(ped);
            }
        }

        #endregion // IEvents
        
        #region Logging

        /// <summary>
        /// Resolved on first access through Implementator. If no ILogging is registered it stays
        /// null, and the next access tries again.
        /// </summary>
        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logHandler = ZALRAZO.Core.Utils.Implementator.Get<ILogging>();
                    if (logHandler != null)
                        _logger = logHandler.Get("UnityLogger", "TABLET");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Conditional removes calls to these helpers, with their argument evaluation, unless
        /// DEBUG_TABLET is defined where they are called.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_TABLET")]
        public static void LogWarning(string format, params object[] paramList) { logger.Warn(format, paramList); }

        [System.Diagnostics.Conditional("DEBUG_TABLET")]
        protected static void Log(string format, params object[] paramList) { logger.Info(format, paramList); }

        [System.Diagnostics.Conditional("DEBUG_TABLET")]
        public static void LogError(string format, params object[] paramList) { logger.Error(format, paramList); }

        #endregion // Logging
    }
}
