/*
 * Declares the launcher's asynchronous initialisation families: seven identifier constants and the
 * list returned to the AsyncInitFamiliesData base. Each entry pairs an id with a loading label and
 * sets maxSynchronousInits to one.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Culture;

namespace ZALRAZO.Launcher
{
    public class LauncherAsyncInitFamiliesData : AsyncInitFamiliesData
    {
        /// <summary>
        /// Each entry below takes its id from these constants, so changing a value here changes the
        /// id of the matching entry.
        /// </summary>
        public   const  string  LAUNCHER_BASE_CORE    = "001_LAUNCHER_BASE_CORE";
        public   const  string  LAUNCHER_NEWS         = "020_LAUNCHER_NEWS";
        public   const  string  ODOO_LOGIN_UI         = "030_ODOO_LOGIN_UI";
        public   const  string  LAUNCHER_UI_APPS      = "035_LAUNCHER_UI_APPS";
        public   const  string  LAUNCHER_MAIN_UI      = "040_LAUNCHER_MAIN_UI";
        public   const  string  LAUNCHER_STATISTICS   = "070_LAUNCHER_STATISTICS";
        public   const  string  LAUNCHER_DARKMODE     = "100_LAUNCHER_DARKMODE";

        public override AsyncInitFamilyData[]	GetAsyncInitFamilies	()
        {
            // A new array is built on every call. Only the news label goes through
            // CultureManager.GetValue, with a key from LauncherCulture.GetLoadingLangKey("news")
            // and a French literal; the other labels are fixed French strings.
            return	new AsyncInitFamilyData[]
            {
                new  AsyncInitFamilyData  (LAUNCHER_BASE_CORE,    maxSynchronousInits:1,  "Chargement des paramètres"),
                new  AsyncInitFamilyData  (LAUNCHER_NEWS,         maxSynchronousInits:1,  CultureManager.GetValue(LauncherCulture.GetLoadingLangKey("news"), "Chargement des actualités")),
                new  AsyncInitFamilyData  (ODOO_LOGIN_UI,         maxSynchronousInits:1,  "Chargement des interfaces"),
                new  AsyncInitFamilyData  (LAUNCHER_UI_APPS,      maxSynchronousInits:1,  "Chargement des interfaces"),
                new  AsyncInitFamilyData  (LAUNCHER_MAIN_UI,      maxSynchronousInits:1,  "Chargement de l'interface principale"),
                new  AsyncInitFamilyData  (LAUNCHER_STATISTICS,  maxSynchronousInits:1,  "Chargement du module de statistiques"),
                new  AsyncInitFamilyData  (LAUNCHER_DARKMODE,    maxSynchronousInits:1,  "Chargement du thème sombre"),
            };
        }
    }
}
