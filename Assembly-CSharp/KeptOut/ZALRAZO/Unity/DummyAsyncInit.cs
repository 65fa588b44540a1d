/*
 * Registers itself with AsyncInitializerManager on Awake and unregisters on OnDestroy. When its
 * AsyncInit coroutine runs, it marks itself done, raises AsyncInitDone if anything subscribed,
 * then yields a single null step.
 */
using System.Collections;

namespace ZALRAZO.Unity
{
    public class DummyAsyncInit : IAsyncInitable
    {
        public EmptyEvent AsyncInitDone;

        public void Awake()
        {
            AsyncInitializerManager.Register(this, 1, null);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister((IAsyncInitable)this);
        }

        public IEnumerator AsyncInit()
        {
            // The flag is set before the event fires, so handlers already see asyncInitDone as
            // true.
            asyncInitDone = true;

            if (AsyncInitDone != null)
            {
                AsyncInitDone();
            }

            yield return null;
        }

        public string asyncInitFamily { get; set; }
        public bool asyncInitDone { get; set; }
    }
}
