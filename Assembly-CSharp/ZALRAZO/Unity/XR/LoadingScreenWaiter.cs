/*
 * When running in the editor, registers itself with the async initializer so initialization, and
 * with it the loading screen, is held open. It waits while waitInfinitly is true, then for
 * waitingTime seconds, then marks itself done. Outside the editor it never registers.
 */
using System.Collections;
using ZALRAZO.Core.Unity.AsyncInit;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class LoadingScreenWaiter : SimpleAsyncInitable
    {
        public override string asyncInitFamily => "Test Loading Screen";
        public bool waitInfinitly;
        
        public float waitingTime = 20;

        public override IEnumerator AsyncInit()
        {
            Debug.LogWarning("Start Waiting For Loading Screen");
            // WaitWhile re-checks the flag every frame, so clearing waitInfinitly while this runs
            // lets the timed wait begin.
            yield return new WaitWhile(() => waitInfinitly);

            yield return new WaitForSeconds(waitingTime);
            
            Debug.LogWarning("Finished Waiting");
            asyncInitDone = true;
        }

        public override void Awake()
        {
            if (Application.isEditor)
            {
                AsyncInitializerManager.Register(this, 1, null);
            }
        }

        public override void OnDestroy()
        {
            if (Application.isEditor)
            {
                AsyncInitializerManager.Unregister(this);
            }
        }
    }
}
