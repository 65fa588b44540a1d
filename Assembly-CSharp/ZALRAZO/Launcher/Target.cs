/*
 * Declares launcher-wide types: a bit-flag set of run targets, an application list filter, event
 * delegate signatures and the string keys of statistics messages.
 */
using System;
using Object = UnityEngine.Object;

namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Each named target is a single bit of a byte, so targets combine with | and are tested with
    /// &amp;. For example, Rift | Vive is 6.
    /// </summary>
    [System.Flags]
    public enum Target : byte
    {
        Unknown = 0,
        Classic = 1,
        Rift = 2,
        Vive = 4,
        OpenXR = 8,
        Cave = 16,
        Resources = 32,
        Autonomous = 64,
        Quest = 128,
        /// <summary>
        /// All sets all eight bits and so matches every named target, while Unknown (0) matches
        /// none.
        /// </summary>
        All = 255
    }

    public delegate bool ChangeTargetEvent(Target target);

    public enum ApplicationState
    {
        All,
        MyFavorites
    }

    public delegate void ChangeApplicationsStateEvent(ApplicationState applicationState);
    public delegate void ApplicationInstallationEvent(ApplicationEntryBase applicationCustomDataEntry, Target target);
    public delegate void ApplicationCustomDataEvent(ApplicationCustomData.Entry applicationCustomDataEntry);
}

namespace ZALRAZO.Launcher.Statistics
{
    /// <summary>
    /// String keys that name statistics messages, so senders and receivers must use the same
    /// constant.
    /// </summary>
    public static class StatisticsMessages
    {
        public const string SET_CACHE_FOLDER = "set_cache_folder";
        public const string SEND_TO_SERVER = "send_to_server";
        public const string SAVE_DATA = "save_data";
        public const string START_SESSION = "start_session";
        public const string EXIT = "exit";
        public const string REQUEST_LAST_LAUNCH_DATE = "request_last_launch_date";
        public const string LOG_LAUNCH = "log_launch";
        public const string LOG_CURRENT_INSTALL_FOLDER = "log_current_install_folder";
        public const string LOG_INSTALL = "log_install";
        public const string GET_INSTALL_FOLDERS = "get_install_folders";
        public const string APP_INSTALLED = "app_installed";
        public const string APP_UNINSTALLED = "app_uninstalled";
        public const string OPTIONS_CHANGED = "options_changed";
        public const string APP_STARTED = "app_started";
        public const string APP_EXITED = "app_exited";
        public const string RESOURCE_STARTED = "resource_started";
        public const string RESOURCE_EXITED = "resource_exited";
        /// <summary>
        /// nameof yields "FAVORITE_STATE_CHANGED", so unlike the other keys this value is upper
        /// case, and receivers must match it exactly.
        /// </summary>
        public const string FAVORITE_STATE_CHANGED = nameof(FAVORITE_STATE_CHANGED);
        public const string LOAD_FAVORITES = "load_favorites";
    }
}
