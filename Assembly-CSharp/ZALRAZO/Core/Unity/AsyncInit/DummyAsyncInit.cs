/*
 * A plain initable that is not a component, so Unity never calls its Awake or OnDestroy and its
 * owner must call them to register with and unregister from AsyncInitializerManager. When its
 * AsyncInit coroutine runs, it waits one step, raises OnAsyncInitStarted, then sets asyncInitDone
 * to true, which raises OnAsyncInitDone. Its family is settable and starts null.
 */
namespace ZALRAZO.Core.Unity.AsyncInit
{
    using System.Collections;

    public class DummyAsyncInit : IAsyncInitable
    {
        private bool _asyncInitDone = false;
        public string asyncInitFamily { get; set; }

        public event AsyncInitDoneEvent OnAsyncInitDone;
        public event AsyncInitDoneEvent OnAsyncInitStarted;
        public bool asyncInitDone 
        { 
            get { return _asyncInitDone; } 
            // Every assignment of true raises OnAsyncInitDone again, even when already done; a
            // listener's exception is logged and the flag stays set.
            protected set
            {
                _asyncInitDone = value;
                if (value)
                {
                    try
                    {
                        if (this.OnAsyncInitDone != null)
                            this.OnAsyncInitDone(this);
                    }
                    catch (System.Exception ex)
                    {
                        UnityEngine.Debug.LogException(ex);
                    }
                }
            }
        }

        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this, 1, null);
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        public virtual IEnumerator AsyncInit()
        {
            // Delays by one iteration of whatever drives the coroutine before the started event
            // fires.
            yield return null;
            try
            {
                if (this.OnAsyncInitStarted != null)
                    this.OnAsyncInitStarted(this);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
            this.asyncInitDone = true;
        }
    }
}
