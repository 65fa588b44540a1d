using System;
using System.Collections.Generic;

namespace ZALRAZO.Odoo.License
{
    /// <summary>
    /// Equality is by product name: Equals(string) compares against a name, and Equals(object)
    /// matches any LicenseData with the same fullProductName.
    /// </summary>
    public class LicenseData : IEquatable<string>
    {
        public string fullProductName;
        public int applicationID;
        public string partnerID;
        public bool needRevalidation;

        /// <summary>
        /// Permet de stocker les messages au demarrage
        /// Exemple: l'Espace de Travail Numérique est fermée jusqu'au numéro de serie 25-01
        /// </summary>
        public HttpMessageID lastHttpMessage = HttpMessageID.None;
        /// <summary>
        /// Index du numero de serie en cours d'activation.
        /// </summary>
        public int currentSerialIndex = -1;
        /// <summary>
        /// Stock les status de chaque numero de serie.
        /// Le compteur currentSerialIndex permet de savoir lequel est en cours d'activation.
        /// </summary>
        public List<SerialData> serials = new List<SerialData>(10);

        /// <summary>
        /// Resets only the per-session activation state, with no serials and no serial being
        /// activated (-1). fullProductName, applicationID, partnerID and needRevalidation keep
        /// their values.
        /// </summary>
        public void Clear()
        {
            serials.Clear();
            lastHttpMessage = HttpMessageID.None;
            currentSerialIndex = -1;
        }

        /// <summary>
        /// Compte le nombre de license dans un certain etat.
        /// </summary>
        /// <param name="licenseState"></param>
        /// <returns></returns>
        public int CountLicenseStates(ApplicationLicenseState licenseState)
        {
            // Linear scan over every serial; the result is 0 when serials is empty.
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

        public bool Equals(string other)
        {
            return fullProductName == other;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var licenseObj = obj as LicenseData;
            if (licenseObj == null)
                return false;
            else
            {
                // Shortcut for the same instance. The class defines no == operator, so this
                // compares references.
                if (this == licenseObj)
                {
                    return true;
                }

                // Two instances whose fullProductName is null also compare equal here.
                if (fullProductName == licenseObj.fullProductName)
                {
                    return true;
                }
            }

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
    }

    /// <summary>
    /// Identity is the serial string: Equals(string) and Equals(object) both compare serial, with
    /// an ordinal, case-sensitive string comparison.
    /// </summary>
    public class SerialData : IEquatable<string>
    {
        /// <summary>
        /// Le numero de serie.
        /// </summary>
        public string serial { get; internal set; }
        /// <summary>
        /// Le numero de serie fait partie d'un pack.
        /// </summary>
        public bool isPack => !string.IsNullOrEmpty(packID);
        /// <summary>
        /// Identifiant du pack.
        /// </summary>
        public string packID { get; internal set; }
        public string passId { get; internal set; }
        /// <summary>
        /// Le serial a été activé et validé.
        /// </summary>
        public bool serialValidated { get; internal set; }
        /// <summary>
        /// Etat de la license pour ce numero de serie.
        /// </summary>
        public ApplicationLicenseState licenseState { get; internal set; }
        /// <summary>
        /// Liste des acces systeme autorisees.
        /// </summary>
        public List<string> systems { get; internal set; }
        /// <summary>
        /// Activation restantes pour la license pour ce numero de serie.
        /// </summary>
        public int remainingActivations { get; set; }
        public int passRemainingActivations { get; set; }
        /// <summary>
        /// Retourne vrai si le systeme est present parmis la liste des acces systeme autorises.
        /// </summary>
        public bool ContainsSystem(string system) => LicenseUtils.ContainsSystem(systems, system);

        public bool Equals(string other)
        {
            return serial == other;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var serialObj = obj as SerialData;
            if (serialObj == null)
                return false;
            else
            {
                if (this == serialObj)
                {
                    return true;
                }

                // Two instances whose serial is null compare equal.
                if (serial == serialObj.serial)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Example: serial "X1", packID "P2" and validated give "X1 [PACK=P2] : True". A null or
        /// empty packID gives "X1 [PACK=] : True".
        /// </summary>
        public override string ToString()
        {
            return $"{serial} [PACK={packID}] : {serialValidated}";
        }
    }
}
