using System.Collections;

namespace ZALRAZO.Core.Unity.AsyncInit
{
    /// <summary>
    /// Raised with the object that finished its async init.
    /// </summary>
    public delegate void AsyncInitDoneEvent(IAsyncInitable asyncInitable);

    // None of the inherited classes nor the interface is being instantiated
    // Can be ignore by the dll cleaner
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IAsyncInitable
    {
        event AsyncInitDoneEvent OnAsyncInitDone;

        /// <summary>
        /// Family key; see AsyncInitFamilies for the values in use.
        /// </summary>
        string asyncInitFamily { get; }

        bool asyncInitDone { get; }

        IEnumerator AsyncInit();

        void Awake();

        void OnDestroy();
    }

    // None of the inherited classes nor the interface is being instantiated
    // Can be ignore by the dll cleaner
    [System.Reflection.Obfuscation(Exclude = true)]
    public static class AsyncInitFamilies
    {
        public const string COPY_TRANSFORMS = "00003_COPY_TRANSFORMS";

        public const string AUDIO_CORE = "080_AUDIO_CORE";

        public const string AUDIO_COMPONENTS = "081_AUDIO_COMPONENTS";
        public const string MOUNTPOINTS = "110_MOUNTPOINTS";
    }
}
