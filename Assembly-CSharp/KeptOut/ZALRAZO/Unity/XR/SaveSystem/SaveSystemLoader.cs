using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemBaseFile
    {
        public string fileName;
        public Serialization.IBaseFile baseFile;
    }

    /// <summary>
    /// Shared progress object for a save load: the UI reads currentStep and state while the
    /// coroutine updates them.
    /// </summary>
    public class SaveSystemLoader
    {
        /// <summary>
        /// Different states of the loader.
        /// None : not ready / none has been selected
        /// Waiting : there is save to load, just waiting user input
        /// Running : we are loading the save
        /// Finished : we have done loading the save
        /// </summary>
        public enum State
        {
            None,
            Waiting,
            Running,
            Finished
        }

        public State state { get; set; } = State.None;

        public string ID { get; set; }

        public string formattedID { get; set; }

        public string currentStep { get; set; }

        public event EmptyEvent StartEvent;

        public void StartLoading()
        {
            // State is set before raising the event so handlers already see Running.
            state = State.Running;
            try
            {
                StartEvent?.Invoke();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
