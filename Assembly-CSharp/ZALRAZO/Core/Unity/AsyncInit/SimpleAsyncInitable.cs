/*
 * Base component for behaviours that take part in async init. Awake registers it with
 * AsyncInitializerManager using the overridable synchronous-init limit and loading text, and
 * OnDestroy unregisters it. Subclasses supply the family and the AsyncInit coroutine, which
 * signals completion by setting asyncInitDone to true so that OnAsyncInitDone fires.
 */
namespace ZALRAZO.Core.Unity.AsyncInit
{
    using System;
    using System.Collections;

    public abstract class SimpleAsyncInitable : CoreMonoBehaviour, IAsyncInitable
    {
        private bool _asyncInitDone = false;

        public event AsyncInitDoneEvent OnAsyncInitDone;

        public abstract string asyncInitFamily { get; }

        /// <summary>
        /// These defaults, 1 and no text, are what Register receives unless a subclass overrides
        /// them.
        /// </summary>
        protected virtual int maxSynchronousInits { get { return 1; } }
        protected virtual string loadingText { get { return null; } }

        public bool asyncInitDone 
        { 
            get { return _asyncInitDone; } 
            protected set 
            { 
                _asyncInitDone = value;
                if(value)
                {
                    try
                    {
                        if (OnAsyncInitDone != null)
                            OnAsyncInitDone.Invoke(this);
                    }
                    catch (Exception ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Overrides must call base.Awake, or the component is never registered.
        /// </summary>
        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this, this.maxSynchronousInits, this.loadingText);
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public abstract IEnumerator AsyncInit();
    }
}
