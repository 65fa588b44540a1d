using System.Runtime.CompilerServices;

namespace ZALRAZO.Launcher.Statistics
{
    /// <summary>
    /// Message names sent to the statistics manager; the string values are the protocol, so
    /// renaming a value breaks matching.
    /// </summary>
    public static class StatisticsMessages
    {
        /// <summary>
        /// Set the folder to cache XML data.
        /// UIStatsManager will do nothing if this method is not called.
        /// </summary>
        public const string SET_CACHE_FOLDER = "set_cache_folder";
        /// <summary>
        /// Send statistics XML data to the central DB server.
        /// Optional: Server URL field can optionally be supplied as arg[0]. if no set, the default one from GU shall be used.
        /// Optional: XML data file path can optionally be supplied as arg[1]. if no set, the default file from GU shall be used.
        /// 
        /// If no data file path are supplied, after sending XML data to the DB server,
        /// this action will clear the current XML node, and delete the XML data file on the disk.
        /// But if file path are supplied, this will not happen. This can be used for testing purpose.
        /// </summary>
        public const string SEND_TO_SERVER = "send_to_server";
        /// <summary>
        /// Save statistics XML data to cache folder.
        /// </summary>
        public const string SAVE_DATA = "save_data";
        /// <summary>
        /// Start a new statistics session.
        /// Each session will have 3 nodes:
        ///     node AppInfo   : Contains info about H3D version, paths and machine.
        ///     node Last_Launch : contains info about Last launched resource.
        ///     node Session   : gathers all events during all launches since last startup (each launch ist stored in its own  session node)
        /// 
        /// If nodes with same names exist, the pervious ones will be deleted before creating new ones.
        /// </summary>
        public const string START_SESSION = "start_session";
        /// <summary>
        /// Exit the statistics manager.
        /// All statistics data is automatically deleted from the manager, and also in the cache folder.
        /// So please do not use this unless it is absolutely needed.
        /// normal quit shall use 'kill_service' message.
        /// </summary>
        public const string EXIT = "exit";
        /// <summary>
        /// Request last launch date and time.
        /// Result can be accessed by this.LastLaunchDate or arg[0] inside callback
        /// 
        /// N.B : StatisticManager.cs has all the constants for function names and properties, 
        /// so if we ine need of a function, add its constant to the file and mark it as 'fixed'.
        /// </summary>
        public const string REQUEST_LAST_LAUNCH_DATE = "request_last_launch_date";
        /// <summary>
        /// Log every launch.
        /// Called by DataLogger. Internal use.
        /// </summary>
        public const string LOG_LAUNCH = "log_launch";
        /// <summary>
        /// Log the path to where application is currently running from.
        /// Called by DataLogger. Internal use.
        /// </summary>
        public const string LOG_CURRENT_INSTALL_FOLDER = "log_current_install_folder";
        /// <summary>
        /// Log all folders that zomething was installed to.
        /// Called by DataLogger. Internal use.
        /// </summary>
        public const string LOG_INSTALL = "log_install";
        /// <summary>
        /// Return result of LOG_INSTALL for this target or all target
        /// </summary>
        public const string GET_INSTALL_FOLDERS = "get_install_folders";
        /// <summary>
        /// Log every install event.
        /// Called by ZilchInstaller Applicance. Internal use.
        /// </summary>
        public const string APP_INSTALLED = "app_installed";
        /// <summary>
        /// Log every uninstall event.
        /// Called by ZilchInstaller Applicance. Internal use.
        /// </summary>
        public const string APP_UNINSTALLED = "app_uninstalled";
        /// <summary>
        /// Log changed options.
        /// Called by Statistics. Internal use.
        /// </summary>
        public const string OPTIONS_CHANGED = "options_changed";    /* fixed, it is needed in resource_exited */
        /// <summary>
        /// Log app started.
        /// Called by ZilchLauncher Applicance. Internal use.
        /// </summary>
        public const string APP_STARTED = "app_started"; /* fixed, it is needed in resource_exited */
        /// <summary>
        /// Log app exited.
        /// Called by Applicance. Internal use.
        /// </summary>
        public const string APP_EXITED = "app_exited";
        /// <summary>
        /// Log started resource.
        /// Called by ResourceBackEnd Applicance. Internal use.
        /// </summary>
        public const string RESOURCE_STARTED = "resource_started";  /* fixed, it is needed in resource_exited */
        /// <summary>
        /// Log exit of a started resource.
        /// Called by ResourceBackEnd Applicance. Internal use.
        /// </summary>
        public const string RESOURCE_EXITED = "resource_exited";
        /// <summary>
        /// Announce changed state of favorites for a resource (0: removed from favorites, 1: added to favorites)
        /// Called by ?. Internal use.
        /// </summary>
        public const string FAVORITE_STATE_CHANGED = "FAVORITE_STATE_CHANGED";
        /// <summary>
        /// Announce a requirement to load favorites, that should be delivered afterwards
        /// Called by ?. Internal use.
        /// </summary>
        public const string LOAD_FAVORITES = "load_favorites";
    }
}
