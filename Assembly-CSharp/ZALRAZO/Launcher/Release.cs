/*
 * Describes one published build of a product for a target, parsed from JSON by FromJSON. It also
 * tracks an asynchronous check of its download link through downloadURLCheckPending and
 * DownloadURLCheckDone.
 */
using ZALRAZO.Unity;
using ZALRAZO.Core;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Launcher
{
    public class Release
    {
        private bool _downloadURLCheckPending = false;

        public event ObjectEvent DownloadURLCheckDone;
        public string fullVersion { get; private set; }
        public string version { get; internal set; }
        public string preRelease { get; private set; }
        public string build { get; private set; }
        public Target target { get; internal set; }
        public string downloadURL { get; private set; }
        /// <summary>
        /// DownloadURLCheckDone fires only on a change from true to false; setting false when the
        /// value is already false raises nothing.
        /// </summary>
        public bool downloadURLCheckPending
        {
            get
            {
                return _downloadURLCheckPending;
            }
            set
            {
                if (value != _downloadURLCheckPending)
                {
                    _downloadURLCheckPending = value;

                    if (!value)
                    {
                        this.DownloadURLCheckDone?.Invoke(this);
                    }
                }
            }
        }
        public bool downloadURLReachable { get; set; }
        public string lastDate { get; private set; }

        /// <summary>
        /// A release built without JSON gets the placeholder version "0.0.0" and an empty, non-null
        /// URL.
        /// </summary>
        public Release()
        {
            version = "0.0.0";
            downloadURL = string.Empty;
        }

        public static Release FromJSON(JSONNode rootNode)
        {
            var r = new Release();

            var versionNode = rootNode["version"].AsObject;
            r.fullVersion = versionNode["string"];
            // Builds a plain major.minor.patch string, so 2, 1 and 7 give "2.1.7"; the build label
            // is left out, and fullVersion keeps the raw string.
            r.version = $"{versionNode["major"].AsInt}.{versionNode["minor"].AsInt}.{versionNode["patch"].AsInt}";
            r.build = versionNode["build"];

            // The build label is also read as a target name, ignoring case; any label that is not
            // a Target name falls back to Target.Resources.
            if (System.Enum.TryParse(r.build, true, out Target t))
            {
                r.target = t;
            }
            else
            {
                r.target = Target.Resources;
            }

            r.lastDate = rootNode["date"];
            r.downloadURL = rootNode["url"];

            return r;
        }
    }
}
