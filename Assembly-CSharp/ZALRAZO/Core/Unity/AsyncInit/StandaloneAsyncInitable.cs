/*
 * A non-component initable that registers itself as soon as it is constructed and, once its
 * AsyncInit runs, marks itself done one coroutine step later. It can stand in for a member of a
 * family with nothing of its own to load. The finalizer unregisters it when the object is
 * collected, and OnDestroy can also be called directly.
 */
namespace ZALRAZO.Core.Unity.AsyncInit
{
    using System;
    using System.Collections;

    public class StandaloneAsyncInitable : IAsyncInitable
    {
        private bool _asyncInitDone = false;

        public event AsyncInitDoneEvent OnAsyncInitDone;

        public bool asyncInitDone
        {
            get { return _asyncInitDone; }
            protected set
            {
                _asyncInitDone = value;
                if (value)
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
        /// The constructor always overwrites this initializer value with its own parameter.
        /// </summary>
        public string asyncInitFamily { get; } = CoreAsyncInitFamiliesData.FINISH_FIRST_PASS; 

        /// <summary>
        /// Callers may pass another family; otherwise it joins FINISH_FIRST_PASS.
        /// </summary>
        public StandaloneAsyncInitable(string familly= CoreAsyncInitFamiliesData.FINISH_FIRST_PASS)
        {
            this.asyncInitFamily = familly;
            // Registration happens here because no engine callback will ever call Awake on this
            // plain object.
            this.Awake();
        }

        public void Awake()
        {
            AsyncInitializerManager.Register(this, 1, null);
        }

        public IEnumerator AsyncInit()
        {
            yield return null;
            this.asyncInitDone = true;
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        ~StandaloneAsyncInitable()
        {
            this.OnDestroy();
        }
    }
}
