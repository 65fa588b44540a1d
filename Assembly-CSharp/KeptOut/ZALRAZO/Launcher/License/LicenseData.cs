/*
 * Holds per-product license data. LicenseData groups one product's serials, and SerialData
 * describes a single serial with its pack, validation flag, license state and systems. Each type
 * equals a string holding its key (fullProductName for LicenseData, serial for SerialData) and
 * equals another instance that has the same key.
 */
using ZALRAZO.License;
using System.Collections.Generic;
using System;

namespace ZALRAZO.Launcher.License
{
    public class LicenseData : IEquatable<string>
    {
        /// <summary>
        /// -1 means no serial is selected; Clear puts it back to that value.
        /// </summary>
        public int currentSerialIndex = -1;
        public string fullProductName;
        public int applicationID;
        public string partnerID;
        public List<SerialData> serials = new List<SerialData>(10);
        public bool needRevalidation;
        public SoftwareLicenseApi.HttpMessageID lastHttpMessage;

        /// <summary>
        /// Resets only the serials, the last HTTP message and the selection; fullProductName,
        /// applicationID, partnerID and needRevalidation keep their values.
        /// </summary>
        public void Clear()
        {
            serials.Clear();
            lastHttpMessage = default(SoftwareLicenseApi.HttpMessageID);
            currentSerialIndex = -1;
        }

        /// <summary>
        /// Makes a linear pass and returns 0 when there are no serials.
        /// </summary>
        public int CountLicenseStates(LicenseState licenseState)
        {
            int count = 0;
            for (int i = 0; i < serials.Count; i++)
            {
                if (serials[i].licenseState == licenseState)
                {
                    count++;
                }
            }
            return count;
        }

        #region Equatable
        public bool Equals(string other)
        {
            return fullProductName == other;
        }

        /// <summary>
        /// Instances of another type never match, even when they hold the same product name.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            LicenseData other = obj as LicenseData;
            if (other == null)
                return false;
            else if (System.Object.ReferenceEquals(this, other))
                return true;
            else if (fullProductName == other.fullProductName)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return $"{fullProductName}";
        }
        #endregion
    }

    public class SerialData : IEquatable<string>
    {
        public string serial { get; internal set; }
        /// <summary>
        /// Derived and not stored: true whenever packID is non-empty.
        /// </summary>
        public bool isPack { get { return !string.IsNullOrEmpty(packID); } }
        public string packID { get; internal set; }
        public bool serialValidated { get; internal set; }
        public LicenseState licenseState { get; internal set; }
        public List<string> systems { get; internal set; }
        /// <summary>
        /// Unlike the other properties, this one can be set from outside the assembly.
        /// </summary>
        public int remainingActivations { get; set; }

        #region Equatable
        public bool Equals(string other)
        {
            return serial == other;
        }

        /// <summary>
        /// Two serials with the same serial string are equal whatever their pack, validation flag
        /// or state.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            SerialData other = obj as SerialData;
            if (other == null)
                return false;
            else if (System.Object.ReferenceEquals(this, other))
                return true;
            else if (serial == other.serial)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return $"{serial} [PACK={packID}] : {serialValidated}";
        }
        #endregion
    }
}
