using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ZALRAZO.Core;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Odoo.License;

namespace ZALRAZO.Odoo
{
    /// <summary>
    /// Odoo sign-in over JSON-RPC: login, session kept in session.json (cookies and encrypted credentials), logout.
    /// </summary>
    public static class OdooLogin
    {
        /// <summary>
        /// Pass phrases for Encrypter. Credentials already saved in session.json were encrypted
        /// under these, so changing either stops them from decrypting.
        /// </summary>
        private const string __PASS_PHRASE_LOGIN = "odooLoginCredentials";
        private const string __PASS_PHRASE_PASS = "odooPasswordCredentials";

        public static event JSONEvent OnJSONResponseError;

        /// <summary>
        /// Both values stay null when there is no session file. Otherwise they are the stored
        /// strings, still encrypted, and empty when login was not remembered.
        /// </summary>
        public static async Task<Tuple<string, string>> TryGetSavedCredentials()
        {
            string login = null, password = null;
            if (File.Exists(OdooRequests.odooSessionFile))
            {
                JSONNode root = JSON.Parse(await File.ReadAllTextAsync(OdooRequests.odooSessionFile));
                login = root["launcherOdooLogin"];
                password = root["launcherOdooPassword"];
            }
            return new Tuple<string, string>(login, password);
        }

        public static string DecryptLogin(string login) => Encrypter.Decrypt(login, __PASS_PHRASE_LOGIN);

        public static string DecryptPassword(string password) => Encrypter.Decrypt(password, __PASS_PHRASE_PASS);

        /// <summary>
        /// Returns the server's answer (null when it can't be reached) and the user, logged only when the answer has no error.
        /// </summary>
        public static async Task<(JSONNode, OdooUser)> Login(HttpClient client, string login, string password, bool rememberLogin, StringEvent stepEvent)
        {
            JSONNode json_params = new JSONClass();
            json_params["db"] = OdooRequests.DEFAULT_DATABASE;
            json_params["login"] = login;
            json_params["password"] = password;
            JSONNode answer = await Post(client, OdooLinks.authenticateURL, json_params, stepEvent);
            OdooUser user = null;
            if (answer != null)
            {
                // An absent or empty "error" object counts as a successful login.
                JSONNode error = answer["error"].AsObject;
                if (error == null || error.count <= 0)
                {
                    user = new OdooUser();
                    user.FromServerResponse(answer["result"]);
                    user.isLogged = true;
                    // Without rememberLogin, empty strings are stored, so TryGetSavedCredentials
                    // later returns empty strings rather than null.
                    await user.Save(client, rememberLogin ? Encrypter.Encrypt(login, __PASS_PHRASE_LOGIN) : string.Empty, rememberLogin ? Encrypter.Encrypt(password, __PASS_PHRASE_PASS) : string.Empty);
                }
                else
                {
                    OnJSONResponseError?.Invoke(error);
                }
            }
            return (answer, user);
        }

        /// <summary>
        /// Restores the saved cookies and asks the server whether the session still holds. Null when no session was saved.
        /// </summary>
        public static async Task<OdooUser> TryLoadOdooSession()
        {
            if (!File.Exists(OdooRequests.odooSessionFile))
                return null;
            JSONNode root = JSON.Parse(await File.ReadAllTextAsync(OdooRequests.odooSessionFile));
            // The saved "staging" flag picks the server. Through GetHttpClient it also switches
            // OdooLinks for the whole process.
            HttpClient client = OdooRequests.GetHttpClient(OdooRequests.TIMEOUT, OdooRequests.DEFAULT_DATABASE, root["staging"].AsBool);
            JSONClass cookies = root["cookies"].AsObject;
            for (int i = 0; i < cookies.count; i++)
            {
                // Cookies go into the shared container, so every client built from defaultHandler
                // sends them, the session cookie included.
                OdooRequests.cookies.Add(client.BaseAddress, new Cookie(cookies.Key(cookies[i]), cookies[i].value));
            }
            OdooUser user = new OdooUser();
            JSONNode answer = await Post(client, OdooLinks.sessionInfoURL, null, null);
            JSONNode error = answer?["error"].AsObject;
            if (answer != null && (error == null || error.count <= 0))
            {
                user.FromServerResponse(answer["result"]);
                user.isLogged = true;
            }
            else
            {
                // On an error or no answer, the user is rebuilt from the file with isLogged left
                // false. serverError holds the error, or null when the server could not be
                // reached.
                user.FromJSON(root, error);
            }
            return user;
        }

        /// <summary>
        /// Asks the server to mail a temporary password; its message goes to stepEvent.
        /// </summary>
        public static async Task SendMagicCode(HttpClient client, string email, StringEvent stepEvent)
        {
            JSONNode json_params = new JSONClass();
            json_params["basic"].AsBool = true;
            json_params["email"] = email;
            JSONNode answer = await Post(client, OdooLinks.magicCodeURL, json_params, stepEvent);
            JSONNode error = answer?["error"].AsObject;
            // When the server can't be reached, the event receives a null error.
            if (answer == null || (error != null && error.count > 0))
                OnJSONResponseError?.Invoke(error);
            else
                stepEvent?.Invoke(answer["result"]);
        }

        /// <summary>
        /// Deactivates the licences of this machine, closes the server session and deletes the session file.
        /// </summary>
        public static async Task Logout(HttpClient client, StringEvent stepEvent)
        {
            // Order: licences first, then the server session, then the file. Deactivation runs
            // with this client before its session is destroyed.
            await LicensesActivation.DeactivateAllLicenses(client, stepEvent);
            LicensesActivation.ClearLicenseStates();
            await Post(client, OdooLinks.logoutURL, null, stepEvent);
            DeleteSessionFile();
        }

        public static void DeleteSessionFile()
        {
            if (File.Exists(OdooRequests.odooSessionFile))
                File.Delete(OdooRequests.odooSessionFile);
        }

        /// <summary>
        /// Rewrites the session file for a user without its cookies, keeping the saved credentials.
        /// </summary>
        public static async Task FlushSavedSession(OdooUser user)
        {
            // The client is null, so no cookies are written and the base address comes from
            // OdooLinks.
            Tuple<string, string> saved = await TryGetSavedCredentials();
            await user.Save(null, saved.Item1, saved.Item2);
        }

        /// <summary>
        /// Any exception, including a non-success status from EnsureSuccessStatusCode or a timeout,
        /// yields null. Callers read null as "server unreachable".
        /// </summary>
        private static async Task<JSONNode> Post(HttpClient client, string url, JSONNode json_params, StringEvent stepEvent)
        {
            try
            {
                stepEvent?.Invoke("Envoi de la requête...");
                HttpResponseMessage response = await OdooRequests.PostAsync(client, url, json_params);
                stepEvent?.Invoke("Lecture de la réponse du serveur...");
                return JSON.Parse(await response.Content.ReadAsStringAsync());
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
