/*
 * Keeps a static, in-memory table of product licenses and keeps it in step with a remote license
 * service and a local cache file. Reset must run first, because it creates the list and the cache
 * object that most other methods read or change. Server data comes in through GetLicenses or
 * UpdateLicenseData. Offline data comes in through ValidateLicencesFromCache. Every serial is then
 * checked per hardware identifier with Validate, Activate or Deactivate calls, each server reply
 * is mapped to a LicenseState, and activated serials are written to the cache. The query methods
 * then answer by application ID from the table and the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using ZALRAZO.Unity.License;
using ZALRAZO.License;
using UnityEngine;

using CacheFile = ZALRAZO.Unity.License.CacheFile;


using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.XR;
using System.Globalization;


namespace ZALRAZO.Launcher.License
{
    /// <summary>
    /// All state is static and shared across callers, so interleaving two of the async flows below
    /// on the same table mixes their index and cache updates.
    /// </summary>
    public static class LicensesActivation
    {
        /// <summary>
        /// Shared cache object, read and written by every flow below; it stays null until Reset
        /// runs.
        /// </summary>
        static CacheFile _cache = null;

        /// <summary>
        /// Exact pattern for every server date. With InvariantCulture, a string that does not match
        /// leaves the parsed DateTime at DateTime.MinValue instead of throwing.
        /// </summary>
        const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Message key under which every progress string is posted through NotifyManager.
        /// </summary>
        const string UPDATE_LOADING_TEXT = "UPDATE_LOADING_TEXT";

        /// <summary>
        /// Folder that holds the cache; Path.Combine in licenseCacheFile throws if it is still null
        /// when read.
        /// </summary>
        public static string cacheFolder { set; get; }



        /// <summary>
        /// Full path of the cache data file, rebuilt from cacheFolder on each read.
        /// </summary>
        public static string licenseCacheFile => Path.Combine(cacheFolder, "cache.dat");

        /// <summary>
        /// One LicenseData per product, matched by fullProductName when adding and by applicationID
        /// when querying.
        /// </summary>
        public static List<LicenseData> licenseStates { get; private set; }

        /// <summary>
        /// One-based position of the result being processed in ValidateLicensesFromServerJSON, for
        /// progress display.
        /// </summary>
        public static int currentValidationIndex { get; private set; }

        /// <summary>
        /// Number of server results in the current ValidateLicensesFromServerJSON pass; set once
        /// before the loop starts.
        /// </summary>
        public static int amountOfValidationsToProcess { get; private set; }

        /// <summary>
        /// Replaces both the cache object and the table with empty ones, so it also discards every
        /// registered product. The capacity of 50 only pre-sizes the list.
        /// </summary>
        public static void Reset()
        {
            _cache = new CacheFile();
            licenseStates = new List<LicenseData>(50);
        }

        /// <summary>
        /// Keeps the product entries and their IDs but drops every serial. It sets
        /// currentSerialIndex to -1, which later code reads as "no serial chosen".
        /// </summary>
        public static void ClearLicenseStates()
        {
            for (var i = 0; i < licenseStates.Count; ++i)
            {
                licenseStates[i].serials.Clear();
                licenseStates[i].currentSerialIndex = -1;
            }
        }


        /// <summary>
        /// Registers a product with an empty partner ID unless an entry with the same full name
        /// already exists. A second call with the same name but a different applicationID is
        /// ignored.
        /// </summary>
        public static void AddProduct(string fullProductName, int applicationID)
        {
            if (!licenseStates.Any(ld => ld.fullProductName == fullProductName))
            {
                var ld = new LicenseData { fullProductName = fullProductName, applicationID = applicationID, partnerID = string.Empty };
                licenseStates.Add(ld);
            }
        }

        /// <summary>
        /// Asks the service for every license of the logged-in account and, on success, feeds the
        /// result array to ValidateLicensesFromServerJSON. It returns an empty string on success
        /// and also when the request threw, since that case is only logged. It returns a rich-text
        /// error block when the server reports an error, and "Client is null" when no API client
        /// exists.
        /// </summary>
        public static async Task<string> GetLicenses()
        {
            var errorString = string.Empty;

            if (SoftwareLicenseApi.client != null)
            {
                var api = "/api/license/v1/Licenses";

                var jsonParam = "{}";

                System.Net.Http.HttpResponseMessage response = null;

                try
                {
                    NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Récupération des licences en ligne");
                    response = await SoftwareLicenseApi.PostAsync(api, jsonParam);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                // A null response means PostAsync threw; nothing is validated and the returned
                // string stays empty.
                if (response != null)
                {
                    var json = response.Content.ReadAsStringAsync().Result;

                    var responseJson = JSON.Parse(json);
                    var error = responseJson["error"].AsObject;
                    var hasError = error != null && error.count > 0;

                    // Validation needs both an error-free reply and session cookies; otherwise the
                    // error object's code, message and nested data are formatted for display.
                    if (SoftwareLicenseApi.cookies != null && !hasError)
                    {
                        NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Validation des licences");

                        await ValidateLicensesFromServerJSON(responseJson["result"].AsObject);
                    }
                    else
                    {
                        var errorData = error["data"].AsObject;
                        errorString = string.Format(
                            "<b>Erreur :</b>\n<indent=10%>Code=<b><color=#FFEF6B>{0}</color></b></indent>\n<indent=10%>Message=<b><color=#FFEF6B>{1}</color></b></indent>\n<indent=10%>Exception=<color=#FFEF6B>{2}</color></indent>\n<indent=10%>Exception message=<color=#FFEF6B>{3}</color></indent>",
                            error["code"].value, error["message"].value, errorData["name"].value, errorData["message"].value
                        );
                    }
                }
            }
            else
            {
                errorString = "Client is null";
            }

            return errorString;
        }

        /// <summary>
        /// Rebuilds the table from a server result array. It clears every serial and the cache,
        /// reads the hardware ID once, then validates each result in order. Matching hardware
        /// entries are recorded in the cache, which is saved once at the end. Results are awaited
        /// one at a time, so progress messages count up one by one, for example "3/10".
        /// </summary>
        public static async Task ValidateLicensesFromServerJSON(JSONNode resultNode)
        {
            ClearLicenseStates();
            _cache.Clear();

            var provider = CultureInfo.InvariantCulture;

            currentValidationIndex = 0;
            // Set before the hardware lookup so observers see the total as soon as this method
            // starts.
            amountOfValidationsToProcess = resultNode.count;

            NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Récupération de l'identifiant matériel");
            // Hardware identification runs through Task.Run on the thread pool; the same pattern
            // is repeated in every flow that needs the ID.
            var hardwareID = await Task.Run(() =>
            {
                bool wan = false;
                return LicenseBase.GetHardwareIdentifier(ref wan);
            });
            NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Validation des licences : Préparation");
            for (var i = 0; i < licenseStates.Count; ++i)
            {
                for (int j = 0; j < licenseStates[i].serials.Count; ++j)
                {
                    licenseStates[i].serials[j].serialValidated = false;
                }
            }

            

            var index = 0;
            while (index < resultNode.count)
            {
                // One-based for display, so the first result reports 1/N.
                currentValidationIndex = index + 1;
                var message = $"Validation des licences : {currentValidationIndex}/{resultNode.count}";
                
                NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, message);

                var element = resultNode[index];
                var licenceObject = element.AsObject;
                var serial = (string)licenceObject["serial"];
                var packID = (string)licenceObject["pack"];
                DateTime expirationDate;
                // A missing or badly formatted expiration_date yields DateTime.MinValue, which is
                // then stored in the cache as is.
                DateTime.TryParseExact(licenceObject["expiration_date"].AsString, DATETIME_FORMAT, provider, DateTimeStyles.None, out expirationDate);

                // The application name is lowercased before the fixed prefix is added, so
                // "Maintenance" and "maintenance" map to the same entry.
                var fullProductName = $"ZALRAZO.Unity.{licenceObject["application_name"].value.ToLower()}";
                
                var appID = licenceObject["application_identifier"].value.ToString();
                JSONNode _features = licenceObject["features"].AsObject;
                JSONNode _systems = _features["system"].AsArray;
                var systems = GetSystemsFromJSONNode(_systems);

                // The lookup is by full name, not by applicationID, so products registered through
                // AddProduct are matched only when their names agree exactly.
                var licenseData = licenseStates.FirstOrDefault(ld => ld.fullProductName == fullProductName);
                if (licenseData != null)
                {
                    // An entry is revalidated when it has no chosen serial or its chosen serial is
                    // not activated. Once one result for a product has left it activated, later
                    // results for that product are skipped.
                    if (licenseData.currentSerialIndex == -1 || (licenseData.currentSerialIndex >= 0 && licenseData.serials[licenseData.currentSerialIndex].licenseState != LicenseState.activated))
                    {
                        licenseData.partnerID = licenceObject["partner"].value.ToString();
                        licenseData.needRevalidation = false;

                        await ValidateLicenseData(licenseData, serial, licenceObject["remaining_activation"].AsInt, hardwareID, systems, packID);
                    }
                }
                else
                {
                    // Product unknown to the table: a new entry is created from the server data,
                    // and applicationID comes from application_identifier, falling back to 0 when
                    // that is not an integer.
                    licenseData = new LicenseData { fullProductName = fullProductName, partnerID = licenceObject["partner"].value.ToString(), needRevalidation = false };

                    if (!int.TryParse(appID, out licenseData.applicationID))
                    {
                        licenseData.applicationID = 0;
                    }

                    // The serial starts as validated so that ValidateLicenseData would not call
                    // the server for it. That flag is cleared just below only when a usable
                    // application ID exists.
                    var sd = new SerialData { serial = serial, licenseState = LicenseState.exists, serialValidated = true, remainingActivations = licenceObject["remaining_activation"].AsInt, packID = packID, systems = systems };
                    bool _b=false;
                    // A pack value that parses as a boolean false becomes empty. "True" and
                    // non-boolean values such as "42" are kept unchanged.
                    if (!string.IsNullOrEmpty(sd.packID) && bool.TryParse(sd.packID, out _b)) {
                        if (_b == false) sd.packID = string.Empty;
                    }
                    licenseData.serials.Add(sd);

                    licenseStates.Add(licenseData);

                    // With applicationID 0 the serial stays in the exists state and is never sent
                    // to the server.
                    if (licenseData.applicationID > 0)
                    {
                        sd.serialValidated = false;
                        await ValidateLicenseData(licenseData, serial, licenceObject["remaining_activation"].AsInt, hardwareID, systems, packID);
                    }
                }

                // Only a hardware entry whose identifier equals this machine's ID is cached,
                // together with its date and validity_days. The loop stops at the first match.
                var hardwares = licenceObject["hardwares"].AsObject;
                if (hardwares != null)
                {
                    for (int i = 0; i < hardwares.count; ++i)
                    {
                        var harElement = hardwares[i];
                        var har = harElement.AsObject;
                        var harID = har["hardware_identifier"].value.ToString();
                        if (harID == hardwareID)
                        {
                            var harDate = har["date"].AsString;
                            DateTime hardwareDate;
                            DateTime.TryParseExact(harDate, DATETIME_FORMAT, provider, DateTimeStyles.None, out hardwareDate);

                            _cache.UpdateElement(fullProductName,hardwareID, serial, packID, expirationDate, hardwareDate, systems, har["validity_days"].AsInt);
                            break;
                        }
                    }
                }
                else
                {
                    // Without a hardware list, the state of the entry's first serial is only
                    // logged.
                    Debug.LogFormat("{0} : {1}", fullProductName, licenseData.serials[0].licenseState);
                }

                ++index;
            }

            // The cache is written once after all results, so an exception inside the loop leaves
            // the file untouched.
            _cache.SaveCache();
        }

        /// <summary>
        /// Makes the given serial the entry's current one, adding it if it is new, and validates it
        /// with the server unless it is already marked validated. It maps the reply to a
        /// LicenseState and keeps the license file on disk in step with the reply. It returns
        /// NormalizeLicenseCurrentSerialIndex's result, which is noLicense whenever the entry holds
        /// fewer than two serials.
        /// </summary>
        public static async Task<LicenseState> ValidateLicenseData(LicenseData licenseData, string serial, int remainingActivations, string hardwareIdentifier, List<string> systems, string pack)
        {
            LicenseData originalData = null;
            // Snapshot of the previous choice. The copied list holds the same SerialData objects,
            // so the snapshot keeps the old index, not copies of the old states.
            if (licenseData.currentSerialIndex >= 0)
            {
                originalData = new LicenseData { currentSerialIndex = licenseData.currentSerialIndex, serials = new List<SerialData>(licenseData.serials), lastHttpMessage = licenseData.lastHttpMessage };
            }

            // Cleared so the lookup or the append below decides the index.
            licenseData.currentSerialIndex = -1;

            var any = licenseData.serials.Any(x => x.serial == serial);

            if (any)
            {
                for (int i = 0; i < licenseData.serials.Count; ++i)
                {
                    if (licenseData.serials[i].Equals(serial))
                    {
                        // We found already existing serial in the list. We do not need to revalidate it
                        licenseData.currentSerialIndex = i;
                        licenseData.serials[i].remainingActivations = remainingActivations;
                        break;
                    }
                }
            }
            else
            {
                // New serial: it is appended unvalidated with the caller's pack, remaining
                // activations and systems, and becomes the current index (Count - 1).
                var sd = new SerialData { serial = serial, licenseState = LicenseState.exists, serialValidated = false, remainingActivations = remainingActivations, systems = systems, packID = pack };
                // Same pack rule as in ValidateLicensesFromServerJSON: a boolean-false pack
                // becomes empty.
                if (!string.IsNullOrEmpty(sd.packID) && bool.TryParse(sd.packID, out var _b))
                {
                    if (_b == false)
                        sd.packID = string.Empty;
                }
                licenseData.serials.Add(sd);

                licenseData.currentSerialIndex = licenseData.serials.Count - 1;
            }

            System.Net.Http.HttpResponseMessage response = null;

            try
            {
                // The server is called only for serials not yet validated. A thrown call is logged
                // and leaves response null, which below becomes HTTP_HOST_UNREACHABLE and
                // noLicense.
                if (!licenseData.serials[licenseData.currentSerialIndex].serialValidated)
                {
                    response = await SoftwareLicenseApi.Validate(licenseData.applicationID.ToString(), serial, hardwareIdentifier, LicenseBase.GetSystemInformationsAsJsonString(), false, 10);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Unable to validate app {0} with serial {1}", licenseData.applicationID.ToString(), licenseData.serials[licenseData.currentSerialIndex].serial);
                Debug.LogException(e);
            }

            // The flag is set before the reply is read, so each serial is sent to the server at
            // most once until something clears the flag.
            if (!licenseData.serials[licenseData.currentSerialIndex].serialValidated)
            {
                licenseData.serials[licenseData.currentSerialIndex].serialValidated = true;

                if (response == null)
                {
                    licenseData.lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                    licenseData.serials[licenseData.currentSerialIndex].licenseState = LicenseState.noLicense;
                }
                else
                {
                    SoftwareLicenseApi.Data apiData = null;

                    try
                    {
                        apiData = SoftwareLicenseApi.Data.CreateFromHttpResponse(response);

                        // The license file path depends only on the application ID truncated to
                        // ushort, so all entries with the same ID share one file.
                        var fp = LicenseBase.GetLicenseFilePath((ushort)licenseData.applicationID);
                        // A reply that carries a license string overwrites the file. A reply
                        // without one may remove an existing file, but only when the previous
                        // choice was not activated.
                        if (!string.IsNullOrEmpty(apiData.license_string))
                        {
                            apiData.SaveToFile(fp);
                        }
                        else
                        {
                            if (File.Exists(fp))
                            {
                                if (originalData == null || (originalData != null && originalData.serials[originalData.currentSerialIndex].licenseState != LicenseState.activated))
                                {
                                    var delete = false;
                                    // On vérifie s'il existe une licence activée pour une application qui a le même identifiant est que celui élégit dans licenseData
                                    for (int i = 0; i < licenseStates.Count; ++i)
                                    {
                                        if (licenseStates[i].applicationID == licenseData.applicationID)
                                        {
                                            if (licenseStates[i].serials.Any(x => x.licenseState == LicenseState.activated))
                                            {
                                                delete = true;
                                                break;
                                            }
                                        }
                                    }

                                    // The file is removed only when no entry with this application
                                    // ID has any activated serial.
                                    if (!delete)
                                    {
                                        File.Delete(fp);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    // When the previous serial was activated, lastHttpMessage keeps its old value,
                    // so the switch below repeats the earlier outcome for the new serial.
                    if (originalData == null || (originalData != null && originalData.serials[originalData.currentSerialIndex].licenseState != LicenseState.activated))
                    {
                        // We only update the license state if orginal license data does not have one or not activated one
                        if (apiData != null) {
                            licenseData.lastHttpMessage = apiData.lastHttpMessageID;
                        }
                        else
                        {
                            licenseData.lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                        }
                    }

                    // Network failures map to noLicense; identification and validation errors, and
                    // any other message, map to exists; the three success messages map to
                    // activated.
                    switch (licenseData.lastHttpMessage)
                    {
                        case SoftwareLicenseApi.HttpMessageID.HOST_UNREACHABLE:
                        case SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE:
                            licenseData.serials[licenseData.currentSerialIndex].licenseState = LicenseState.noLicense;
                            break;
                        case SoftwareLicenseApi.HttpMessageID.HARDWARE_UNKNOWN:
                        case SoftwareLicenseApi.HttpMessageID.UNKNOWN_ERR:
                        case SoftwareLicenseApi.HttpMessageID.USER_UNKNOWN:
                        case SoftwareLicenseApi.HttpMessageID.VALIDATION_NOT_POSSIBLE:
                            licenseData.serials[licenseData.currentSerialIndex].licenseState = LicenseState.exists;
                            break;
                        case SoftwareLicenseApi.HttpMessageID.VALIDATION:
                        case SoftwareLicenseApi.HttpMessageID.ALREADY_ACTIVATED:
                        case SoftwareLicenseApi.HttpMessageID.NEED_REVALIDATION:
                            licenseData.serials[licenseData.currentSerialIndex].licenseState = LicenseState.activated;
                            break;
                        default:
                            licenseData.serials[licenseData.currentSerialIndex].licenseState = LicenseState.exists;
                            break;
                    }
                }
            }

            // Re-picks the current serial across all serials, so the index chosen above can change
            // here.
            var result = NormalizeLicenseCurrentSerialIndex(licenseData);

            return result;
        }

        /// <summary>
        /// Activates the serial at serialIndex for the first entry whose applicationID matches and
        /// that has more than serialIndex serials. It returns false when no such entry exists or
        /// the server does not confirm activation.
        /// </summary>
        public static async Task<bool> ActivateLicense(int manifestApplicationID, int serialIndex)
        {
            bool result = false;
            var hardwareID = await Task.Run(() =>
            {
                bool wan = false;
                return LicenseBase.GetHardwareIdentifier(ref wan);
            });

            for (var i = 0; i < licenseStates.Count; ++i)
            {
                if (serialIndex < licenseStates[i].serials.Count && licenseStates[i].applicationID == manifestApplicationID)
                {
                    result = await ActivateLicenseInternal(licenseStates[i], licenseStates[i].serials[serialIndex].serial, serialIndex, hardwareID);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the activation request, maps the reply to a state with the same rules as
        /// validation, and returns true only for the three success messages. On success it saves
        /// the license file, reads the license and validation expiry dates from the raw reply JSON,
        /// decrements remainingActivations, and updates and saves the cache. An error in those
        /// success steps is logged and does not change the returned true.
        /// </summary>
        static async Task<bool> ActivateLicenseInternal(LicenseData licenseData, string serial, int serialIndex, string hardwareIdentifier)
        {
            bool result = false;

            // The entry points at the serial being activated even when activation fails.
            licenseData.currentSerialIndex = serialIndex;

            System.Net.Http.HttpResponseMessage response = null;
            try
            {
                response = await SoftwareLicenseApi.Activate(licenseData.applicationID.ToString(), serial, hardwareIdentifier, LicenseBase.GetSystemInformationsAsJsonString(), false, 10);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Debug.LogErrorFormat("Arguments were : {0} | {1} | {2} | {3}", licenseData.applicationID, serial, hardwareIdentifier, LicenseBase.GetSystemInformationsAsJsonString());
            }

            // A thrown or missing reply marks the serial noLicense and returns false.
            if (response == null)
            {
                licenseData.lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                licenseData.serials[serialIndex].licenseState = LicenseState.noLicense;
            }
            else
            {
                SoftwareLicenseApi.Data apiData = null;
                try
                {
                    apiData = SoftwareLicenseApi.Data.CreateFromHttpResponse(response);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (apiData != null) {
                    licenseData.lastHttpMessage = apiData.lastHttpMessageID;
                }
                else
                {
                    licenseData.lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                }

                // The serial's state is overwritten with the mapped state on every reply,
                // including replies that cannot be parsed, which count as unreachable.
                LicenseState ls = LicenseState.noLicense;
                switch (licenseData.lastHttpMessage)
                {
                    case SoftwareLicenseApi.HttpMessageID.HOST_UNREACHABLE:
                    case SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE:
                        ls = LicenseState.noLicense;
                        break;
                    case SoftwareLicenseApi.HttpMessageID.HARDWARE_UNKNOWN:
                    case SoftwareLicenseApi.HttpMessageID.UNKNOWN_ERR:
                    case SoftwareLicenseApi.HttpMessageID.USER_UNKNOWN:
                    case SoftwareLicenseApi.HttpMessageID.VALIDATION_NOT_POSSIBLE:
                        ls = LicenseState.exists;
                        break;
                    case SoftwareLicenseApi.HttpMessageID.VALIDATION:
                    case SoftwareLicenseApi.HttpMessageID.ALREADY_ACTIVATED:
                    case SoftwareLicenseApi.HttpMessageID.NEED_REVALIDATION:
                        ls = LicenseState.activated;
                        result = true;
                        break;
                    default:
                        ls = LicenseState.exists;
                        break;
                }
                licenseData.serials[serialIndex].licenseState = ls;


                if (result)
                {
                    try {
                        apiData.SaveToFile(LicenseBase.GetLicenseFilePath((ushort)licenseData.applicationID));

                        var json = apiData.http_json;
                        var rst = JSON.Parse(json);
                        // Reads result.expiration_date, which holds a license date and a
                        // validation date; each one becomes DateTime.MinValue if it does not match
                        // DATETIME_FORMAT.
                        JSONClass _expirationDate = rst["result"].AsObject["expiration_date"].AsObject;

                        var provider = CultureInfo.InvariantCulture;

                        DateTime licenseDate;
                        DateTime.TryParseExact(_expirationDate["license"].AsString, DATETIME_FORMAT, provider, DateTimeStyles.None, out licenseDate);

                        DateTime validationDate;
                        DateTime.TryParseExact(_expirationDate["validation"].AsString, DATETIME_FORMAT, provider, DateTimeStyles.None, out validationDate);

                        // Local count only; the server's own count is read again on the next full
                        // validation.
                        licenseData.serials[serialIndex].remainingActivations -= 1;

                        // The validation date is passed where the server flow passes the hardware
                        // date, and no validity days are given.
                        _cache.UpdateElement(licenseData.fullProductName, hardwareIdentifier, licenseData.serials[serialIndex].serial, licenseData.serials[serialIndex].packID,licenseDate, validationDate, licenseData.serials[serialIndex].systems);
                        _cache.SaveCache();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deactivates one serial of the first entry with the given application ID on the given
        /// hardware. It returns true whenever a reply arrived, whatever it said, and false when the
        /// request failed or no entry has that ID.
        /// </summary>
        public static async Task<bool> DeactivateLicense(int manifestApplicationID, int serialIndex, string hardwareID)
        {
            bool result = false;

            for (var i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    // The entry's current serial is moved to serialIndex before the call, and it
                    // is re-picked by NormalizeLicenseCurrentSerialIndex afterwards.
                    licenseStates[i].currentSerialIndex = serialIndex;

                    System.Net.Http.HttpResponseMessage response = null;
                    try
                    {
                        response = await SoftwareLicenseApi.Deactivate(manifestApplicationID.ToString(), licenseStates[i].serials[serialIndex].serial, hardwareID, LicenseBase.GetSystemInformationsAsJsonString(), false, 10);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.LogErrorFormat("Arguments were : {0} | {1} | {2} | {3}", manifestApplicationID, licenseStates[i].serials[serialIndex].serial, hardwareID, LicenseBase.GetSystemInformationsAsJsonString());
                    }

                    // No reply: only lastHttpMessage changes and the serial keeps its current
                    // state.
                    if (response == null)
                    {
                        licenseStates[i].lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                    }
                    else
                    {
                        SoftwareLicenseApi.Data apiData = null;
                        try
                        {
                            apiData = SoftwareLicenseApi.Data.CreateFromHttpResponse(response);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }

                        if (apiData != null)
                        {
                            licenseStates[i].lastHttpMessage = apiData.lastHttpMessageID;
                        }
                        else
                        {
                            licenseStates[i].lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                        }

                        bool exceptionFound = false;
                        LicenseState ls;
                        switch (licenseStates[i].lastHttpMessage)
                        {
                            case SoftwareLicenseApi.HttpMessageID.HOST_UNREACHABLE:
                            case SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE:
                                ls = LicenseState.noLicense;
                                break;
                            // LICENSE_EXISTS is the only reply treated as a completed
                            // deactivation. It sets the serial back to exists and triggers the
                            // activation-count and cache changes below.
                            case SoftwareLicenseApi.HttpMessageID.LICENSE_EXISTS:
                                exceptionFound = true;
                                ls = LicenseState.exists;
                                break;
                            case SoftwareLicenseApi.HttpMessageID.HARDWARE_UNKNOWN:
                            case SoftwareLicenseApi.HttpMessageID.UNKNOWN_ERR:
                            case SoftwareLicenseApi.HttpMessageID.USER_UNKNOWN:
                                ls = LicenseState.exists;
                                break;
                            case SoftwareLicenseApi.HttpMessageID.VALIDATION:
                            case SoftwareLicenseApi.HttpMessageID.ALREADY_ACTIVATED:
                            case SoftwareLicenseApi.HttpMessageID.NEED_REVALIDATION:
                                ls = LicenseState.activated;
                                break;
                            default:
                                ls = LicenseState.exists;
                                break;
                        }
                        licenseStates[i].serials[serialIndex].licenseState = ls;

                        var serial = licenseStates[i].serials[serialIndex].serial;
                        // The first serial with the same string gets one activation back, and the
                        // product's cache entry is removed and the file saved, so an offline check
                        // no longer finds it.
                        if (exceptionFound)
                        {
                            var _serial = licenseStates[i].serials.FirstOrDefault(x => x.serial == serial);
                            if (_serial != null)
                            {
                                _serial.remainingActivations += 1;
                            }
                            else
                            {
                                Debug.LogErrorFormat("Unable to find a serial with value = {0} for license {1}", serial, licenseStates[i].fullProductName);
                            }

                            _cache.RemoveElement(licenseStates[i].fullProductName);
                        }

                        if (exceptionFound)
                        {
                            _cache.SaveCache();
                        }

                        // Reached for any reply, including error replies and unparsable ones.
                        result = true;
                    }

                    // Re-picks the current serial across the entry, since the deactivated one may
                    // no longer be the best choice.
                    NormalizeLicenseCurrentSerialIndex(licenseStates[i]);

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a deactivation for every activated serial of every entry on this hardware,
        /// ignoring the replies and changing no local state. It then deletes the cache file. It
        /// returns true if at least one activated serial was found, even if every request threw.
        /// </summary>
        public static async Task<bool> DeactivateAllLicenses()
        {
            bool result = false;

            NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Récupération de l'identifiant matériel");
            var hardwareID = await Task.Run(() =>
            {
                bool wan = false;
                return LicenseBase.GetHardwareIdentifier(ref wan);
            });

            for (var i = 0; i < licenseStates.Count; ++i)
            {
                NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, $"Désactivation des licences {i+1}/{licenseStates.Count}...");

                for (int j = 0; j < licenseStates[i].serials.Count; ++j)
                {
                    // Only serials marked activated are sent, so serials activated on the server
                    // but not known locally are left alone.
                    if (licenseStates[i].serials[j].licenseState == LicenseState.activated)
                    {
                        result = true;
                        try
                        {
                            await SoftwareLicenseApi.Deactivate(licenseStates[i].applicationID.ToString(), licenseStates[i].serials[j].serial, hardwareID, LicenseBase.GetSystemInformationsAsJsonString(), false, 10);
                        }
                        catch (Exception e)
                        {
                            Debug.LogErrorFormat("Error while deactivating the licence {0} ({1})", licenseStates[i].fullProductName, licenseStates[i].serials[j].serial);
                            Debug.LogException(e);
                        }
                    }
                }
            }

            NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Nettoyage du cache...");
            // Runs even when nothing was deactivated, so the cache file is always removed.
            _cache.DeleteFile();

            return result;
        }

        /// <summary>
        /// Tries to activate each entry that has serials in the exists state but none activated, as
        /// long as exactly one serial is in that state. It returns 0 when no entry qualified and 1
        /// when at least one such activation was attempted. It returns 2 when some entry had
        /// several serials in the exists state; once set, 2 is never replaced by 1.
        /// </summary>
        public static async Task<int> ActivateAllLicenses()
        {
            int result = 0;

            NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Récupération de l'identifiant matériel");
            var hardwareID = await Task.Run(() =>
            {
                bool wan = false;
                return LicenseBase.GetHardwareIdentifier(ref wan);
            });

            for (var i = 0; i < licenseStates.Count; ++i)
            {
                NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, $"Activation automatique des licences {i + 1}/{licenseStates.Count}...");

                if (licenseStates[i].serials.Any(x => x.licenseState == LicenseState.exists))
                {
                    if (!licenseStates[i].serials.Any(x => x.licenseState == LicenseState.activated))
                    {
                        // With two or more candidates the choice is left to the user and the entry
                        // is skipped.
                        if (licenseStates[i].CountLicenseStates(LicenseState.exists) == 1)
                        {
                            for (int j = 0; j < licenseStates[i].serials.Count; ++j)
                            {
                                if (licenseStates[i].serials[j].licenseState == LicenseState.exists)
                                {
                                    // The attempt is counted before the call, so 1 is returned
                                    // even if validation or activation then fails.
                                    if (result == 0)
                                    {
                                        result = 1;
                                    }
                                    try
                                    {
                                        // Validation runs first and activation follows only if a
                                        // reply came back; the validation reply itself is not
                                        // read.
                                        var httpResponse = await SoftwareLicenseApi.Validate(licenseStates[i].applicationID.ToString(), licenseStates[i].serials[j].serial, hardwareID, LicenseBase.GetSystemInformationsAsJsonString(), false, 10);
                                        if (httpResponse != null)
                                        {
                                            var activated = await ActivateLicenseInternal(licenseStates[i], licenseStates[i].serials[j].serial, j, hardwareID);
                                            if (!activated)
                                            {
                                                Debug.LogErrorFormat("Unable to activate license {0}", licenseStates[i]);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Debug.LogException(e);
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            result = 2;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Re-fetches the licenses for one application ID and rebuilds that entry's serials from
        /// them. It creates the entry first if missing, with a name built from applicationReference
        /// with its version tag removed. Each serial is validated on this hardware, the cache is
        /// updated per result and saved after each one, and the current serial is re-picked at the
        /// end. Any exception is logged and the method returns false.
        /// </summary>
        public static async Task<bool> UpdateLicenseData(int manifestApplicationID, string applicationReference)
        {
            bool result = false;

            try
            {
                var licenseData = GetApplicationLicenseData(manifestApplicationID);
                 // AddProduct skips names already in the table, so when that name exists under
                 // another application ID the second lookup returns null.
                 if (licenseData == null) {
                    AddProduct(GetProductFullName(applicationReference, true), manifestApplicationID);
                    licenseData = GetApplicationLicenseData(manifestApplicationID);
                }


                string api = $"/api/license/v1/identifier/{manifestApplicationID}/Licenses";
                var response = await SoftwareLicenseApi.PostAsync(api, "{}");

                if (response != null)
                {
                    var json = response.Content.ReadAsStringAsync().Result;
                    var basejsonobject = JSON.Parse(json);
                    var error = basejsonobject["error"].AsObject;
                    var hasError = error != null && error.count > 0;

                    if (!hasError)
                    {
                        var resultNode = basejsonobject["result"].AsObject;

                        // Every serial of the entry is dropped before the new ones are read, so a
                        // failed fetch after this point leaves the entry empty.
                        licenseData.Clear();

                        var hardwareID = await Task.Run(() =>
                        {
                            bool wan = false;
                            return LicenseBase.GetHardwareIdentifier(ref wan);
                        });

                        var index = 0;
                        while (index < resultNode.count)
                        {
                            var element = resultNode[index];
                            var licenceObject = element.AsObject;
                            var serial = (string)licenceObject["serial"];
                            var hardwares = licenceObject["hardwares"].AsObject;

                            JSONNode _features = licenceObject["features"].AsObject;
                            JSONNode _systems = _features["system"].AsArray;
                            var systems = GetSystemsFromJSONNode(_systems);
                            var serialData = new SerialData { serial = serial, serialValidated = false, remainingActivations = licenceObject["remaining_activation"].AsInt, systems = systems };

                            // The index is set to the position the new serial is about to take,
                            // for example 0 for the first result.
                            licenseData.currentSerialIndex = licenseData.serials.Count;
                            licenseData.serials.Add(serialData);

                            System.Net.Http.HttpResponseMessage vresponse = null;
                            try
                            {
                                vresponse = await SoftwareLicenseApi.Validate(licenseData.applicationID.ToString(), serial, hardwareID, LicenseBase.GetSystemInformationsAsJsonString(), false, 10);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                                Debug.LogErrorFormat("Arguments were : {0} | {1} | {2} | {3}", licenseData.applicationID, serial, hardwareID, LicenseBase.GetSystemInformationsAsJsonString());
                            }

                            if (vresponse == null)
                            {
                                licenseData.lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                                serialData.licenseState = LicenseState.noLicense;
                            }
                            else
                            {
                                SoftwareLicenseApi.Data apiData = null;
                                try
                                {
                                    apiData = SoftwareLicenseApi.Data.CreateFromHttpResponse(vresponse);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogException(e);
                                }

                                if (apiData != null)
                                {
                                    licenseData.lastHttpMessage = apiData.lastHttpMessageID;
                                }
                                else
                                {
                                    licenseData.lastHttpMessage = SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE;
                                }

                                var provider = CultureInfo.InvariantCulture;
                                // Default hardware date, replaced when a matching hardware entry
                                // is found.
                                var hardwareDate = DateTime.UtcNow;
                                DateTime licenseExpirationDate;
                                var _dt = licenceObject["expiration_date"].AsString;
                                DateTime.TryParseExact(_dt, DATETIME_FORMAT, provider, DateTimeStyles.None, out licenseExpirationDate);

                                LicenseState ls;
                                switch (licenseData.lastHttpMessage)
                                {
                                    case SoftwareLicenseApi.HttpMessageID.HOST_UNREACHABLE:
                                    case SoftwareLicenseApi.HttpMessageID.HTTP_HOST_UNREACHABLE:
                                        ls = LicenseState.noLicense;
                                        // Unreachable and rejected results remove the product from
                                        // the cache. With several serials, a later failing serial
                                        // therefore removes a cache entry written for an earlier
                                        // activated one.
                                        _cache.RemoveElement(licenseData.fullProductName);
                                        break;
                                    case SoftwareLicenseApi.HttpMessageID.HARDWARE_UNKNOWN:
                                    case SoftwareLicenseApi.HttpMessageID.UNKNOWN_ERR:
                                    case SoftwareLicenseApi.HttpMessageID.USER_UNKNOWN:
                                    case SoftwareLicenseApi.HttpMessageID.VALIDATION_NOT_POSSIBLE:
                                        ls = LicenseState.exists;
                                        _cache.RemoveElement(licenseData.fullProductName);
                                        break;
                                    case SoftwareLicenseApi.HttpMessageID.VALIDATION:
                                    case SoftwareLicenseApi.HttpMessageID.ALREADY_ACTIVATED:
                                    case SoftwareLicenseApi.HttpMessageID.NEED_REVALIDATION:
                                        ls = LicenseState.activated;
                                        // Activated serials are cached only when the reply lists
                                        // this machine's hardware identifier.
                                        if (hardwares != null)
                                        {
                                            for (int i = 0; i < hardwares.count; ++i)
                                            {
                                                var harElement = hardwares[i];
                                                var har = harElement.AsObject;
                                                var harID = har["hardware_identifier"].value.ToString();
                                                if (harID == hardwareID)
                                                {
                                                    var harDate = har["date"].AsString;
                                                    DateTime.TryParseExact(harDate, DATETIME_FORMAT, provider, DateTimeStyles.None, out hardwareDate);

                                                    _cache.UpdateElement(licenseData.fullProductName, hardwareID, serialData.serial, serialData.packID,licenseExpirationDate, hardwareDate, systems);
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        ls = LicenseState.exists;
                                        break;
                                }
                                serialData.licenseState = ls;

                                // Saved after each serial that got a reply, not once at the end.
                                _cache.SaveCache();
                            }

                            ++index;
                        }
                    }
                    else
                    {
                        var errorData = error["data"].AsObject;
                        Debug.LogError("<b>Erreur :</b>\n" +
                            "<indent=10%>Code=<b><color=#FFEF6B>" + error["code"].value + "</color></b></indent>\n" +
                            "<indent=10%>Message=<b><color=#FFEF6B>" + error["message"].value + "</color></b></indent>\n" +
                            "<indent=10%>Exception=<color=#FFEF6B>" + errorData["name"].value + "</color></indent>\n" +
                            "<indent=10%>Exception message=<color=#FFEF6B>" + errorData["message"].value + "</color></indent>");
                    }
                }
                // Also runs when the fetch returned an error or a null response, over whatever
                // serials the entry holds.
                NormalizeLicenseCurrentSerialIndex(licenseData);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return result;
        }

        /// <summary>
        /// With two or more serials, picks the first activated one and returns activated. Failing
        /// that, it picks the last serial in the exists state and returns exists. With no candidate
        /// it returns noLicense and leaves the index as it was. For example, states [exists,
        /// noLicense, activated] give index 2, and [exists, exists] give index 1. With zero or one
        /// serial the index is never touched and the result is noLicense.
        /// </summary>
        static LicenseState NormalizeLicenseCurrentSerialIndex(LicenseData licenseData)
        {
            var s = LicenseState.noLicense;

            if (licenseData.serials.Count > 1)
            {
                // A serial in the exists state is recorded but the loop goes on, so a later
                // activated serial still wins and a later serial in the exists state replaces the
                // earlier one.
                for (int i = 0; i < licenseData.serials.Count; ++i)
                {
                    if (licenseData.serials[i].licenseState == LicenseState.activated)
                    {
                        licenseData.currentSerialIndex = i;
                        s = LicenseState.activated;
                        break;
                    }
                    else if (licenseData.serials[i].licenseState == LicenseState.exists)
                    {
                        licenseData.currentSerialIndex = i;
                        s = LicenseState.exists;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Looks only at the first entry with this application ID and is true if one of its serials
        /// is in the exists state; an activated serial alone gives false.
        /// </summary>
        public static bool CheckLicenseExists(int manifestApplicationID)
        {
            var _result = false;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    _result = licenseStates[i].serials.Any(x => x.licenseState == LicenseState.exists);
                    break;
                }
            }

            return _result;
        }

        /// <summary>
        /// Unlike CheckLicenseExists, this keeps scanning later entries with the same ID until one
        /// has a serial with activations left.
        /// </summary>
        public static bool HasRemainingActivations(int manifestApplicationID)
        {
            var _result = false;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    _result = licenseStates[i].serials.Any(x => x.remainingActivations > 0);
                    if (_result)
                        break;
                }
            }

            return _result;
        }

        /// <summary>
        /// True if any entry with this application ID has needRevalidation set; later entries are
        /// checked when the first one's flag is false.
        /// </summary>
        public static bool NeedRevalidation(int manifestApplicationID)
        {
            var _result = false;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    _result = licenseStates[i].needRevalidation;
                    if (_result)
                        break;
                }
            }

            return _result;
        }

        /// <summary>
        /// True as soon as any product in the table is flagged for revalidation.
        /// </summary>
        public static bool NeedAtLeastOneRevalidation()
        {
            var _result = false;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].needRevalidation)
                {
                    _result = true;
                    break;
                }
            }

            return _result;
        }

        /// <summary>
        /// True when some entry with this ID has an activated serial whose system list contains the
        /// given name.
        /// </summary>
        public static bool CheckLicenseActivated(int manifestApplicationID, string system)
        {
            var _result = false;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    for (int j = 0; j < licenseStates[i].serials.Count; ++j)
                    {
                        // Contains compares exactly; systems read from the server are stored in
                        // upper case by GetSystemsFromJSONNode.
                        if (licenseStates[i].serials[j].licenseState == LicenseState.activated && licenseStates[i].serials[j].systems.Contains(system))
                        {
                            _result = true;
                            break;
                        }
                    }

                    if (_result)
                        break;
                }
            }

            return _result;
        }

        /// <summary>
        /// Offline path: loads the cache, then for each product with a cached element adds one
        /// serial built from it. That serial's state comes from the cached element for this
        /// hardware ID. It returns the result of loading the cache, even when no product was found
        /// in it.
        /// </summary>
        public static async Task<bool> ValidateLicencesFromCache()
        {
            var loadResult = await _cache.LoadCache();

            

            NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, "Récupération de l'identifiant matériel");
            var hardwareID = await Task.Run(() =>
            {
                bool wan = false;
                return LicenseBase.GetHardwareIdentifier(ref wan);
            });


            for (var i = 0; i < licenseStates.Count; ++i)
            {
                NotifyManager.SendMessage(null, UPDATE_LOADING_TEXT, $"Validation licences en mode hors ligne : {i + 1}/{licenseStates.Count}");
                SerialData sd = new SerialData();

                // Products missing from the cache get no serial, so their queries report no
                // license.
                if (_cache.TryGetElement(licenseStates[i].fullProductName, out var ce))
                {
                    sd.systems = ce.systems;
                    sd.licenseState = ce.GetLicenseState(hardwareID);
                    sd.serial = ce.serial;
                    sd.packID = ce.packID;
                    licenseStates[i].serials.Add(sd);

                    // needRevalidation is only rewritten for serials that are not activated; for
                    // an activated one it keeps its previous value.
                    if (sd.licenseState != LicenseState.activated)
                    {
                        // Compared against local time; once DateTime.Now reaches the cached next
                        // validation date, the product is flagged.
                        if (DateTime.Now >= ce.nextValidationDate)
                        {
                            licenseStates[i].needRevalidation = true;
                        }
                        else
                        {
                            licenseStates[i].needRevalidation = false;
                        }
                    }
                }
                else
                {
                    sd.systems = new List<string>();
                }
            }

            return loadResult;
        }

        /// <summary>
        /// Returns the first entry with this application ID, or null when none matches.
        /// </summary>
        public static LicenseData GetApplicationLicenseData(int manifestApplicationID)
        {
            LicenseData result = null;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    result = licenseStates[i];
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Copies every string of a JSON array into a new list in upper case, so ["vr", "desktop"]
        /// gives ["VR", "DESKTOP"]. An empty array gives an empty list.
        /// </summary>
        static List<string> GetSystemsFromJSONNode(JSONNode systemsNode)
        {
            var _items = systemsNode;
            List<string> systems = new List<string>(_items.count);

            for (int i = 0; i < _items.count; ++i)
            {
                systems.Add(_items[i].value.ToUpper());
            }

            return systems;
        }

        /// <summary>
        /// Adds the fixed namespace prefix to a product name, which is used as given unless
        /// removeVersionTag is set.
        /// </summary>
        public static string GetProductFullName(string productName, bool removeVersionTag = false)
        {
            if (removeVersionTag)
            {
                // The version tag is stripped first, so "MaintenanceV2" gives
                // "ZALRAZO.Unity.Maintenance".
                return $"ZALRAZO.Unity.{(GetLicenseApplicationName(productName))}";
            }
            else
            {
                return $"ZALRAZO.Unity.{productName}";
            }
        }

        //Returns a product name without its major version tag ("MaintenanceV2" => "Maintenance")
        public static string GetLicenseApplicationName(string manifestProductName)
        {
            var productName = string.Empty;

            try
            {
                // Takes the characters matched before a V or v followed by a digit. A name without
                // such a tag, for example "Tool", gives no match and an empty group.
                productName = System.Text.RegularExpressions.Regex.Match(manifestProductName, @"(?<val>[aA-zZ0-9]*)[Vv]\d+?").Groups["val"].Value;
                
                // Falls back to the full input when nothing came before the tag, so the result is
                // never empty for a non-empty name.
                if (string.IsNullOrEmpty(productName))
                {
                    productName = manifestProductName;
                }
            }
            catch (Exception)
            {
                // On a regex exception, such as a null input, the error is logged and an empty
                // string is returned.
                Debug.LogErrorFormat("Regex failure for {0}", manifestProductName);
            }

            return productName;
        }

        /// <summary>
        /// Reads the cached next validation date for the first entry with this ID. It returns
        /// DateTime.MinValue when there is no such entry or no cache element for it.
        /// </summary>
        public static DateTime GetNextValidationDate(int manifestApplicationID)
        {
            DateTime result = DateTime.MinValue;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    if (_cache.TryGetElement(licenseStates[i].fullProductName, out var ce))
                    {
                        result = ce.nextValidationDate;
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Same lookup as GetNextValidationDate but returns the cached expiration date, with
        /// DateTime.MinValue when no entry or no cache element exists.
        /// </summary>
        public static DateTime GetExpirationDate(int manifestApplicationID)
        {
            DateTime result = DateTime.MinValue;

            for (int i = 0; i < licenseStates.Count; ++i)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    if (_cache.TryGetElement(licenseStates[i].fullProductName, out var ce))
                    {
                        result = ce.expirationDate;
                    }
                    break;
                }
            }

            return result;
        }
    }
}
