/*
 * Loads partner metadata for the launcher. An index JSON lists partners, each with a URL, and
 * every partner file's data array becomes PartnerDataEntry objects stored in entries under
 * "{partnerName}_{key}". Awake sets the static instance. The static helpers read instance.entries
 * with the partner chosen in LauncherOptionsSettings, so they depend on Awake and AsyncInit having
 * run. The coroutine waits on the shared _downloadDone flag, which the completion callbacks set.
 * LoadCurrentPartnerLogo turns the partner's mainLogo URL into loadedPartnerSprite, falling back
 * to the default sprite.
 */
using System.Threading.Tasks;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.Network;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using System.Net;

namespace ZALRAZO.Launcher
{
    public class PartnershipManager : CoreMonoBehaviour
    {
        /// <summary>
        /// The values match the integer "type" in partner JSON, which FromJson casts directly.
        /// </summary>
        public enum DataType
        {
            text = 0,
            url,
            sprite
        }
        
        public class PartnerDataEntry
        {
            public string partnerName;
            public string key;
            public DataType type;
            public string value;

            /// <summary>
            /// Builds one entry from an object of a partner's data array, stamped with that
            /// partner's name.
            /// </summary>
            public static PartnerDataEntry FromJson(string partnerName,JSONNode dataNode)
            {
                return new PartnerDataEntry()
                {
                    partnerName = partnerName,
                    key = dataNode["key"],
                    value = dataNode["value"],
                    type = (DataType)dataNode["type"].AsInt
                };
            }
        }

        [SerializeField]
        private Sprite _defaultZalrazoSprite = null;

        /// <summary>
        /// Reset to false before each download and set to true by the completion callbacks. Every
        /// download in this class shares it.
        /// </summary>
        private bool _downloadDone = false;
        
        /// <summary>
        /// Keys are "{partnerName}_{key}". When a key repeats, the first entry is kept.
        /// </summary>
        public Dictionary<string,PartnerDataEntry> entries { get; private set; } = new Dictionary<string, PartnerDataEntry>();

        public static PartnershipManager instance { get; private set; }

        public static Sprite loadedPartnerSprite { get; private set; }

        void Awake()
        {
            instance = this;
        }

