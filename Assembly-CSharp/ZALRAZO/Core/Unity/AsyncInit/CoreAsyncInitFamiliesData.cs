/*
 * Supplies the core async init families as a new array on each call, each built from a name
 * constant, a number and an optional label; the name constants are also used by other initables as
 * their family.
 */
namespace ZALRAZO.Core.Unity.AsyncInit
{
    public class CoreAsyncInitFamiliesData : AsyncInitFamiliesData
    {
        public const string EVENT_LINK = "00002_EVENT_LINK";
        public const string INIT_LOADING = "000_INIT_LOADING";
        public const string FINISH_FIRST_PASS = "Z_FINISH";
        public const string SCENE_CONFIG = "150_SCENE_CONFIG";

        public override AsyncInitFamilyData[] GetAsyncInitFamilies()
        {
            // A new array is built on every call, so a caller that edits the result doesn't change
            // what later callers get.
            return new AsyncInitFamilyData[] { 
                new AsyncInitFamilyData(FINISH_FIRST_PASS, 1, null), 
                new AsyncInitFamilyData(EVENT_LINK, 20, "Initialisation des événements"),
                new AsyncInitFamilyData(SCENE_CONFIG, 1, "Configuration de la scène"),
            };
        }
    }
}
