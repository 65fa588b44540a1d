/*
 * Keeps a static, in-memory list of licensed products and their serials in step with a license
 * server and a local cache file. Products are registered by Reset and AddProduct or discovered by
 * GetLicenses, which rebuilds serials and cache entries from the server's listing. The batch
 * methods pick one serial per product, wrap them with GetPassBatchJSON, call the activate or
 * validate endpoint and hand the reply to ParseFullResponseMessage. That method maps each server
 * message to a serial state, writes license files and saves the cache. ValidateLicencesFromCache
 * rebuilds states offline from the cache, and the query helpers read the shared licenseStates and
 * _cache afterwards.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.ThreadSafe;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ZALRAZO.Odoo.License
{
    public static class LicensesActivation
    {
        /// <summary>
        /// Holds one entry per product, keyed by full product name, with serial, pack, dates and
        /// systems. Reset creates it and GetLicenses creates it lazily. ParseFullResponseMessage,
        /// ValidateLicencesFromCache, UpdateLicenseData and the date getters dereference it
        /// directly, so one of those two must have run first.
        /// </summary>
        private static CacheFile _cache;

        /// <summary>
        /// Every server date is parsed with this exact pattern and the invariant culture. Because
        /// the TryParseExact results are ignored, a missing or differently shaped date leaves the
        /// out value at DateTime.MinValue instead of failing.
        /// </summary>
        private const string __DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public static event JSONEvent OnJSONResponseError;

        public static string cacheFolder { get; set; }

        /// <summary>
        /// Recomputed on every read, so a change to cacheFolder is seen by the next caller without
        /// any reset.
        /// </summary>
        public static string licenseCacheFile { get { return PathEx.CombineAndNormalize(cacheFolder, "cache.dat"); } }

        /// <summary>
        /// Shared by every method here. Entries are matched by fullProductName when added and by
        /// applicationID when queried, and the first match wins in each lookup. The list is null
        /// until Reset runs, and most methods index it without a null check.
        /// </summary>
        public static List<LicenseData> licenseStates { get; private set;}

        /// <summary>
        /// One-based position of the entry GetLicenses is currently reading, for progress display;
        /// it keeps the last value after the loop ends.
        /// </summary>
        public static int currentValidationIndex { get; private set; }

        public static int amountOfValidationsToProcess { get; private set; }

        #region Internal

        public static void Reset()
        {
            // Replacing both objects drops every product, serial and cache entry held in memory;
            // the cache file on disk is not touched here.
            _cache = new CacheFile();
            // 50 is only the starting capacity; the list grows past it as products are added.
            licenseStates = new List<LicenseData>(50);
        }

        /// <summary>
        /// Keeps the product entries themselves (name, application ID, revalidation flag, last
        /// server message) and only forgets their serials, so AddProduct registrations survive a
        /// refresh.
        /// </summary>
        public static void ClearLicenseStates()
        {
            if (licenseStates == null)
            {
                // If we come here, we must have needed to load licenses from cache.
                // Normally, if no app has been loaded, we already have reset license states
                Reset();
            }
            for (int i = 0; i < licenseStates.Count; i++)
            {
                licenseStates[i].serials.Clear();
                // -1 marks "no current serial"; ValidateLicenseData relies on it to decide whether
                // to snapshot the previous selection.
                licenseStates[i].currentSerialIndex = -1;
            }
        }

        /// <summary>
        /// Deduplicates by full product name only, so a second call with the same name but a
        /// different application ID is ignored and the first ID stays.
        /// </summary>
        public static void AddProduct(string fullProductName, int applicationID)
        {
            if (!licenseStates.Any(ld => ld.fullProductName == fullProductName))
            {
                var licenseData = new LicenseData { fullProductName = fullProductName, applicationID = applicationID, partnerID = string.Empty };
                licenseStates.Add(licenseData);
            }
        }

        /// <summary>
        /// Rebuilds every product's serial list and the cache from the server listing for this
        /// machine's hardware ID. It returns true only when a response arrived without an error
        /// object, even if the result holds zero licenses. A null client returns false with no
        /// state touched. An exception from the request is reported through stepEvent and also
        /// yields false.
        /// </summary>
        public static async Task<bool> GetLicenses(HttpClient client, string hardwareID, StringEvent stepEvent)
        {
            bool res = false;
            if (client != null)
            {
                var cultureInfo = CultureInfo.InvariantCulture;
                // Serials and cache are emptied before the request, so a failed request leaves
                // both empty rather than restoring the previous values.
                ClearLicenseStates();
                if (_cache == null)
                {
                    _cache = new CacheFile();
                }
                _cache.Clear();

                string url = "/api/license/v1/Licenses";
                HttpResponseMessage response = null;
                try
                {
                    stepEvent?.Invoke("Récupération des licences en ligne");
                    response = await OdooRequests.PostAsync(client, url, null);
                }
                catch (Exception ex)
                {
                    stepEvent?.Invoke(ex.Message);
                }
                if (response != null)
                {
                    // The body is read synchronously through Result before parsing.
                    JSONNode jsonNode = JSON.Parse(response.Content.ReadAsStringAsync().Result);
                    JSONNode errorNode = jsonNode["error"].AsObject;
                    // An error object that is absent or has no children counts as success.
                    if ((errorNode == null) || !(errorNode.count > 0))
                    {
                        stepEvent?.Invoke("Lecture des licences");
                        JSONNode resultNode = jsonNode["result"].AsObject;
                        // Each result entry is one serial. Several entries may name the same
                        // application, and they are appended to the same LicenseData as separate
                        // serials.
                        for (int i = 0; i < resultNode.count; i++)
                        {
                            currentValidationIndex = i + 1;
                            string msg = $"Lecture des licences : {currentValidationIndex}/{resultNode.count}";
                            stepEvent?.Invoke(msg);

                            var responseData = resultNode[i].AsObject;
                            string serial = (string)responseData["serial"];

                            string pack = (string)responseData["pack"];

                            string pass = (string)responseData["pass"];

                            DateTime.TryParseExact((responseData["expiration_date"]).AsString, __DATETIME_FORMAT, cultureInfo, DateTimeStyles.None, out DateTime expirationDateLicense);

                            // The key is the fixed prefix plus the lower-cased application name,
                            // and it must equal the name given to AddProduct for the serial to
                            // join an existing entry. For example, "Viewer" becomes the prefix
                            // followed by "viewer".
                            string fullProductName = $"ZALRAZO.Unity.{responseData["application_name"].value.ToLower()}";

                            string applicationID = (responseData["application_identifier"].value).ToString();
                            // A missing or non-numeric identifier parses to 0, and the check below
                            // then skips the whole entry, so such serials never reach
                            // licenseStates or the cache.
                            int.TryParse(applicationID, out int licenseApplicationId);


                            if (licenseApplicationId > 0)
                            {
                                // System names are upper-cased by the helper before being stored
                                // on the serial and in the cache.
                                List<string> systems = GetSystemsFromJSONNode((responseData["features"].AsObject)["system"].AsArray);

                                LicenseData licensedProduct = licenseStates.FirstOrDefault(ld => ld.fullProductName == fullProductName);
                                if (licensedProduct == null)
                                {
                                    // A product the server reports but nobody registered is added
                                    // here, taking its partner ID from the response and starting
                                    // with needRevalidation cleared.
                                    licensedProduct = new LicenseData { fullProductName = fullProductName, partnerID = (responseData["partner"].value).ToString(), needRevalidation = false };
                                    if (!int.TryParse(applicationID, out licensedProduct.applicationID))
                                    {
                                        licensedProduct.applicationID = 0;
                                    }
                                    licenseStates.Add(licensedProduct);
                                }
                                // serialValidated starts true but is reset just below whenever the
                                // entry's application ID is positive.
                                var serialData = new SerialData
                                {
                                    serial = serial,
                                    licenseState = ApplicationLicenseState.exists,
                                    serialValidated = true,
                                    remainingActivations = responseData["remaining_activation"].AsInt,
                                    passRemainingActivations = responseData["pass_remaining_activation"].AsInt,
                                    passId = pass,
                                    packID = pack,
                                    systems = systems
                                };
                                // bool.TryParse is case-insensitive, so "false" or "False" becomes
                                // an empty pack ID, while "true" and any non-boolean text are kept
                                // unchanged.
                                if (!string.IsNullOrEmpty(serialData.packID))
                                {
                                    if (bool.TryParse(serialData.packID, out bool res2))
                                    {
                                        if (!res2)
                                        {
                                            serialData.packID = string.Empty;
                                        }
                                    }
                                }
                                // Same normalisation as for the pack: a "false" pass becomes
                                // empty, which GetSerialsAndApplicationForRequest then treats as
                                // "no pass".
                                if (!string.IsNullOrEmpty(serialData.passId))
                                {
                                    if (bool.TryParse(serialData.passId, out bool res3))
                                    {
                                        if (!res3)
                                        {
                                            serialData.passId = string.Empty;
                                        }
                                    }
                                }
                                licensedProduct.serials.Add(serialData);

                                // Entries created above always have a positive ID here, so their
                                // serials end up unvalidated. Only a product registered through
                                // AddProduct with ID 0 keeps serialValidated true.
                                if (licensedProduct.applicationID > 0)
                                {
                                    // Si on a un identifiant d'app dans les données, on sait que la licence a besoin d'un refresh
                                    serialData.serialValidated = false;
                                }

                                // Only the hardware record whose identifier equals this machine's
                                // writes a cache entry. Its date becomes the last validation date
                                // and validity_days is passed along; the loop stops at the first
                                // match.
                                var jsonHardwares = responseData["hardwares"].AsObject;
                                if (jsonHardwares != null)
                                {
                                    for (int j = 0; j < jsonHardwares.count; j++)
                                    {
                                        var jsonHardware = jsonHardwares[j].AsObject;
                                        string currentHardwareIdentifier = (jsonHardware["hardware_identifier"].value).ToString();
                                        if (currentHardwareIdentifier == hardwareID)
                                        {
                                            _ = DateTime.TryParseExact((jsonHardware["date"]).AsString, __DATETIME_FORMAT, cultureInfo, DateTimeStyles.None, out DateTime lastValidationDate);
                                            _cache.UpdateElement(fullProductName, hardwareID, serial, pack, expirationDateLicense, lastValidationDate, systems, (jsonHardware["validity_days"]).AsInt);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        res = true;
                    }
                    else
                    {
                        var dataNode = errorNode["data"].AsObject;
                        // The server's code, message and exception details are formatted with
                        // rich-text tags for display and passed to stepEvent only; the method then
                        // returns false.
                        stepEvent?.Invoke($"<b>Erreur :</b>\n<indent=10%>Code=<b><color=#FFEF6B>{errorNode["code"].value}</color></b></indent>\n<indent=10%>Message=<b><color=#FFEF6B>{errorNode["message"].value}</color></b></indent>\n<indent=10%>Exception=<color=#FFEF6B>{dataNode["name"].value}</color></indent>\n<indent=10%>Exception message=<color=#FFEF6B>{dataNode["message"].value}</color></indent>");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Refreshes all licenses from the server, then activates one serial per product in a
        /// single batch. It returns false when the listing fails, when no product has a serial to
        /// send, or when the activation call throws. Otherwise it returns true unless the final
        /// parse code is CriticalError.
        /// </summary>
        public static async Task<bool> RunNetworkActivationForAllLicenses(HttpClient client, StringEvent stepEvent)
        {
            bool res = false;
            stepEvent?.Invoke("Récupération des licences depuis le serveur");
            string hardwareID = HardwareInformation.GetHardwareIdentifier();
            if (await GetLicenses(client, hardwareID, stepEvent))
            {
                List<string> serials = new List<string>(licenseStates.Count);
                List<int> applicationIDsToValidate = new List<int>(licenseStates.Count);

                // Without the flags every product with at least one serial contributes, preferring
                // a serial that carries a pass.
                GetSerialsAndApplicationForRequest(serials, applicationIDsToValidate);
                if (serials.Count > 0)
                {
                    var jsonBatch = GetPassBatchJSON(serials.ToArray());
                    stepEvent?.Invoke("Activation des licences...");
                    HttpResponseMessage response = null;
                    try
                    {
                        response = await SoftwareLicenseApi.Activate(client, hardwareID, jsonBatch);
                    }
                    catch (Exception)
                    {
                        // Normally, it should work because we have requested informations with success
                        // Who knows...
                        response = null;
                        stepEvent?.Invoke("Erreur lors de la requête d'activation");
                    }
                    if (response != null)
                    {
                        stepEvent?.Invoke("Lecture des données...");
                        int result = await ParseFullResponseMessage(response, hardwareID, applicationIDsToValidate.ToArray(), stepEvent);
                        // Result can br OK (2) or no criticalError (1), no matter at this point
                        if (result == 1)
                        {
                            // There was a warning
                            result = await RunNetworkValidationForEmptyLicenses(client, hardwareID, stepEvent);
                        }
                        res = result != (int)JSONValidationResult.CriticalError;
                        stepEvent?.Invoke("Activation des licences... OK !");
                    }
                }
            }
            else
            {
                stepEvent?.Invoke("Impossible de récupérer les licences sur le serveur");
            }
            return res;
        }

        /// <summary>
        /// Uses the serials already in memory, typically from ValidateLicencesFromCache, and sends
        /// only products flagged needRevalidation; nothing is fetched first. No try/catch surrounds
        /// the call, so a failing request propagates to the caller. It returns false when no
        /// product is flagged.
        /// </summary>
        public static async Task<bool> RunNetworkActivationForExpiredLicenses(HttpClient client, StringEvent stepEvent)
        {
            bool res = false;
            string hardwareID = HardwareInformation.GetHardwareIdentifier();

            List<string> serials = new List<string>(licenseStates.Count);
            List<int> applicationIDsToValidate = new List<int>(licenseStates.Count);

            GetSerialsAndApplicationForRequest(serials, applicationIDsToValidate, true);
            if (serials.Count > 0)
            {
                var jsonBatch = GetPassBatchJSON(serials.ToArray());
                stepEvent?.Invoke("Activation des licences...");
                int result = await ParseFullResponseMessage(await SoftwareLicenseApi.Activate(client, hardwareID, jsonBatch), hardwareID, applicationIDsToValidate.ToArray(), stepEvent);
                // Result can br OK (2) or no criticalError (1), no matter at this point
                res = result != (int)JSONValidationResult.CriticalError;
                stepEvent?.Invoke("Activation des licences... OK !");
            }
            return res;
        }

        /// <summary>
        /// Same sequence as RunNetworkActivationForAllLicenses but calls the validate endpoint and
        /// does no follow-up pass on a warning.
        /// </summary>
        public static async Task<bool> RunNetworkValidationForAllLicenses(HttpClient client, StringEvent stepEvent)
        {
            bool res = false;
            stepEvent?.Invoke("Récupération des licences depuis le serveur");
            string hardwareID = HardwareInformation.GetHardwareIdentifier();
            if (await GetLicenses(client, hardwareID, stepEvent))
            {
                List<string> serials = new List<string>(licenseStates.Count);
                List<int> applicationIDsToValidate = new List<int>(licenseStates.Count);

                GetSerialsAndApplicationForRequest(serials, applicationIDsToValidate);

                if (serials.Count > 0)
                {
                    var jsonBatch = GetPassBatchJSON(serials.ToArray());
                    stepEvent?.Invoke("Validation des licences...");
                    HttpResponseMessage response = null;
                    try
                    {
                        response = await SoftwareLicenseApi.Validate(client, hardwareID, jsonBatch);
                    }
                    catch (Exception)
                    {
                        // Normally, it should work because we have requested informations with success
                        // Who knows...
                        response = null;
                        stepEvent?.Invoke("Erreur lors de la requête de validation");
                    }

                    if (response != null)
                    {
                        int result = await ParseFullResponseMessage(response, hardwareID, applicationIDsToValidate.ToArray(), stepEvent);
                        res = result != (int)JSONValidationResult.CriticalError;
                        stepEvent?.Invoke("Validation des licences... OK !");
                    }
                }
            }
            else
            {
                stepEvent?.Invoke("Impossible de récupérer les licences sur le serveur");
            }
            return res;
        }

        /// <summary>
        /// Validates only products whose chosen serial is still in the exists state. It returns 0
        /// when none qualify, and otherwise the integer code from ParseFullResponseMessage. Request
        /// failures are not caught here.
        /// </summary>
        public static async Task<int> RunNetworkValidationForEmptyLicenses(HttpClient client, string hardwareID, StringEvent stepEvent)
        {
            int res = 0;
            List<string> serials = new List<string>(licenseStates.Count);
            List<int> applicationIDsToValidate = new List<int>(licenseStates.Count);

            GetSerialsAndApplicationForRequest(serials, applicationIDsToValidate, false, true);

            if (serials.Count > 0)
            {
                var jsonBatch = GetPassBatchJSON(serials.ToArray());
                stepEvent?.Invoke("Validation des licences manquantes...");
                res = await ParseFullResponseMessage(await SoftwareLicenseApi.Validate(client, hardwareID, jsonBatch), hardwareID, applicationIDsToValidate.ToArray(), stepEvent);
            }
            return res;
        }

        /// <summary>
        /// Applies a batch reply to every product whose application ID was requested. It matches
        /// the reply entry by application ID and the serial by its string. It sets states and
        /// counters, writes license files for activated serials, and saves the cache once at the
        /// end. The returned integer is a JSONValidationResult value.
        /// </summary>
        public static async Task<int> ParseFullResponseMessage(HttpResponseMessage response, string hardwareID, int[] askedApplicationIDs, StringEvent stepEvent)
        {
            JSONValidationResult res = JSONValidationResult.Ok;
            var data = Data.CreateAllDataFromHttpResponse(response);
            // Later Warning assignments replace this value. CriticalError therefore survives only
            // if no requested product is found in licenseStates and the cache save succeeds.
            if (data.Length <= 0)
            {
                // Something very wrong happened
                res = JSONValidationResult.CriticalError;
            }

            int checkedCount = 0;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                // Products not in the request are skipped, so their serial states and last
                // messages stay as they were.
                if (!askedApplicationIDs.Any(x => x == licenseStates[i].applicationID))
                {
                    continue;
                }
                stepEvent?.Invoke($"Vérification des licences {checkedCount + 1}/{askedApplicationIDs.Length}...");

                // The first reply entry with the same application ID is used; further entries for
                // that ID are ignored.
                var validationData = data.FirstOrDefault(x => x.applicationID == licenseStates[i].applicationID);


                var currentLicenseData = licenseStates[i];

                bool shouldActivateAgain = false;

                if (validationData != null)
                {
                    currentLicenseData.lastHttpMessage = validationData.lastHttpMessageID;
                }
                else
                {
                    // License not found
                    res = JSONValidationResult.Warning;
                    // A requested product missing from the reply is recorded as not found, which
                    // the switch below maps to noLicense.
                    currentLicenseData.lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                }

                ApplicationLicenseState licenseState;
                switch (currentLicenseData.lastHttpMessage)
                {
                    case HttpMessageID.None:
                    case HttpMessageID.LICENSE_NOT_FOUND:
                        licenseState = ApplicationLicenseState.noLicense;
                        break;
                    case HttpMessageID.HARDWARE_NOT_FOUND:
                    case HttpMessageID.SERIAL_EXPIRED:
                    case HttpMessageID.SERIAL_TOO_MANY_ACTIVATION:
                    case HttpMessageID.SERIAL_NOT_ACTIVATED_ON_HARDWARE:
                    case HttpMessageID.ALL_SERIALS_DEACTIVATED_ON_HARDWARE:
                    case HttpMessageID.SERIAL_DEACTIVATED_ON_HARDWARE:
                        licenseState = ApplicationLicenseState.exists;
                        break;
                    // These cases are reached only with a non-null validationData, because a
                    // missing entry was set to LICENSE_NOT_FOUND above. The serial counts as
                    // activated only if the reply also carries a license string.
                    case HttpMessageID.SERIAL_ALREADY_ACTIVATED_ON_HARDWARE:
                    case HttpMessageID.SERIAL_ACTIVATED_ON_HARDWARE:
                    case HttpMessageID.SERIAL_UPDATED_ON_HARDWARE:
                        licenseState = string.IsNullOrEmpty(validationData.license_string) ? ApplicationLicenseState.exists : ApplicationLicenseState.activated;
                        shouldActivateAgain = true;
                        break;
                    default:
                        licenseState = ApplicationLicenseState.exists;
                        break;
                }

                SerialData data1 = null;
                if (validationData != null)
                {
                    // The reply's serial must exist in this product's list; otherwise nothing is
                    // updated and no file is written, because the cache update needs the local
                    // serial data.
                    data1 = currentLicenseData.serials.FirstOrDefault(x => x.serial == validationData.serial);
                }

                if (data1 != null)
                {
                    // This serial has been asked
                    data1.licenseState = licenseState;
                    // Only activated-type replies mark the serial validated. Any other outcome
                    // leaves it false, so ValidateLicenseData will query the server again for that
                    // serial.
                    data1.serialValidated = shouldActivateAgain;
                    // Negative counts are treated as "not supplied" and keep the previous local
                    // values.
                    if (validationData.remainingActivation >= 0)
                    {
                        data1.remainingActivations = validationData.remainingActivation;
                    }
                    if (validationData.passRemainingActivations >= 0)
                    {
                        data1.passRemainingActivations = validationData.passRemainingActivations;
                    }
                }
                else
                {
                    shouldActivateAgain = false;
                }

                if (shouldActivateAgain)
                {
                    try
                    {
                        // The cast to ushort keeps only the low 16 bits, so IDs above 65535 wrap;
                        // 70000, for example, becomes 4464. A failed write only downgrades the
                        // result to Warning, and the cache entry is still updated.
                        bool success = await validationData.SaveToFile(LicensePaths.GetLicenseFilePath((ushort)currentLicenseData.applicationID));
                        if (!success)
                        {
                            res = JSONValidationResult.Warning;
                        }
                        // The cache records the license and validation expiry dates taken from the
                        // reply, not from the earlier listing.
                        _cache.UpdateElement(currentLicenseData.fullProductName, hardwareID, data1.serial, data1.packID, validationData.expirationDateLicense, validationData.expirationDateValidation, data1.systems);
                    }
                    catch (Exception)
                    {
                        res = JSONValidationResult.Warning;
                    }
                }
                checkedCount++;
            }

            stepEvent?.Invoke("Sauvegarde des données...");

            try
            {
                // A single save after the loop persists all cache updates made for this batch; a
                // failure downgrades the result to Warning.
                await _cache.SaveCacheAsync();
            }
            catch (Exception)
            {
                res = JSONValidationResult.Warning;
            }

            return (int)res;
        }

        /// <summary>
        /// Selects the given serial on a product, appending it if new, and validates it against the
        /// server unless it is already marked validated. It records the resulting state on that
        /// serial and keeps, writes or deletes the license file. The returned state comes from
        /// NormalizeLicenseCurrentSerialIndex, not directly from the server reply.
        /// </summary>
        public static async Task<ApplicationLicenseState> ValidateLicenseData(HttpClient client, LicenseData licenseData, string serial, int remainingActivations, string hardwareIdentifier, List<string> systems, string pack)
        {
            LicenseData originalData = null;
            if (licenseData.currentSerialIndex >= 0)
            {
                // The snapshot copies the list, but it holds the same SerialData objects. Its
                // states are read below before the switch updates the current serial, so they
                // still reflect the values before this call.
                originalData = new LicenseData { currentSerialIndex = licenseData.currentSerialIndex, serials = new List<SerialData>(licenseData.serials), lastHttpMessage = licenseData.lastHttpMessage };
            }

            // After this block the index always points at a valid entry: either the first serial
            // with the same string or the one just appended.
            licenseData.currentSerialIndex = -1;
            if (licenseData.serials.Any(x => x.serial == serial))
            {
                for (int i = 0; i < licenseData.serials.Count; i++)
                {
                    if (licenseData.serials[i].serial == serial)
                    {
                        licenseData.currentSerialIndex = i;
                        licenseData.serials[i].remainingActivations = remainingActivations;
                        break;
                    }
                }
            }
            else
            {
                // The remaining-activation count from the caller replaces the stored one for an
                // existing serial, and seeds a new serial. A new serial starts unvalidated so the
                // request below is sent.
                var serialData = new SerialData { serial = serial, licenseState = ApplicationLicenseState.exists, serialValidated = false, remainingActivations = remainingActivations, systems = systems, packID = pack };
                if (!string.IsNullOrEmpty(serialData.packID))
                {
                    if (bool.TryParse(serialData.packID, out bool res))
                    {
                        if (!res)
                        {
                            serialData.packID = string.Empty;
                        }
                    }
                }
                licenseData.serials.Add(serialData);
                licenseData.currentSerialIndex = licenseData.serials.Count - 1;
            }

            HttpResponseMessage response = null;
            try
            {
                // Already validated serials skip the network call; exceptions are swallowed and
                // leave the response null, which is then treated as "not found".
                if (!licenseData.serials[licenseData.currentSerialIndex].serialValidated)
                {
                    response = await SoftwareLicenseApi.Validate(client, licenseData.applicationID.ToString(), serial, hardwareIdentifier, HardwareInformation.GetSystemInformationsAsJson());
                }
            }
            catch (Exception)
            {
            }

            if (!licenseData.serials[licenseData.currentSerialIndex].serialValidated)
            {
                // The serial is marked validated whatever the outcome, so a repeated call for the
                // same serial does nothing until something resets the flag.
                licenseData.serials[licenseData.currentSerialIndex].serialValidated = true;

                if (response == null)
                {
                    licenseData.lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                    licenseData.serials[licenseData.currentSerialIndex].licenseState = ApplicationLicenseState.noLicense;
                }
                else
                {
                    Data responseData = null;
                    try
                    {
                        responseData = Data.CreateFromHttpResponse(response);
                        string filePath = LicensePaths.GetLicenseFilePath((ushort)licenseData.applicationID);
                        // A non-empty license string is written to the product's license file,
                        // replacing whatever was there.
                        if (!string.IsNullOrEmpty(responseData.license_string))
                        {
                            await responseData.SaveToFile(filePath);
                        }
                        else if (File.Exists(filePath))
                        {
                            // Careful here :
                            // In prev version, we overrided the license state in "validation" mode
                            // So we may have deteted an expired serial, the currentState would be "exists" but this would not be true if we are under another serial
                            // So we should only reset this license if any serial has state "activated"
                            if (originalData == null || (originalData != null && originalData.serials[originalData.currentSerialIndex].licenseState != ApplicationLicenseState.activated))
                            {
                                bool anySerialIsValid = false;
                                for (int i = 0; i < licenseStates.Count; i++)
                                {
                                    if (licenseStates[i].applicationID == licenseData.applicationID)
                                    {
                                        if (licenseStates[i].serials.Any(x => x.licenseState == ApplicationLicenseState.activated))
                                        {
                                            anySerialIsValid = true;
                                            break;
                                        }
                                    }
                                }

                                if (!anySerialIsValid)
                                {
                                    File.Delete(filePath);
                                }
                            }

                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Careful here :
                    // In prev version, we overrided the license state in "validation" mode
                    // So we may have deteted an expired serial, the currentState would be "exists" but this would not be true if we are under another serial
                    // So we should only reset this license if no serial has state "activated"
                    if (originalData == null || (originalData != null && originalData.serials[originalData.currentSerialIndex].licenseState != ApplicationLicenseState.activated))
                    {
                        if (responseData != null)
                        {
                            licenseData.lastHttpMessage = responseData.lastHttpMessageID;
                        }
                        else
                        {
                            licenseData.lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                        }
                    }

                    // When the previously selected serial was activated, lastHttpMessage keeps its
                    // old value and drives this switch instead of the new reply.
                    var currentSerialData = licenseData.serials[licenseData.currentSerialIndex];
                    ApplicationLicenseState licenseState;

                    switch (licenseData.lastHttpMessage)
                    {
                        case HttpMessageID.None:
                        case HttpMessageID.LICENSE_NOT_FOUND:
                            licenseState = ApplicationLicenseState.noLicense;
                            break;
                        case HttpMessageID.HARDWARE_NOT_FOUND:
                        case HttpMessageID.SERIAL_EXPIRED:
                        case HttpMessageID.SERIAL_TOO_MANY_ACTIVATION:
                        case HttpMessageID.SERIAL_NOT_ACTIVATED_ON_HARDWARE:
                        case HttpMessageID.ALL_SERIALS_DEACTIVATED_ON_HARDWARE:
                        case HttpMessageID.SERIAL_DEACTIVATED_ON_HARDWARE:
                            licenseState = ApplicationLicenseState.exists;
                            break;
                        case HttpMessageID.SERIAL_ALREADY_ACTIVATED_ON_HARDWARE:
                        case HttpMessageID.SERIAL_ACTIVATED_ON_HARDWARE:
                        case HttpMessageID.SERIAL_UPDATED_ON_HARDWARE:
                            licenseState = ApplicationLicenseState.activated;
                            break;
                        default:
                            licenseState = ApplicationLicenseState.exists;
                            break;
                    }
                    currentSerialData.licenseState = licenseState;
                }
            }
            // With zero or one serial the normaliser leaves the index alone and returns noLicense,
            // whatever state was just recorded.
            var result = NormalizeLicenseCurrentSerialIndex(licenseData);

            return result;
        }

        /// <summary>
        /// Activates the serial at serialIndex on the first product whose application ID matches.
        /// It returns false when no product matches or the index is past the end of that product's
        /// serials. A negative index is not caught by the range check and would throw on the list
        /// access.
        /// </summary>
        public static async Task<bool> ActivateSerial(HttpClient client, int manifestApplicationID, int serialIndex, StringEvent stepEvent = null)
        {
            bool res = false;

            string hardwareIdentifier = HardwareInformation.GetHardwareIdentifier();
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if ((serialIndex < licenseStates[i].serials.Count) && (licenseStates[i].applicationID == manifestApplicationID))
                {
                    // If is pack, find all LicenseData with same pass and validate all of them
                    if (licenseStates[i].serials[serialIndex].isPack)
                    {
                        for (int j = 0; j < licenseStates.Count; j++)
                        {
                            for (int k = 0; k < licenseStates[j].serials.Count; k++)
                            {
                                if (licenseStates[j].serials[k].serial == licenseStates[i].serials[serialIndex].serial)
                                {
                                    licenseStates[j].currentSerialIndex = k;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        licenseStates[i].currentSerialIndex = serialIndex;
                    }
                    // The serial and ID are taken from the product that matched, even when several
                    // products share the pack serial.
                    res = await ActivateLicenseInternal(client, licenseStates[i].serials[serialIndex].serial, licenseStates[i].applicationID, hardwareIdentifier, stepEvent);
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Sends an activation batch for a single serial and parses the reply for every product
        /// that holds it. Success requires exactly Ok, which is stricter than the batch methods,
        /// where a Warning still counts as success.
        /// </summary>
        static async Task<bool> ActivateLicenseInternal(HttpClient client, string serial, int applicationID, string hardwareIdentifier, StringEvent stepEvent)
        {
            bool res = false;
            stepEvent?.Invoke("Activation de la licence...");

            // GetPassBatchJSON matches serials case-insensitively, so the batch lists every
            // application holding this serial, for example each product in a pack.
            var jsonBatch = GetPassBatchJSON(serial);
            HttpResponseMessage response = null;
            try
            {
                response = await SoftwareLicenseApi.Activate(client, hardwareIdentifier, jsonBatch);
            }
            catch (Exception)
            {
                // Normally, it should work because we have requested informations with success
                // Who knows...
                response = null;
                stepEvent?.Invoke("Erreur lors de la requête d'activation");
            }

            if (response != null)
            {
                stepEvent?.Invoke("Lecture des données...");
                // Unlike the batch builder, this comparison is exact and case-sensitive, and each
                // product is added at most once.
                List<int> applicationIDs = new List<int>(licenseStates.Count);
                for (int i = 0; i < licenseStates.Count; i++)
                {
                    for (int j = 0; j < licenseStates[i].serials.Count; j++)
                    {
                        if (licenseStates[i].serials[j].serial == serial)
                        {
                            applicationIDs.Add(licenseStates[i].applicationID);
                            break;
                        }
                    }
                }
                int result = await ParseFullResponseMessage(response, hardwareIdentifier, applicationIDs.ToArray(), stepEvent);
                res = result == (int)JSONValidationResult.Ok;
                stepEvent?.Invoke("Activation de la licence... OK !");
            }
            return res;
        }

        /// <summary>
        /// Deactivates one serial of the first product with the given application ID on the given
        /// hardware and records the server message and resulting state. It returns true whenever
        /// any response was received, whatever the message. A missing response sets
        /// LICENSE_NOT_FOUND and returns false.
        /// </summary>
        public static async Task<bool> DeactivateLicense(HttpClient client, int manifestApplicationID, int serialIndex, string hardwareID)
        {
            bool res = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    // The current index is set before the call; the normaliser at the end may move
                    // it again when the product has more than one serial.
                    licenseStates[i].currentSerialIndex = serialIndex;

                    HttpResponseMessage response = null;
                    try
                    {
                        response = await SoftwareLicenseApi.Deactivate(client, manifestApplicationID.ToString(), licenseStates[i].serials[serialIndex].serial, hardwareID, HardwareInformation.GetSystemInformationsAsJson());
                    }
                    catch (Exception)
                    {
                    }

                    if (response == null)
                    {
                        licenseStates[i].lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                    }
                    else
                    {
                        Data data = null;
                        try
                        {
                            data = Data.CreateFromHttpResponse(response);
                        }
                        catch (Exception)
                        {
                        }


                        if (data != null)
                        {
                            licenseStates[i].lastHttpMessage = data.lastHttpMessageID;
                        }
                        else
                        {
                            licenseStates[i].lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                        }

                        bool resetCache = false;

                        ApplicationLicenseState licenseState;
                        switch (licenseStates[i].lastHttpMessage)
                        {
                            case HttpMessageID.None:
                            case HttpMessageID.LICENSE_NOT_FOUND:
                                licenseState = ApplicationLicenseState.noLicense;
                                break;
                            // Only a confirmed deactivation frees a local activation slot and
                            // drops the product's cache entry.
                            case HttpMessageID.SERIAL_DEACTIVATED_ON_HARDWARE:
                                resetCache = true;
                                licenseState = ApplicationLicenseState.exists;
                                break;
                            case HttpMessageID.HARDWARE_NOT_FOUND:
                            case HttpMessageID.SERIAL_EXPIRED:
                            case HttpMessageID.SERIAL_TOO_MANY_ACTIVATION:
                            case HttpMessageID.SERIAL_NOT_ACTIVATED_ON_HARDWARE:
                            case HttpMessageID.ALL_SERIALS_DEACTIVATED_ON_HARDWARE:
                                licenseState = ApplicationLicenseState.exists;
                                break;
                            case HttpMessageID.SERIAL_ALREADY_ACTIVATED_ON_HARDWARE:
                            case HttpMessageID.SERIAL_ACTIVATED_ON_HARDWARE:
                            case HttpMessageID.SERIAL_UPDATED_ON_HARDWARE:
                                licenseState = ApplicationLicenseState.activated;
                                break;
                            default:
                                licenseState = ApplicationLicenseState.exists;
                                break;
                        }

                        licenseStates[i].serials[serialIndex].licenseState = licenseState;

                        var serial = licenseStates[i].serials[serialIndex].serial;

                        if (resetCache)
                        {
                            var data1 = licenseStates[i].serials.FirstOrDefault(x => x.serial == serial);
                            if (data1 != null)
                            {
                                // The lookup finds the first serial with that string, which is the
                                // one at serialIndex unless the same serial appears earlier in the
                                // list.
                                data1.remainingActivations++;
                            }
                            _cache.RemoveElement(licenseStates[i].fullProductName);
                        }

                        if (resetCache)
                        {
                            // Saved synchronously so the removed entry is gone from disk before
                            // the method returns.
                            _cache.SaveCache();
                        }
                        res = true;
                    }

                    _ = NormalizeLicenseCurrentSerialIndex(licenseStates[i]);
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Collects every distinct serial across all products and sends one deactivation batch for
        /// this machine. The reply body is read and discarded. The cache file is deleted afterwards
        /// even when the request failed, while licenseStates stays as it was.
        /// </summary>
        public static async Task<bool> DeactivateAllLicenses(HttpClient client, StringEvent stepEvent)
        {
            bool res = false;
            stepEvent?.Invoke("Récupération de l'identifiant matériel");
            string hardwareID = HardwareInformation.GetHardwareIdentifier();
            if (licenseStates != null)
            {
                List<string> serialsToDeactivate = new List<string>(licenseStates.Count);
                for (int i = 0; i < licenseStates.Count; i++)
                {
                    for (int j = 0; j < licenseStates[i].serials.Count; j++)
                    {
                        if (!serialsToDeactivate.Contains(licenseStates[i].serials[j].serial))
                        {
                            serialsToDeactivate.Add(licenseStates[i].serials[j].serial);
                        }
                    }
                }
                // GetPassBatchJSON binds each application ID once, to the first collected serial
                // it holds, so a product's later serials are not sent unless another application
                // carries them.
                var jsonBatch = GetPassBatchJSON(serialsToDeactivate.ToArray());
                stepEvent?.Invoke($"Désactivation de {serialsToDeactivate.Count} licences");
                HttpResponseMessage response = null;
                try
                {
                    response = await SoftwareLicenseApi.Deactivate(client, hardwareID, jsonBatch);
                }
                catch (Exception)
                {
                }

                if (response != null)
                {
                    _ = await response.Content.ReadAsStringAsync();
                }

            }
            stepEvent?.Invoke("Nettoyage du cache...");
            _cache?.DeleteFile();
            return res;
        }

        /// <summary>
        /// Re-fetches the licenses for one application ID and rebuilds that product's serials. Each
        /// serial is validated in turn and its state is recorded, and the product's cache entry is
        /// updated or removed after each serial. Any exception ends the method silently.
        /// </summary>
        public static async Task<bool> UpdateLicenseData(HttpClient client, int manifestApplicationID, string applicationReference)
        {
            bool res = false;
            try
            {
                var licenseData = GetApplicationLicenseData(manifestApplicationID);
                if (licenseData == null)
                {
                    AddProduct($"ZALRAZO.Unity.{GetProductFullName(applicationReference, true)}", manifestApplicationID);
                }


                string url = $"/api/license/v1/identifier/{manifestApplicationID}/Licenses";
                HttpResponseMessage response = await OdooRequests.PostAsync(client, url, "{}");
                if (response != null)
                {
                    JSONNode jsonNode = JSON.Parse(response.Content.ReadAsStringAsync().Result);
                    JSONNode errorNode = jsonNode["error"].AsObject;
                    if ((errorNode == null) || !(errorNode.count > 0))
                    {
                        JSONNode resultNode = jsonNode["result"].AsObject;

                        // The product's data is emptied through its Clear method before the new
                        // serials are added.
                        licenseData.Clear();
                        string hardwareID = HardwareInformation.GetHardwareIdentifier();
                        int i = 0;
                        while (i < resultNode.count)
                        {
                            var responseData = resultNode[i].AsObject;
                            string serial = (string)responseData["serial"];
                            var jsonHardwares = responseData["hardwares"].AsObject;

                            var systemNode = responseData["features"].AsObject;
                            var systemsJsonArray = systemNode["system"].AsArray;
                            var systems = GetSystemsFromJSONNode(systemsJsonArray);

                            var serialData = new SerialData { serial = serial, serialValidated = false, remainingActivations = (responseData["remaining_activation"]).AsInt, systems = systems };
                            // Each serial becomes current just before it is validated, so after
                            // the loop the last serial is current until the normaliser below runs.
                            licenseData.currentSerialIndex = licenseData.serials.Count;
                            licenseData.serials.Add(serialData);
                            response = null;
                            try
                            {
                                response = await SoftwareLicenseApi.Validate(client, licenseData.applicationID.ToString(), serial, hardwareID, HardwareInformation.GetSystemInformationsAsJson());
                            }
                            catch (Exception)
                            {
                            }

                            if (response == null)
                            {
                                licenseData.lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                                serialData.licenseState = ApplicationLicenseState.noLicense;
                            }
                            else
                            {
                                Data responseData2 = null;
                                try
                                {
                                    responseData2 = Data.CreateFromHttpResponse(response);
                                }
                                catch (Exception)
                                {
                                }

                                if (responseData2 != null)
                                {
                                    licenseData.lastHttpMessage = responseData2.lastHttpMessageID;
                                }
                                else
                                {
                                    licenseData.lastHttpMessage = HttpMessageID.LICENSE_NOT_FOUND;
                                }

                                var cultureInfo = CultureInfo.InvariantCulture;
                                DateTime lastValidationDate = DateTime.UtcNow;
                                // The expiry date comes from the listing entry, not from the
                                // validation reply.
                                DateTime.TryParseExact((responseData["expiration_date"]).AsString, __DATETIME_FORMAT, cultureInfo, DateTimeStyles.None, out DateTime expirationDateLicense);

                                ApplicationLicenseState licenseState;

                                switch (licenseData.lastHttpMessage)
                                {
                                    case HttpMessageID.None:
                                    case HttpMessageID.LICENSE_NOT_FOUND:
                                        licenseState = ApplicationLicenseState.noLicense;
                                        // Unlike the other state mappings in this class, only the
                                        // messages listed here remove the cache entry. Others,
                                        // such as HARDWARE_NOT_FOUND, fall to default and keep it.
                                        _cache.RemoveElement(licenseData.fullProductName);
                                        break;
                                    case HttpMessageID.SERIAL_EXPIRED:
                                    case HttpMessageID.SERIAL_TOO_MANY_ACTIVATION:
                                    case HttpMessageID.SERIAL_NOT_ACTIVATED_ON_HARDWARE:
                                    case HttpMessageID.SERIAL_DEACTIVATED_ON_HARDWARE:
                                        licenseState = ApplicationLicenseState.exists;
                                        _cache.RemoveElement(licenseData.fullProductName);
                                        break;
                                    case HttpMessageID.SERIAL_ALREADY_ACTIVATED_ON_HARDWARE:
                                    case HttpMessageID.SERIAL_ACTIVATED_ON_HARDWARE:
                                    case HttpMessageID.SERIAL_UPDATED_ON_HARDWARE:
                                        licenseState = ApplicationLicenseState.activated;
                                        // The cache is refreshed only when this machine appears
                                        // among the serial's hardware records. Its record date
                                        // becomes the last validation date, or DateTime.MinValue
                                        // if it does not parse.
                                        if (jsonHardwares != null)
                                        {
                                            for (int j = 0; j < jsonHardwares.count; j++)
                                            {
                                                var jsonHardware = jsonHardwares[j].AsObject;
                                                string currentHardwareIdentifier = (jsonHardware["hardware_identifier"].value).ToString();
                                                if (currentHardwareIdentifier == hardwareID)
                                                {
                                                    _ = DateTime.TryParseExact((jsonHardware["date"]).AsString, __DATETIME_FORMAT, cultureInfo, DateTimeStyles.None, out lastValidationDate);
                                                    _cache.UpdateElement(licenseData.fullProductName, hardwareID, serialData.serial, serialData.packID, expirationDateLicense, lastValidationDate, systems);
                                                    break;
                                                }
                                            }
                                        }
                                        break;
                                    default:
                                        licenseState = ApplicationLicenseState.exists;
                                        break;
                                }
                                serialData.licenseState = licenseState;
                                // Saved after every serial, so the file on disk reflects progress
                                // even if a later request throws.
                                _cache.SaveCache();
                            }
                            i++;
                        }
                    }
                    else
                    {
                        var dataNode = errorNode["data"].AsObject;
                    }
                }
                _ = NormalizeLicenseCurrentSerialIndex(licenseData);
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Chooses the current serial by priority. The first activated serial wins at once;
        /// otherwise the last serial in the exists state is chosen. If neither is present, the
        /// index is unchanged and noLicense is returned. For example, [exists, noLicense, exists]
        /// gives index 2 and exists, and [exists, activated, exists] gives index 1 and activated.
        /// Lists of zero or one serial are left untouched and return noLicense.
        /// </summary>
        static ApplicationLicenseState NormalizeLicenseCurrentSerialIndex(LicenseData licenseData)
        {
            ApplicationLicenseState res = ApplicationLicenseState.noLicense;
            if (licenseData.serials.Count > 1)
            {
                for (int i = 0; i < licenseData.serials.Count; i++)
                {
                    if (licenseData.serials[i].licenseState == ApplicationLicenseState.activated)
                    {
                        licenseData.currentSerialIndex = i;
                        res = ApplicationLicenseState.activated;
                        break;
                    }
                    else if (licenseData.serials[i].licenseState == ApplicationLicenseState.exists)
                    {
                        licenseData.currentSerialIndex = i;
                        res = ApplicationLicenseState.exists;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Looks only at the first product with the ID and requires a serial in the exists state,
        /// so a product whose serials are all activated returns false.
        /// </summary>
        public static bool CheckLicenseExists(int manifestApplicationID)
        {
            bool hasLicense = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    hasLicense = licenseStates[i].serials.Any(x => x.licenseState == ApplicationLicenseState.exists);
                    break;
                }
            }
            return hasLicense;
        }

        /// <summary>
        /// Unlike CheckLicenseExists, this keeps scanning further products with the same ID until
        /// one has a serial with a positive count.
        /// </summary>
        public static bool HasRemainingActivations(int manifestApplicationID)
        {
            bool hasRemaining = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    hasRemaining = licenseStates[i].serials.Any(r => r.remainingActivations > 0);
                    if (hasRemaining)
                    {
                        break;
                    }
                }
            }
            return hasRemaining;
        }

        /// <summary>
        /// Keeps scanning products with the same ID until one is flagged. The flag is set by
        /// ValidateLicencesFromCache and cleared for products that GetLicenses creates.
        /// </summary>
        public static bool NeedRevalidation(int manifestApplicationID)
        {
            bool needReadivation = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    needReadivation = licenseStates[i].needRevalidation;
                    if (needReadivation)
                    {
                        break;
                    }
                }
            }
            return needReadivation;
        }

        public static bool NeedAtLeastOneRevalidation()
        {
            bool needReadivation = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].needRevalidation)
                {
                    needReadivation = true;
                    break;
                }
            }
            return needReadivation;
        }

        /// <summary>
        /// Based on the last server message stored on the product, not on any date, so it reflects
        /// only the latest request that updated that product.
        /// </summary>
        public static bool IsSerialExpired(int manifestApplicationID)
        {
            bool isSerialExpired = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    isSerialExpired = licenseStates[i].lastHttpMessage == HttpMessageID.SERIAL_EXPIRED;
                    if (isSerialExpired)
                    {
                        break;
                    }
                }
            }
            return isSerialExpired;
        }

        /// <summary>
        /// True only for an activated serial on which ContainsSystem accepts the given system. The
        /// search stops at the first product that has one.
        /// </summary>
        public static bool CheckLicenseActivated(int manifestApplicationID, string system)
        {
            bool hasLicense = false;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    for (int j = 0; j < licenseStates[i].serials.Count; j++)
                    {
                        if (licenseStates[i].serials[j].licenseState == ApplicationLicenseState.activated && licenseStates[i].serials[j].ContainsSystem(system))
                        {
                            hasLicense = true;
                            break;
                        }
                    }
                    if (hasLicense)
                    {
                        break;
                    }
                }
            }
            return hasLicense;
        }

        /// <summary>
        /// Builds serial states without the network. Each product with a cache entry gets one
        /// serial whose state the entry computes for this machine's hardware ID. The loop runs even
        /// if loading failed, using whatever the cache holds, and the load result is returned.
        /// </summary>
        public static async Task<bool> ValidateLicencesFromCache(StringEvent stepEvent)
        {
            bool cacheLoading = await _cache.LoadCache();
            stepEvent?.Invoke("Récupération de l'identifiant matériel");
            string hardwareID = HardwareInformation.GetHardwareIdentifier();
            for (int i = 0; i < licenseStates.Count; i++)
            {
                stepEvent?.Invoke($"Validation licences en mode hors ligne : {i + 1}/{licenseStates.Count}");
                var data = new SerialData();
                if (_cache.TryGetElement(licenseStates[i].fullProductName, out CacheEntry entry))
                {
                    data.systems = entry.systems;
                    data.licenseState = entry.GetLicenseState(hardwareID);
                    data.serial = entry.serial;
                    data.packID = entry.packID;

                    // Serials are appended, so calling this twice without ClearLicenseStates gives
                    // each product a second cached serial.
                    licenseStates[i].serials.Add(data);

                    // needRevalidation is recomputed only for serials not activated, becoming true
                    // once the local time reaches the entry's next validation date; an activated
                    // serial leaves the flag as it was.
                    if (data.licenseState != ApplicationLicenseState.activated)
                    {
                        if (DateTime.Now >= entry.nextValidationDate)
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
                    data.systems = new List<string>();
                }

            }

            return cacheLoading;
        }

        /// <summary>
        /// Picks at most one serial per product. A serial carrying a pass is preferred, otherwise
        /// the first serial. With checkRevalidationFlag only flagged products are considered, and
        /// with checkOnlyExistsLicenses the chosen serial must be in the exists state. Each
        /// qualifying product adds its application ID once.
        /// </summary>
        static void GetSerialsAndApplicationForRequest(List<string> serials, List<int> applicationIDs, bool checkRevalidationFlag = false, bool checkOnlyExistsLicenses = false)
        {
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (!checkRevalidationFlag || (licenseStates[i].needRevalidation && checkRevalidationFlag))
                {
                    SerialData data = licenseStates[i].serials.FirstOrDefault(x => !string.IsNullOrEmpty(x.passId));
                    if (data != null)
                    {
                        if (!checkOnlyExistsLicenses || (checkOnlyExistsLicenses && (data.licenseState == ApplicationLicenseState.exists)))
                        {
                            applicationIDs.Add(licenseStates[i].applicationID);
                            // A pass serial is often shared by several products, so it is added to
                            // the batch only once while each product still adds its own ID.
                            if (!serials.Contains(data.serial))
                            {
                                serials.Add(data.serial);
                            }
                        }
                    }
                    else if (licenseStates[i].serials.Count > 0)
                    {
                        // Only the first serial is checked, so a product whose first serial is not
                        // in the exists state is left out even if a later serial is.
                        if (!checkOnlyExistsLicenses || (checkOnlyExistsLicenses && (licenseStates[i].serials[0].licenseState == ApplicationLicenseState.exists)))
                        {
                            applicationIDs.Add(licenseStates[i].applicationID);
                            serials.Add(licenseStates[i].serials[0].serial);
                        }
                    }
                }

            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Returns the first product with the ID, or null when there is none.
        /// </summary>
        public static LicenseData GetApplicationLicenseData(int manifestApplicationID)
        {
            LicenseData res = null;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    res = licenseStates[i];
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and each product appears at most once in the
        /// result, in list order.
        /// </summary>
        public static LicenseData[] GetAllLicenseDatasWithSameSerial(string serial)
        {
            List<LicenseData> res = new List<LicenseData>(licenseStates.Count);
            for (int i = 0; i < licenseStates.Count; i++)
            {
                for (int j = 0; j < licenseStates[i].serials.Count; j++)
                {
                    if (licenseStates[i].serials[j].serial == serial)
                    {
                        res.Add(licenseStates[i]);
                        break;
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// The node must be non-null because its count is read directly; each value is upper-cased,
        /// so later comparisons see names like "WINDOWS" rather than "Windows".
        /// </summary>
        static List<string> GetSystemsFromJSONNode(JSONNode systemsNode)
        {
            var res = new List<string>(systemsNode.count);
            for (int i = 0; i < systemsNode.count; i++)
            {
                res.Add((systemsNode[i].value).ToUpper());
            }
            return res;
        }
        #endregion

        #region Static

        /// <summary>
        /// With removeVersionTag the name first goes through GetLicenseApplicationName; the result
        /// uses the same prefix as the keys built in GetLicenses.
        /// </summary>
        public static string GetProductFullName(string productName, bool removeVersionTag = false)
        {
            if (removeVersionTag)
            {
                return $"ZALRAZO.Unity.{GetLicenseApplicationName(productName)}";
            }
            else
            {
                return $"ZALRAZO.Unity.{productName}";
            }
        }

        /// <summary>
        /// Remove last version tag (ex: toto v1.2.3 returns toto)
        /// </summary>
        /// <param name="manifestProductName"></param>
        /// <returns></returns>
        public static string GetLicenseApplicationName(string manifestProductName)
        {
            var res = string.Empty;

            try
            {
                // The group keeps the letters and digits that sit directly before a V or v
                // followed by a digit. For example, "Appv2" gives "App". When the group comes out
                // empty, the whole input is kept. A null input makes Regex.Match throw, which is
                // caught, so the method returns an empty string.
                res = Regex.Match(manifestProductName, $"(?<val>[aA-zZ0-9]*)[Vv]\\d+?").Groups["val"].Value;
                if (string.IsNullOrEmpty(res))
                {
                    res = manifestProductName;
                }
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Returns DateTime.MinValue when no product has the ID or its cache entry is missing; only
        /// the first matching product is consulted.
        /// </summary>
        public static DateTime GetNextValidationDate(int manifestApplicationID)
        {
            DateTime nextValidationDate = DateTime.MinValue;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    if (!_cache.TryGetElement(licenseStates[i].fullProductName, out CacheEntry entry))
                    {
                        break;
                    }
                    nextValidationDate = entry.nextValidationDate;
                    break;
                }
            }
            return nextValidationDate;
        }

        /// <summary>
        /// Same lookup as GetNextValidationDate but reads the license expiry stored in the cache
        /// entry.
        /// </summary>
        public static DateTime GetExpirationDate(int manifestApplicationID)
        {
            DateTime expirationDate = DateTime.MinValue;
            for (int i = 0; i < licenseStates.Count; i++)
            {
                if (licenseStates[i].applicationID == manifestApplicationID)
                {
                    if (!_cache.TryGetElement(licenseStates[i].fullProductName, out CacheEntry entry))
                    {
                        break;
                    }
                    expirationDate = entry.expirationDate;
                    break;
                }
            }
            return expirationDate;
        }

        /// <summary>
        /// Generate batch without null serials
        /// </summary>
        /// <param name="serialsToSend"></param>
        /// <returns></returns>
        public static JSONNode GetPassBatchJSON(params string[] serialsToSend)
        {
            // The batch starts from the machine's system-information JSON, and the serial map is
            // added under "data".
            var passBatch = HardwareInformation.GetSystemInformationsAsJson();
            var data = new JSONClass();
            var newApplicationIDs = new Dictionary<string, string>(licenseStates.Count);
            // Serials are taken in argument order, and each application ID is bound once, to the
            // first serial it holds, using case-insensitive matching. For example, serials
            // ["A","B"] with product 5 holding A and B and product 7 holding B give
            // {"5":"A","7":"B"}. Serials held by no product add nothing.
            for (int i = 0; i < serialsToSend.Length; i++)
            {
                foreach (var current in licenseStates)
                {
                    string key = current.applicationID.ToString();
                    if (newApplicationIDs.ContainsKey(key))
                    {
                        continue;
                    }
                    if (current.serials.Any(x => string.Equals(x.serial, serialsToSend[i], StringComparison.OrdinalIgnoreCase)))
                    {
                        data[key] = serialsToSend[i];
                        newApplicationIDs.Add(key, serialsToSend[i]);
                    }
                }
            }
            passBatch["data"] = data.AsObject;

            return passBatch;
        }

        #endregion
    }
}