        public IEnumerator AsyncInit()
        {
            // Starts from the default sprite, so it has a value even if no logo is ever loaded.
            loadedPartnerSprite = _defaultZalrazoSprite;
            NotifyManager.SendMessage(this, "UPDATE_LOADING_TEXT", new object[] { "Récupération des méta-données des distributeurs" });
            // The index is downloaded only when the support server is reachable and the internet
            // check is not skipped; otherwise a previously saved file is used if present.
            if (LauncherStatic.isZALRAZOSupportReachable && !LauncherStatic.skipInternetCheckWhenLoading)
            {
                _downloadDone = false;
                Network.GetFileTask(new Network.URLData(LauncherPaths.partnerDataJSON_URL), LauncherStatic.partnershipFile, DownloadCompleted);

                // DownloadCompleted ignores the status code, so a failed download still resumes
                // here and the code reads whatever file exists.
                yield return new WaitUntil(() => _downloadDone);
            }
            else
            {
                yield return null;
            }
            if (File.Exists(LauncherStatic.partnershipFile))
            {
                String data = File.ReadAllText(LauncherStatic.partnershipFile);
                yield return null;
                if (!string.IsNullOrEmpty(data))
                {
                    JSONNode rootObj = JSON.Parse(data);
                    JSONNode partners = rootObj["partners"].AsArray;
                    for (int i = 0; i < partners.count; i++)
                    {
                        _downloadDone = false;
                        JSONNode partner = partners[i].AsObject;
                        String partnerName = partner["name"];
                        String url = partner["url"];
                        // Each partner file is cached in cacheFolder under the file name of its
                        // URL, and is downloaded again only when globalInternetState is true.
                        String savedRemoteFile = PathEx.CombineAndNormalize(LauncherStatic.cacheFolder, Path.GetFileName(url));
                        if (LauncherStatic.globalInternetState)
                        {
                            Network.GetFileTask(new Network.URLData(url), savedRemoteFile, DownloadCompleted);

                            yield return new WaitUntil(() => _downloadDone);
                        }

                        // An error in one partner file is logged, and the loop continues with the
                        // next partner.
                        try
                        {
                            if (File.Exists(savedRemoteFile))
                            {
                                data = File.ReadAllText(savedRemoteFile);
                                if (!string.IsNullOrEmpty(data))
                                {
                                    rootObj = JSON.Parse(data);
                                    JSONNode dataNode = rootObj["data"].AsArray;
                                    for (int j = 0; j < dataNode.count; j++)
                                    {
                                        PartnerDataEntry newEntry = PartnerDataEntry.FromJson(partnerName, dataNode[j].AsObject);
                                        String key = $"{partnerName}_{newEntry.key}";
                                        if(!entries.ContainsKey(key))
                                        {
                                            entries.Add(key, newEntry);
                                        }
                                    }
                                }
                                else
                                {
                                    UnityEngine.Debug.LogErrorFormat("The file {0} is empty",savedRemoteFile);
                                }
                            }
                            else
                            {
                                UnityEngine.Debug.LogErrorFormat("Unable to find {0}", savedRemoteFile);
                            }
                        }
                        catch (Exception ex)
                        {
                            UnityEngine.Debug.LogException(ex);
                        }
                        yield return null;
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("The partner data file is empty");
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Unable to find partner data");
            }
        }

        private void DownloadCompleted(HttpStatusCode httpStatusCode)
        {
            _downloadDone = true;
        }

        /// <summary>
        /// Returns true only when a partner is set and every key exists for it; no partner or an
        /// empty key list gives false. Example: partner "P" with keys "mainLogo" and "site" checks
        /// "P_mainLogo", then "P_site", and stops at the first missing one.
        /// </summary>
        public static bool ContainsElements(params string[] keys)
        {
            string partner = LauncherOptionsSettings.partner;
            bool result = false;
            if (!string.IsNullOrEmpty(partner) && instance.entries != null)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    string key = $"{partner}_{keys[i]}";
                    result = instance.entries.ContainsKey(key);
                    if(!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the stored value for the current partner, or an empty string when none is
        /// stored. An unset partner looks up "_" followed by the key.
        /// </summary>
        public static string GetTextData(string key)
        {
            string partner = LauncherOptionsSettings.partner;
            string id = $"{partner}_{key}";
            string result = string.Empty;
            if (instance.entries != null && instance.entries.ContainsKey(id))
            {
                result = instance.entries[id].value;
            }
            return result;
        }

        /// <summary>
        /// An unset partner counts as ZALRAZO, and the name comparison is case-sensitive.
        /// </summary>
        public static bool IsZALRAZO()
        {
            string partner = LauncherOptionsSettings.partner;
            return partner == "ZALRAZO" || string.IsNullOrEmpty(partner);
        }

        /// <summary>
        /// Lists only partners that contributed at least one entry.
        /// </summary>
        public static List<string> GetAllPartners()
        {
            return instance.entries.Select(x => x.Value.partnerName).Distinct().ToList();
        }

        /// <summary>
        /// Downloads the image named by the current partner's mainLogo, decodes it into a sprite
        /// and then deletes the file, so each call downloads it again. If the URL is not reachable,
        /// loadedPartnerSprite keeps its current value.
        /// </summary>
        public static async Task LoadCurrentPartnerLogo()
        {
            string logoURL = GetTextData("mainLogo");
            if (!string.IsNullOrEmpty(logoURL))
            {
                Network.URLData urlData = new Network.URLData(logoURL);
                if (LauncherStatic.globalInternetState)
                {
                    // Reachability is checked only when the global internet state is on.
                    await Network.CheckForInternetConnectionTaskAsync(urlData, false);
                }
                if (urlData.isReachable)
                {
                    instance._downloadDone = false;
                    String file = PathEx.CombineAndNormalize(LauncherStatic.cacheFolder, Path.GetFileName(logoURL));
                    urlData = new Network.URLData(logoURL);
                    // Awaited directly; the callback only sets the shared flag.
                    await Network.GetFileTask(urlData, file, PartnerImageDownloaded);
                    if (File.Exists(file))
                    {
                        byte[] imageBytes = await File.ReadAllBytesAsync(file);
                        // A 2x2 placeholder texture whose size and contents LoadImage replaces
                        // with the decoded image.
                        var tex2D = new Texture2D(2,2, TextureFormat.ARGB32, false);
                        try
                        {
                            tex2D.LoadImage(imageBytes);
                        }
                        catch (Exception ex)
                        {
                            tex2D = null;
                            UnityEngine.Debug.LogException(ex);
                        }
                        if(tex2D != null)
                        {
                            loadedPartnerSprite = LauncherStatic.CreateSprite(tex2D);
                        }
                        else
                        {
                            loadedPartnerSprite = instance._defaultZalrazoSprite;
                        }
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception ex)
                        {
                            UnityEngine.Debug.LogException(ex);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("The mainLogo file cannot found");
                        loadedPartnerSprite = instance._defaultZalrazoSprite;
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogError("The mainLogo entry cannot be found");
                loadedPartnerSprite = instance._defaultZalrazoSprite;
            }
        }

        private static void PartnerImageDownloaded(HttpStatusCode httpStatusCode)
        {
            instance._downloadDone = true;
        }
    }
}
