/*
 * In the editor only, registers a startup task with AsyncInitializerManager that logs, holds while
 * waitInfinitly is true, then waits waitingTime seconds before setting asyncInitDone; in builds
 * Awake skips registration, so the task does not run there.
 */
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This component plays a task in the AsyncInitialiser when the EDITOR starts
    /// In build this component is just ignored
    /// </summary>
    public class LoadingScreenWaiter : MonoBehaviour, IAsyncInitable
    {
        public bool waitInfinitly;

        public float waitingTime = 20f;

        public virtual string asyncInitFamily
        {
            get
            {
                return "Test Loading Screen";
            }
        }

        public bool asyncInitDone
        {
            get;
            private set;
        }

        public virtual IEnumerator AsyncInit()
        {
            Debug.LogWarning("Start Waiting For Loading Screen");

            // WaitWhile re-reads the flag every frame, so clearing waitInfinitly in the inspector
            // lets the timed wait start.
            yield return new WaitWhile(() => waitInfinitly);

            // WaitForSeconds counts scaled game time, so a time scale of 0 stalls the task here.
            yield return new WaitForSeconds(waitingTime);

            Debug.LogWarning("Finished Waiting");
            asyncInitDone = true;
        }

        public virtual void Awake()
        {
            if (UnityEngine.Application.isEditor)
            {
                AsyncInitializerManager.Register(this);
            }
        }

        public virtual void OnDestroy()
        {
            if (UnityEngine.Application.isEditor)
            {
                AsyncInitializerManager.Unregister(this);
            }
        }
    }
}
