/*
 * Declares one async-init family, keyed by AUDIO_DATA and labeled in French as loading the sound
 * ambience.
 */
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Core.Unity.Audio
{
    public class AudioAsyncInitFamiliesData : AsyncInitFamiliesData
    {
        public const string AUDIO_DATA = "0016_AUDIO_DATA";
        
        public override AsyncInitFamilyData[] GetAsyncInitFamilies()
        {
            return new AsyncInitFamilyData[]
            {
                new AsyncInitFamilyData(AUDIO_DATA, 1, "Chargement de l'ambiance sonore")
            };
        }
    }
}
