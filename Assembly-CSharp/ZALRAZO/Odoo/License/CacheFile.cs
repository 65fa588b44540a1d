/*
 * Keeps a per-session list of license records keyed by application reference ID, so a license need
 * not be checked again while a cached record is still valid. Records are added or refreshed with
 * UpdateElement and looked up with TryGetElement. CacheEntry.GetLicenseState then decides whether
 * a record still counts as activated. The whole list is written as a JSON object with a "cache"
 * array, then encrypted into the single file named by LicensesActivation.licenseCacheFile, and
 * LoadCache reverses that. The list starts null, so Clear or LoadCache must run before any other
 * member touches it.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Encryption;

namespace ZALRAZO.Odoo.License
{
    /// <summary>
    /// Licencias válidas durante una sesión
    /// </summary>
    internal class CacheFile
    {
        public List<CacheEntry> cache;

        public void DeleteFile()
        {
            // Any exception is swallowed. If the delete throws, Clear is skipped and the in-memory
            // records survive. If the file is absent, memory is left untouched as well.
            try
            {
                if (File.Exists(LicensesActivation.licenseCacheFile))
                {
                    File.Delete(LicensesActivation.licenseCacheFile);
                    Clear();
                }
            }
            catch (Exception) { }
        }

        public void UpdateElement(string appRefID, string hardwareID, string serial, string packID, DateTime expirationDate, DateTime lastValidationDate, List<string> systems, int validityDays)
        {
            // Only the first record with a matching appRefID is used. LoadCache does not
            // deduplicate, so later duplicates are ignored here.
            CacheEntry entry = cache.FirstOrDefault(c => c.appRefID == appRefID);
            if (entry == null)
            {
                // A new record keeps the caller's list object itself as its systems list.
                entry = new CacheEntry()
                {
                    appRefID = appRefID,
                    hardwareID = hardwareID,
                    packID = packID,
                    serial = serial,
                    expirationDate = expirationDate,
                    lastValidationDate = lastValidationDate,
                    validityDays = validityDays,
                    systems = systems,
                    nextValidationDate = lastValidationDate.AddDays(validityDays)
                };
                cache.Add(entry);
            }
            else
            {
                // An existing record keeps its appRefID. Every other field is overwritten, except
                // systems, which is merged below.
                entry.hardwareID = hardwareID;
                entry.packID = packID;
                entry.serial = serial;
                entry.expirationDate = expirationDate;
                entry.lastValidationDate = lastValidationDate;
                entry.validityDays = validityDays;
                // For example, with validityDays 7 the record is due for revalidation 7 days after
                // lastValidationDate. With 0 it is due at once.
                entry.nextValidationDate = lastValidationDate.AddDays(validityDays);
                // Systems are only added, never removed, so a system dropped by the caller stays
                // cached. Duplicates are filtered through ContainsSystem.
                for (int i = 0; i < systems.Count; i++)
                {
                    if(!entry.ContainsSystem(systems[i]))
                    {
                        entry.systems.Add(systems[i]);
                    }
                }
            }
        }

        public void UpdateElement(string appRefID, string hardwareID, string serial, string packID, DateTime expirationDate, DateTime validationDateLimit, List<string> systems)
        {
            var now = DateTime.UtcNow;
            // TimeSpan.Days truncates toward zero. A limit 2.5 days ahead gives 2, so revalidation
            // falls half a day before the limit. A limit already past gives zero or a negative
            // number, which is clamped to 0 below.
            int validityDays = (validationDateLimit - now).Days;
            UpdateElement(appRefID, hardwareID, serial, packID, expirationDate, now, systems, validityDays > 0 ? validityDays : 0);
        }

        public void RemoveElement(string appRefID)
        {
            CacheEntry entry = cache.FirstOrDefault(c => c.appRefID == appRefID);
            if (entry != null)
            {
                cache.Remove(entry);
            }
        }

        /// <summary>
        /// The capacity of 130 only presizes the list.
        /// </summary>
        public void Clear()
        {
            if (cache == null)
            {
                cache = new List<CacheEntry>(130);
            }
            else
            {
                cache.Clear();
            }
        }

        public void SaveCache()
        {
            // The key name "cache" must match the one LoadCache reads.
            JSONNode root = new JSONClass();
            JSONArray cacheElement = root["cache"].AsArray;
            for (int i = 0; i < cache.Count; i++)
            {
                JSONClass entryElement = cacheElement[i].AsObject;
                // Only the persisted fields are written. nextValidationDate is recomputed on load.
                cache[i].ToJSON(entryElement);
            }
            string savedCache = root.ToString(JSONFormat.prettyPrint);
            // The same fixed key must be passed to DecryptAsync in LoadCache.
            savedCache = Encrypter.Encrypt(savedCache, "PASS");
            // Overwrites the whole file with the current list.
            File.WriteAllText(LicensesActivation.licenseCacheFile, savedCache);
        }

        /// <summary>
        /// Same serialization as SaveCache, kept in step with it, but the file write is awaited.
        /// </summary>
        public async Task SaveCacheAsync()
        {
            JSONNode root = new JSONClass();
            JSONArray cacheElement = root["cache"].AsArray;
            for (int i = 0; i < cache.Count; i++)
            {
                JSONClass entryElement = cacheElement[i].AsObject;
                cache[i].ToJSON(entryElement);
            }
            string savedCache = root.ToString(JSONFormat.prettyPrint);
            savedCache = Encrypter.Encrypt(savedCache, "PASS");
            await File.WriteAllTextAsync(LicensesActivation.licenseCacheFile, savedCache);
        }

        public async Task<bool> LoadCache()
        {
            bool result = false;
            // Clearing first means a missing file yields false with an empty list. A read, decrypt
            // or parse failure throws, and may leave a partly filled list.
            Clear();

            string cacheFile = LicensesActivation.licenseCacheFile;
            if (File.Exists(cacheFile))
            {
                var rawCache = await File.ReadAllTextAsync(cacheFile);
                var decryptedCache = await Encrypter.DecryptAsync(rawCache, "PASS");
                JSONArray cacheElement = JSON.Parse(decryptedCache)["cache"].AsArray;
                for (int i = 0; i < cacheElement.count; i++)
                {
                    var entry = CacheEntry.FromJSON(cacheElement[i].AsObject);
                    cache.Add(entry);
                }
                result = true;
            }

            return result;
        }



        /// <summary>
        /// Returns false with entry set to null when no record matches.
        /// </summary>
        public bool TryGetElement(string appRefID, out CacheEntry entry)
        {
            entry = cache.FirstOrDefault(c => c.appRefID == appRefID);
            return entry != null;
        }
    }
    /// <summary>
    /// Usado para evitar consultar si una licencia esta activa durante una sesión
    /// </summary>
    internal class CacheEntry : IEquatable<string>
    {
        /// <summary>
        /// Starts non-null, so FromJSON and the merge in UpdateElement can append to it directly.
        /// </summary>
        public List<string> systems = new List<string>(10);
        public string appRefID;
        public string hardwareID;
        public string serial;
        public string packID;
        public DateTime expirationDate;
        public DateTime lastValidationDate;
        public DateTime nextValidationDate;
        public int validityDays;

        public void ToJSON(JSONNode parent)
        {
            parent["appRefID"] = this.appRefID;
            parent["packID"] = this.packID;
            parent["hardwareID"] = this.hardwareID;
            parent["serial"] = this.serial;
            // Dates are stored as raw ticks. Kind is not kept, so values come back as
            // unspecified-kind DateTimes.
            parent["expirationDate"].AsLong = this.expirationDate.Ticks;
            parent["lastValidationDate"].AsLong = this.lastValidationDate.Ticks;
            parent["validityDays"].AsInt = this.validityDays;
            JSONArray systemsElement = parent["systems"].AsArray;
            for (int i = 0; i < systems.Count; i++)
            {
                systemsElement[i] = systems[i];
            }
        }

        public static CacheEntry FromJSON(JSONNode parent)
        {
            CacheEntry entry = new CacheEntry();
            entry.appRefID = parent["appRefID"].value.ToString();
            entry.packID = parent["packID"].value.ToString();
            entry.hardwareID = parent["hardwareID"].value.ToString();
            entry.serial = parent["serial"].value.ToString();
            entry.lastValidationDate = new DateTime(parent["lastValidationDate"].AsLong);
            entry.validityDays = parent["validityDays"].AsInt;
            long expirationDate = parent["expirationDate"].AsLong;
            // A value of 0 or less maps to DateTime.MinValue, which GetLicenseState reads as no
            // expiry. This also keeps a negative tick count out of the DateTime constructor, which
            // would throw.
            if(expirationDate > 0)
            {
                entry.expirationDate = new DateTime(expirationDate);
            }
            else
            {
                entry.expirationDate = DateTime.MinValue;
            }
            entry.nextValidationDate = entry.lastValidationDate.AddDays(entry.validityDays);
            JSONArray systemsElement = parent["systems"].AsArray;
            for (int i = 0; i < systemsElement.count; i++)
            {
                entry.systems.Add(systemsElement[i].value.ToString());
            }

            return entry;
        }

        /// <summary>
        /// Any failed check returns exists rather than activated, so the caller treats the record
        /// as unusable. For example, with lastValidationDate at T and validityDays 3, a call at T+4
        /// days returns exists even if the expiry is a year away.
        /// </summary>
        public ApplicationLicenseState GetLicenseState(string hardwareIdentifier)
        {
            // A record is bound to the hardware ID it was cached with.
            if(this.hardwareID != hardwareIdentifier) { return ApplicationLicenseState.exists; }
            var now = DateTime.UtcNow;
            // Compared against UtcNow, matching the UtcNow that UpdateElement uses for
            // lastValidationDate.
            if(now > nextValidationDate) { return ApplicationLicenseState.exists; }
            if(expirationDate > DateTime.MinValue)
            {
                // A record validated after its own expiry is rejected even if the clock has been
                // set back.
                if(lastValidationDate > expirationDate || now > expirationDate) { return ApplicationLicenseState.exists; }
            }
            return ApplicationLicenseState.activated;
        }

        public bool ContainsSystem(string system)
        {
            return LicenseUtils.ContainsSystem(systems, system);
        }

        /// <summary>
        /// Two records are equal when their appRefID values match, whatever their other fields
        /// hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (obj == this) { return true; }
            CacheEntry item = obj as CacheEntry;
            if (item == null) { return false; }
            return appRefID == item.appRefID;
        }

        /// <summary>
        /// Lets a record be compared directly with an appRefID string.
        /// </summary>
        public bool Equals(string appRefID)
        {
            return this.appRefID == appRefID;
        }

        override public string ToString()
        {
            return appRefID;
        }

        override public int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
