/*
 * Runs as an async-init step that clears both static events, then starts a coroutine that loads
 * the Addressables audio resources and then initializes the audio data, setting a flag and raising
 * an event after each stage. AsyncInit reports itself done as soon as that coroutine has started,
 * so the init step finishes before loading does; code that needs the data must watch dataLoaded
 * and dataInitialized or the two events.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Audio
{
    public class AudioDataLoader : SimpleAsyncInitable
    {
        public const string LOADING_TEXT = "Chargement des données sonores";

        public static event EmptyEvent AudioDataLoaded;
        public static event EmptyEvent AudioDataInitialized;

        public static bool dataLoaded { get; private set; }
        public static bool dataInitialized { get; private set; }

        public override string asyncInitFamily { get { return AudioAsyncInitFamiliesData.AUDIO_DATA; } }

        protected override string loadingText => LOADING_TEXT;

        public override IEnumerator AsyncInit()
        {
            yield return null;
            //Empty events
            AudioDataLoaded = null;
            AudioDataInitialized = null;

            StartCoroutine(LoadData());
            // This flag is set before LoadData completes, and the loading keeps running as a
            // coroutine on this component.
            asyncInitDone = true;
        }

        IEnumerator LoadData()
        {
            Debug.LogFormat("Loading audio data...");
            // Using unscaled time keeps the logged durations independent of Time.timeScale.
            float startTime = Time.unscaledTime;
            yield return null;

            //Load Addressables assets
            yield return AdvancedAudioClipResources.LoadAddressablesResources();

            dataLoaded = true;
            Debug.LogFormat("Loading audio resources done in {0} sec", Time.unscaledTime - startTime);

            // A subscriber that throws is only logged, so the initialization stage below still
            // runs.
            try
            {
                AudioDataLoaded?.Invoke();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }

            //Initialize
            yield return AdvancedAudioClipResources.InitializeAudioData();

            dataInitialized = true;

            try
            {
                AudioDataInitialized?.Invoke();
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }

            Debug.LogFormat("Loading audio data done in {0} sec", Time.unscaledTime - startTime);
        }
    }
}
