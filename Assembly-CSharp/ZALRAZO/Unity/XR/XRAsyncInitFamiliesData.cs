/*
 * Declares the async-initialization family ids for the XR user and for general scene objects, and
 * registers them through GetAsyncInitFamilies. Each id is a string constant with a numeric prefix.
 * Components choose the family they belong to by returning one of these ids. UserHUD does this
 * from asyncInitFamily, although it uses another family class's constant.
 */
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.XR
{
    public class XRAsyncInitFamiliesData : AsyncInitFamiliesData
    {
        // User
        public const string PLAYER = "001_XR_PLAYER";

        public const string CORE = "0012_XR_CORE";
        public const string AVATAR = "002_XR_AVATAR";
        public const string DEVICES = "004_XR_DEVICES";
        public const string COMPONENTS = "005_XR_COMPONENTS";
        public const string REPLAY = "006_XR_REPLAY";
        public const string UI = "007_XR_REPLAY";

        // General
        public const string GENERAL_DEVICES = "101_GENERAL_DEVICES";
        public const string GENERAL_TARGETS = "102_GENERAL_TARGETS";
        public const string GENERAL_CONTAINERS = "103_GENERAL_CONTAINERS";
        public const string GENERAL_CONTAINER_ITEMS = "104_01_GENERAL_CONTAINER_ITEMS";
        public const string GENERAL_AVATAR_CLOTHES = "104_02_GENERAL_AVATAR_CLOTHES";
        public const string GENERAL_EQUIPMENT_ITEMS = "104_03_GENERAL_EQUIPMENT_ITEMS";
        public const string GENERAL_EQUIPMENT_FINALIZE = "104_04_GENERAL_EQUIPMENT_FINALIZE";

        public const string GENERAL_INTERACTIVE_CANVAS = "105_GENERAL_INTERACTIVE_CANVAS";

        /// <summary>
        /// Builds a new array on each call. Each entry pairs a family id with a number and a
        /// loading message in French, in the order listed.
        /// </summary>
        public override AsyncInitFamilyData[] GetAsyncInitFamilies()
        {
            return new AsyncInitFamilyData[] {
                new AsyncInitFamilyData(PLAYER, 1, "Chargement de l'utilisateur"),
                new AsyncInitFamilyData(CORE, 1, "Chargement de l'utilisateur"),
                new AsyncInitFamilyData(AVATAR, 3, "Chargement de l'avatar de l'utilisateur"),
                new AsyncInitFamilyData(DEVICES, 5, "Chargement des outils utilisateur"),
                new AsyncInitFamilyData(COMPONENTS, 5, "Chargement des composants utilisateur"),
                new AsyncInitFamilyData(REPLAY, 20, "Chargement du replay"),
                new AsyncInitFamilyData(UI, 20, "Chargement des composants d'interfaces"),

                new AsyncInitFamilyData(GENERAL_DEVICES, 5, "Chargement des outils"),
                new AsyncInitFamilyData(GENERAL_TARGETS, 10, "Chargement des interactions"),
                new AsyncInitFamilyData(GENERAL_CONTAINERS, 20, "Chargement des conteneurs"),
                new AsyncInitFamilyData(GENERAL_CONTAINER_ITEMS, 30, "Chargement des objets stockables"),
                new AsyncInitFamilyData(GENERAL_INTERACTIVE_CANVAS, 10, "Chargement des canvas"),
                };
        }
    }
}
