/*
 * Keeps an in-memory list of license cache entries, keyed by appRefID, and stores it as encrypted
 * JSON at LicensesActivation.licenseCacheFile. LoadCache empties the list and refills it from the
 * decrypted file. SaveCache writes the whole list back, so changes made through UpdateElement or
 * RemoveElement reach disk only when SaveCache is called. Each CacheEntry works out its next
 * validation date from its last validation date plus its validity days. GetLicenseState checks
 * that date, the expiration date and the hardware identifier against the current UTC time to
 * choose between activated and exists.
 */
using ZALRAZO.Utils.JSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALRAZO.Launcher.License
{
    class CacheFile
    {
        /// <summary>
        /// Starts out null and is created by Clear or LoadCache, so one of them must run before
        /// UpdateElement, RemoveElement, SaveCache or TryGetElement.
        /// </summary>
        public List<CacheEntry> cache;

        public void DeleteFile()
        {
            try
            {
                if (File.Exists(LicensesActivation.licenseCacheFile))
                {
                    File.Delete(LicensesActivation.licenseCacheFile);
                    // The list is cleared only when a file was actually deleted; if no file
                    // existed, the in-memory entries are kept.
                    Clear();
                }
            }
            catch (Exception exc)
            {
                // Failures from the existence check or the delete are logged and not rethrown, so
                // callers get no signal that the delete failed.
                Debug.LogException(exc);
            }
        }

        /// <summary>
        /// Upserts by appRefID: with no match it adds a new entry that holds the given systems list
        /// itself, and with a match it overwrites every scalar field.
        /// </summary>
        public void UpdateElement(string appRefID, string hardwareID, string serial, string packID, DateTime expirationDate, DateTime lastValidationDate, List<string> systems, int validityDays)
        {
            CacheEntry entry = cache.FirstOrDefault(c => c.appRefID == appRefID);
            if (entry == null)
            {
                entry = new CacheEntry { appRefID = appRefID, hardwareID = hardwareID, packID = packID, serial = serial, expirationDate = expirationDate, lastValidationDate = lastValidationDate, validityDays = validityDays, systems = systems };
                // With validityDays 30, the next validation falls 30 days after
                // lastValidationDate; FromJSON applies the same rule when loading.
                entry.nextValidationDate = lastValidationDate.AddDays(validityDays);
                cache.Add(entry);
            }
            else
            {
                entry.hardwareID = hardwareID;
                entry.packID = packID;
                entry.serial = serial;
                entry.expirationDate = expirationDate;
                entry.lastValidationDate = lastValidationDate;
                entry.validityDays = validityDays;
                entry.nextValidationDate = lastValidationDate.AddDays(validityDays);
                // Systems are merged instead of replaced: ones already stored stay, and only names
                // not yet present are appended, so repeated updates add no duplicates.
                for (int i = 0; i < systems.Count; i++)
                {
                    if (!entry.systems.Contains(systems[i]))
                    {
                        entry.systems.Add(systems[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Turns an absolute limit into whole days from now and records now as the last validation
        /// time.
        /// </summary>
        public void UpdateElement(string appRefID, string hardwareID, string serial, string packID, DateTime expirationDate, DateTime validationDateLimit, List<string> systems)
        {
            DateTime now = DateTime.UtcNow;
            // TimeSpan.Days truncates, so a limit 36 hours ahead gives 1 and a limit already past
            // gives a negative number, which is then clamped to 0.
            int validityDays = (validationDateLimit - now).Days;
            // With 0 days the next validation date equals now, so GetLicenseState reports exists
            // as soon as the clock moves past it.
            UpdateElement(appRefID, hardwareID, serial, packID, expirationDate, now, systems, validityDays > 0 ? validityDays : 0);
        }

        public void RemoveElement(string appRefID)
        {
            // Only the first entry with a matching appRefID is removed.
            CacheEntry entry = cache.FirstOrDefault(c => c.appRefID == appRefID);
            if (entry != null)
            {
                cache.Remove(entry);
            }
        }

        public void Clear()
        {
            if (cache == null)
            {
                // The 130 only sets the initial capacity; the list can still grow beyond it.
                cache = new List<CacheEntry>(130);
            }
            else
            {
                cache.Clear();
            }
        }

        /// <summary>
        /// Rebuilds the JSON from the current list and replaces the whole file; nextValidationDate
        /// is not written because FromJSON recomputes it.
        /// </summary>
        public void SaveCache()
        {
            JSONNode root = new JSONClass();
            var entries = root["cache"].AsArray;
            for (int i = 0; i < cache.Count; i++)
            {
                // Each entry is written into the array slot with the same index as its position in
                // the list.
                var entry = entries[i].AsObject;
                cache[i].ToJSON(entry);
            }
            string json = root.ToString(JSONFormat.PrettyPrint);
            // The encrypted text is what goes to disk, and LoadCache decrypts it with the same key
            // string.
            json = Encryption.Encrypter.Encrypt(json, "PASS");
            File.WriteAllText(LicensesActivation.licenseCacheFile, json);
        }

        /// <summary>
        /// Returns false and leaves the list empty when no file exists. Read, decrypt and parse
        /// errors are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> LoadCache()
        {
            bool loaded = false;
            // Clearing first keeps entries from an earlier load or update from mixing with the
            // file's contents.
            Clear();
            string cacheFilePath = LicensesActivation.licenseCacheFile;
            if (File.Exists(cacheFilePath))
            {
                string json = await File.ReadAllTextAsync(cacheFilePath);
                json = await Encryption.Encrypter.DecryptAsync(json, "PASS");
                var entries = JSON.Parse(json)["cache"].AsArray;
                for (int i = 0; i < entries.count; i++)
                {
                    CacheEntry entry = CacheEntry.FromJSON(entries[i].AsObject);
                    cache.Add(entry);
                }
                loaded = true;
            }
            return loaded;
        }

        public bool TryGetElement(string appRefID, out CacheEntry entry)
        {
            // Returns the first entry whose appRefID matches; entry is null and the result false
            // when there is none.
            entry = cache.FirstOrDefault(c => c.appRefID == appRefID);
            return entry != null;
        }
    }

    /// <summary>
    /// Two entries count as equal when their appRefID matches, and an entry also equals a string
    /// holding that appRefID.
    /// </summary>
    internal class CacheEntry : IEquatable<string>
    {
        public string appRefID;
        public string hardwareID;
        public string serial;
        public string packID;
        public List<string> systems = new List<string>(10);
        public DateTime expirationDate;
        public DateTime lastValidationDate;
        public DateTime nextValidationDate;
        public int validityDays;

        /// <summary>
        /// Dates are stored as tick counts.
        /// </summary>
        public void ToJSON(JSONNode parent)
        {
            parent["appRefID"] = appRefID;
            parent["packID"] = packID;
            parent["hardwareID"] = hardwareID;
            parent["serial"] = serial;
            parent["expirationDate"].AsLong = expirationDate.Ticks;
            parent["lastValidationDate"].AsLong = lastValidationDate.Ticks;
            parent["validityDays"].AsInt = validityDays;
            var arr = parent["systems"].AsArray;
            for (int i = 0; i < systems.Count; i++)
            {
                arr[i] = systems[i];
            }
        }

        public static CacheEntry FromJSON(JSONNode parent)
        {
            CacheEntry entry = new CacheEntry()
            {
                appRefID = parent["appRefID"].value.ToString(),
                packID = parent["packID"].value.ToString(),
                hardwareID = parent["hardwareID"].value.ToString(),
                serial = parent["serial"].value.ToString(),
                lastValidationDate = new DateTime(parent["lastValidationDate"].AsLong),
                validityDays = parent["validityDays"].AsInt
            };
            // A tick count of zero or less maps to DateTime.MinValue, which GetLicenseState reads
            // as having no expiration.
            var expiredTicks = parent["expirationDate"].AsLong;
            if (expiredTicks > 0)
            {
                entry.expirationDate = new DateTime(expiredTicks);
            }
            else
            {
                entry.expirationDate = DateTime.MinValue; // If no expired date is detected, perpetual license
            }
            entry.nextValidationDate = entry.lastValidationDate.AddDays(entry.validityDays);
            var arr = parent["systems"].AsArray;
            for (int i = 0; i < arr.count; i++)
            {
                entry.systems.Add(arr[i].value.ToString());
            }
            return entry;
        }

        /// <summary>
        /// Returns activated only if the hardware identifier matches, now has not passed
        /// nextValidationDate and, when an expiration is set, neither the last validation nor now
        /// is past it; every failed check returns exists.
        /// </summary>
        public LicenseState GetLicenseState(string hardwareIdentifier)
        {
            if (this.hardwareID != hardwareIdentifier) return LicenseState.exists;
            var now = DateTime.UtcNow;
            if (now > this.nextValidationDate)
            {
                return LicenseState.exists;
            }
            // DateTime.MinValue skips the expiry check, so a license without an expiration depends
            // only on the hardware match and the revalidation date.
            if (this.expirationDate > DateTime.MinValue)
            {
                if (this.lastValidationDate > this.expirationDate || now > this.expirationDate)
                {
                    return LicenseState.exists;
                }
            }
            return LicenseState.activated;
        }

        #region Equatable
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj == this) return true;
            CacheEntry other = obj as CacheEntry;
            if (other == null) return false;
            return this.appRefID == other.appRefID;
        }

        public bool Equals(string appRefID)
        {
            return this.appRefID == appRefID;
        }

        public override string ToString()
        {
            return appRefID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
