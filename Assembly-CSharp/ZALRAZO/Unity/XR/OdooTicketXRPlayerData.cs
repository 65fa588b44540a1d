/*
 * Builds diagnostic text for a support ticket by appending HTML table rows that describe the
 * running XR application. The rows cover the folders and settings in XREnvironment.loadedSettings,
 * the reference, the executable and manifest paths, and the version. It then finds an application
 * manifest, either for the active user or from the manifest folder, and adds that manifest's
 * version and name. When an active user exists, it also adds the user's name and class details.
 * Every row passes the accumulated string back through AppendHTMLTableRow.
 */
namespace ZALRAZO.Unity.XR {
    using System.IO;
    using static ZALRAZO.Odoo.OdooTicket;
    using ZALRAZO.Core.Utils.IO;

    public static class OdooTicketXRPlayerData {
        /// <summary>
        /// Each AppendHTMLTableRow call takes the text so far and returns it extended, so rows come
        /// out in call order and only the returned string carries them.
        /// </summary>
        public static string AppendApplicationData(string appInfo) {
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "applicationdataFolder", XREnvironment.loadedSettings.applicationDataFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "applicationsRootInstallFolder", XREnvironment.loadedSettings.applicationsRootInstallFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "zalrazoRootFolder", XREnvironment.loadedSettings.zalrazoRootFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "downloadsFolder", XREnvironment.loadedSettings.downloadsFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "eSpaceZALRAZOInstallFolder", XREnvironment.loadedSettings.eSpaceZALRAZOInstallFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "headsetType", XREnvironment.loadedSettings.headsetType.ToString());
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "pythonExe", XREnvironment.loadedSettings.pythonExe);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "toolsDataFolder", XREnvironment.loadedSettings.toolsDataFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "usersRootFolder", XREnvironment.loadedSettings.usersRootFolder);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "reference", XREnvironment.applicationReference);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "exe path", XREnvironment.appExePath);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "manifest path", XREnvironment.manifestPath);
            appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "version", XREnvironment.version);
            
            //Access manifest
            Manifest.Data manifest = null;
            //User manifest
            UserManifest.Data userManifest = null;
            //Class manifest
            ClassManifest.Data classManifest = null;
            
            // With an active user, the user and class rows use that UserBase's in-memory manifest
            // data.
            if (NotifyManager.isActiveUserAssigned) {
                userManifest = (NotifyManager.instance.activeUser as UserBase).manifestData;
                classManifest = (NotifyManager.instance.activeUser as UserBase).classManifestData;
                //Manifest must be taken from the last time written in the file to have updated data
                manifest = new Manifest.Data();
                manifest.Load(XREnvironment.manifestFile);
            }
            else if (Directory.Exists(XREnvironment.manifestPath)) {
                //Use any usable manifest in the manifest folder
                var manifestFiles = Directory.GetFiles(XREnvironment.manifestPath);
                foreach (var file in manifestFiles) {
					if (PathEx.GetExtension(file).Equals(".json", System.StringComparison.OrdinalIgnoreCase)) {
                        manifest = new Manifest.Data();
                        if (manifest.Load(file)) {
                            break;
                        } else {
                            manifest = null;
                        }
                    }
                }
            }
            //Fill the data if something has been loaded
            if (manifest != null) {
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "application version", manifest.applicationVersion);
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "application name", manifest.applicationName);
            }
            // userManifest and classManifest are set only in the active-user branch, so these rows
            // never appear when the folder scan was used.
            if (userManifest != null) {
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "user first name", userManifest.firstname);
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "user last name", userManifest.lastname);
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "user manifest path", userManifest.manifestFile);
            }
            if (classManifest != null) {
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "class", classManifest.formattedClass);
                appInfo = OdooTicketData.AppendHTMLTableRow(appInfo, "class manifest path", classManifest.manifestFile);
            }
            return appInfo;
        }
    }
}
