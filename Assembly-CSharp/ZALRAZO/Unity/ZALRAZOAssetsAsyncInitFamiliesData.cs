/*
 * Declares the string IDs of the async-init families and lists each with an integer and a display
 * label. The numeric prefixes of the IDs compare in the same order as the array under ordinal
 * string comparison.
 */
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity
{
    public class ZALRAZOAssetsAsyncInitFamiliesData : AsyncInitFamiliesData
    {
        public const string CORE = "001_CORE";
        public const string UI_WINDOW = "002_UI_WINDOW";
        public const string UI_01 = "0031_UI";
        public const string UI_02 = "0032_UI";
        public const string UI_SCREENS = "0039_UI_SCREENS";
        public const string GENERAL_MANAGERS = "100_GENERAL_MANAGERS";
        public const string GENERAL_BEHAVIOURS = "105_GENERAL_BEHAVIOURS";
        public const string GENERAL_UIS = "106_GENERAL_UIS";
        /// <summary>
        /// This is the family AutoSetNameFromText uses to remove itself once initialization has
        /// run.
        /// </summary>
        public const string GENERAL_CLEANUP = "109_GENERAL_CLEANUP";


        /// <summary>
        /// A new array is built on each call, so callers may modify it without affecting later
        /// calls.
        /// </summary>
        public override AsyncInitFamilyData[] GetAsyncInitFamilies()
        {
            return new AsyncInitFamilyData[] {
                new(CORE, 1, "Chargement de l'utilisateur"),
                new(UI_WINDOW, 5, "Chargement des interfaces utilisateur"),
                new(UI_01, 10, "Chargement des interfaces utilisateur"),
                new(UI_02, 10, "Chargement des interfaces utilisateur"),
                new(UI_SCREENS, 5, "Chargement des interfaces utilisateur"),
                new(GENERAL_MANAGERS, 1, "Chargement des managers"),
                new(GENERAL_BEHAVIOURS, 10, "Chargement des autres composants"),
                new(GENERAL_UIS, 10, "Chargement des autres interfaces"),
                new(GENERAL_CLEANUP, 20, "Nettoyage"),
            };
        }
    }
}
