/*
 * Holds the logged-in Odoo user's identity and session id and moves them between JSON forms: the
 * server's login reply, the saved session file, and back. The saved form carries a format number
 * so FromJSON can still read older files whose partner keys used camelCase, while the current
 * format uses snake_case keys and takes the session id from the saved cookies. Save writes the
 * file FromJSON reads, storing the cookies that the shared container in OdooRequests holds for the
 * client's base address.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Events;
using System.Net;
using System.Net.Http;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils.IO;

namespace ZALRAZO.Odoo
{
    public class OdooUser
    {
        /// <summary>
        /// Written by ToJSON and read back by FromJSON to choose between the old and the current
        /// key names.
        /// </summary>
        private const int __VERSION = 2;

        public bool isLogged { get; internal set; }
        public JSONNode serverError { get; private set; }
        public string name { get; private set; } = string.Empty;
        public string userName { get; private set; } = string.Empty;
        public string partnerDisplayName { get; private set; } = string.Empty;
        public string partnerID { get; private set; } = string.Empty;
        public string sessionID { get; private set; } = string.Empty;

        public void Clear()
        {
            isLogged = false;
            name = string.Empty;
            userName = string.Empty;
            partnerDisplayName = string.Empty;
            partnerID = string.Empty;
            sessionID = string.Empty;
        }

        public void ToJSON(JSONNode rootNode)
        {
            // The session id is not written here; it is recovered on load from the cookies node
            // that Save writes.
            rootNode["odooUser_version"].AsInt = __VERSION;

            // base
            rootNode["name"] = name;
            rootNode["userName"] = userName;
            rootNode["partner_display_name"] = partnerDisplayName;
            rootNode["partner_id"] = partnerID;
        }

        public void FromJSON(JSONNode rootNode, JSONNode errorNode = null)
        {
            // serverError is replaced on every call, even when rootNode is null.
            serverError = errorNode;
            if (rootNode != null)
            {
                // A file without a version reads as 0 and takes the camelCase branch below.
                int version = rootNode["odooUser_version"].GetInt(aDefault: 0);

                // base
                name = rootNode["name"];
                userName = rootNode["userName"];

                if (version < 2)
                {
                    partnerDisplayName = rootNode["partnerDisplayName"];
                    partnerID = rootNode["partnerID"];
                }
                else
                {
                    partnerDisplayName = rootNode["partner_display_name"];
                    partnerID = rootNode["partner_id"];
                    // Only format 2 restores the session id, from cookies.session_id; older files
                    // leave sessionID as it was.
                    sessionID = rootNode["cookies"].AsObject["session_id"];
                }

                // Only the display name gets an empty-string fallback when the stored value
                // converts to null.
                partnerDisplayName ??= string.Empty;
            }
        }

        /// <summary>
        /// The login reply uses snake_case partner keys and a top-level session_id; isLogged is not
        /// set here.
        /// </summary>
        internal void FromServerResponse(JSONNode serverResponse)
        {
            name = serverResponse["name"];
            userName = serverResponse["userName"];
            partnerDisplayName = serverResponse["partner_display_name"];
            partnerID = serverResponse["partner_id"];
            sessionID = serverResponse["session_id"];
        }

        internal async Task Save(HttpClient client, string login, string password)
        {
            JSONNode rootNode = new JSONClass();
            // Without a client the base address comes from OdooLinks; staging is always saved as
            // false.
            rootNode["baseAddress"].AsString = client == null ? OdooLinks.GetUrlBase() : client.BaseAddress.ToString();
            rootNode["staging"].AsBool = false;

            JSONNode cookiesNode = rootNode["cookies"].AsObject;
            if (client != null)
            {
                // Only cookies that the shared container holds for this client's base address are
                // saved; with no client the cookies node stays empty, so the next load finds no
                // session_id.
                System.Collections.Generic.IEnumerable<Cookie> cookies = OdooRequests.cookies.GetCookies(client.BaseAddress).Cast<Cookie>();
                foreach (Cookie cookie in cookies)
                {
                    cookiesNode[cookie.Name].AsString = cookie.Value;
                }
            }

            ToJSON(rootNode);
            rootNode["launcherOdooLogin"] = login;
            rootNode["launcherOdooPassword"] = password;

            // The file path goes through odooSessionFile, which may first move a file from the
            // older location.
            await System.IO.File.WriteAllTextAsync(OdooRequests.odooSessionFile, rootNode.ToString(JSONFormat.prettyPrint));
        }
    }
}
