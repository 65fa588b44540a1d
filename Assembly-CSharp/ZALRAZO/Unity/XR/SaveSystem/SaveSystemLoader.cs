/*
 * Tracks one load run through a None, Waiting, Running and Finished state, along with its ID,
 * formatted ID and current-step text; StartLoading sets Running and then raises StartEvent.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Utils;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemLoader
    {
        public enum State
        {
            None,
            Waiting,
            Running,
            Finished
        }

        public State state { get; set; }

        public event EmptyEvent StartEvent;

        public string ID { get; set; }
        public string formattedID { get; set; }
        public string currentStep { get; set; }

        public void StartLoading()
        {
            state = State.Running;

            try
            {
                // An exception from a subscriber is logged instead of propagating, but it stops
                // any subscribers after it from running.
                StartEvent?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
