/*
 * Builds HttpClients for the Odoo server and posts JSON-RPC 2.0 requests through them. Every
 * client made from defaultHandler shares one static CookieContainer, so a session cookie set by
 * one response is sent by later clients, and OdooUser reads those same cookies when saving a
 * session. odooSessionFile resolves where that session is stored, moving a file from an older
 * location when the new one is missing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ZALRAZO.Core;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;


namespace ZALRAZO.Odoo
{
    public static class OdooRequests
    {
        public const int TIMEOUT = 45;
        public const string DEFAULT_DATABASE = "zalrazo";

        private const string __JSON_MEDIA_TYPE = "application/json";

        internal static CookieContainer cookies;

        public static event EmptyStringEvent OnGetCacheFolder;

        public static string odooSessionFile
        {
            get
            {
                // With several subscribers the multicast delegate returns the value of the last
                // handler; with none, the all-users root path is used.
                string cacheFolder = OnGetCacheFolder != null ? OnGetCacheFolder?.Invoke() : PathEx.allUsersRootPath;
                string sessionFile = PathEx.CombinePaths(new string[] { cacheFolder, "session.json" });
                if (!File.Exists(sessionFile))
                {
                    try
                    {
                        // The older location is a file named after the product directly under the
                        // user's ApplicationData folder, moved into the cache folder as
                        // session.json.
                        string oldSessionFile = PathEx.CombineAndNormalize(new string[] { Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZALRAZO" });
                        if (File.Exists(oldSessionFile))
                        {
                            if (!Directory.Exists(cacheFolder))
                                Directory.CreateDirectory(cacheFolder);
                            File.Move(oldSessionFile, sessionFile);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Any error during that move is ignored and the new path is returned regardless.
                return sessionFile;
            }
        }

        public static HttpClientHandler defaultHandler
        {
            get
            {
                // The container is created once and kept, so each handler built later shares its
                // cookies.
                if(cookies == null) cookies = new CookieContainer();
                // A new handler is built on each access, so proxy settings are read again for
                // every client created.
                return new HttpClientHandler()
                {
                    CookieContainer = cookies,
                    Proxy = ZALRAZO.Core.Utils.Network.Network.proxy,
                    Credentials = Proxy.credentials,
                    UseDefaultCredentials = Proxy.proxyData.useDefaultCredentials,
                };
            }
        }

        /// <summary>
        /// timeout is in seconds, for example TIMEOUT gives 45 s; a null handler falls back to
        /// defaultHandler and its shared cookies.
        /// </summary>
        public static HttpClient GetHttpClient(int timeout, string database = null, bool staging = false, HttpClientHandler handler = null)
        {
            if(handler == null)
                handler = defaultHandler;
                
            // This sets a static flag on OdooLinks, so it affects every later URL lookup, and it
            // must come before GetUrlBase so the base address matches.
            OdooLinks.staging = staging;

            HttpClient client = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromSeconds(timeout),
                BaseAddress = new Uri(OdooLinks.GetUrlBase()),
            };

            // The database header is sent only when a database name is given.
            if (!string.IsNullOrEmpty(database))
                client.DefaultRequestHeaders.Add("X_ODOO_DB", database);

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(__JSON_MEDIA_TYPE));

            client.DefaultRequestHeaders.AcceptLanguage.Clear();
            // French is listed before English, both without quality values.
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("fr-FR"));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-US"));

            client.DefaultRequestHeaders.Add("api-key", "<API_KEY>");

            return client;
        }

        private static StringContent PrepareContent(JSONNode json_params = null)
        {
            // Null params become an empty object so the body always has a "params" member.
            if (json_params == null)
                json_params = new JSONClass();

            JSONClass postData = new JSONClass();
            // Produces a body of the form {"jsonrpc":"2.0","params":...} sent as UTF-8
            // application/json.
            postData["jsonrpc"] = "2.0";
            postData["params"] = json_params;

            return new StringContent(postData.ToString((JSONFormat)null), Encoding.UTF8, __JSON_MEDIA_TYPE);
        }

        public static async Task<HttpResponseMessage> PostAsync(HttpClient client, string endpoint, JSONNode json_params = null)
        {
            HttpContent hc = PrepareContent(json_params);

            HttpResponseMessage response = await client.PostAsync(endpoint, hc);
            // A non-2xx status throws HttpRequestException here, so callers only receive
            // successful responses; a JSON-RPC error carried in a 200 body still returns normally.
            response.EnsureSuccessStatusCode();

            return response;
        }
    }
}
