/*
 * Groups a family identifier, a display name and an optional sprite asset reference into one value
 * that can be serialized through ISerializable and compared. GetObjectData writes a version
 * number, both strings and the icon's runtime key as text. The serialization constructor reads
 * these back in the same order and branches on the version to handle older streams. Equals, the ==
 * operator and CompareTo all work through the hash property, which is GetHashCode over familyId
 * and familyFormattedName, so the icon never affects identity or ordering.
 */
using System;
using System.Runtime.Serialization;
using ZALRAZO.Core.Unity.Serialization;
using UnityEngine;
using ZALRAZO.Core.Encryption;
using UnityEngine.AddressableAssets;

namespace ZALRAZO.Unity
{
    //*****************************************************************************// 
    /// <summary>
    /// This class allows for fields and material entites to be grouped by a common name/identifier.
    /// </summary>

    //*****************************************************************************//
    [Serializable]
    public class FamilyData : IComparable, ISerializable, System.IEquatable<FamilyData>
    {
        /// <summary>
        /// Written first by GetObjectData and checked by the serialization constructor; raising it
        /// needs a matching read branch there so older streams still line up.
        /// </summary>
        private const int __VERSION = 3;
        

        public string familyId;
        public string familyFormattedName;
        public AssetReferenceSprite iconRef;

        //*************************************************************************//
        // GetObjectData

        /// <param name="info"></param>
        /// <param name="context"></param>

        //*************************************************************************//
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();

            writer.Write(__VERSION);
            

            writer.Write(familyId);
            writer.Write(familyFormattedName);

            // An empty string is written instead of skipping the field, so every version 3 stream
            // holds the same number of values and the reader can always read this string, treating
            // empty as no icon.
            if( iconRef != null && iconRef.RuntimeKeyIsValid())
            {
                writer.Write(iconRef.RuntimeKey.ToString());

            }
            else
            {
                writer.Write(String.Empty);
            }
         

            writer.AddToInfo(info);
        }

        //*************************************************************************//
        // FamilyData

        //*************************************************************************//
        public FamilyData()
        {
        }

        //*************************************************************************//
        // FamilyData

        /// <param name="familyId"></param>
        /// <param name="familyFormattedName"></param>
        //*************************************************************************//
        public FamilyData(string familyId, string familyFormattedName, AssetReferenceSprite iconRef)
        {
            this.familyId = familyId;
            this.familyFormattedName = familyFormattedName;
            this.iconRef = iconRef;
        }

        //*************************************************************************//
        // FamilyData

        /// <param name="fromData"></param>

        //*************************************************************************//
        public FamilyData(FamilyData fromData)
        {
            familyId = fromData.familyId;
            familyFormattedName = fromData.familyFormattedName;
            // AssetReferenceSprite is a reference type, so the copy shares the same icon reference
            // object with fromData rather than getting its own.
            iconRef = fromData.iconRef;

        }

        //*************************************************************************//
        // FamilyData

        /// <param name="info"></param>
        /// <param name="context"></param>

        //*************************************************************************//
        public FamilyData(SerializationInfo info, StreamingContext context)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
             

            // Reads must follow the exact order used by GetObjectData: version, then familyId,
            // then familyFormattedName, then the icon key.
            int version = reader.ReadInt32();

            // Version 1 streams carry one extra integer after the version; it is read and
            // discarded so the following strings line up. Version 2 streams have no icon key, so
            // iconRef stays null.
            if (version == 1) // we no longer support this version
            {
                reader.ReadInt32();
            }

            familyId = reader.ReadString();
            familyFormattedName = reader.ReadString();


            if( version >= 3)
            {
                var iconKeyStr = reader.ReadString();
                if (!String.IsNullOrEmpty(iconKeyStr))
                {
                    // The icon is rebuilt from its stored key string; an empty or null key leaves
                    // iconRef null.
                    iconRef = new AssetReferenceSprite(iconKeyStr);
                }
            }
            

        }

        //*************************************************************************//
        // Equals

        /// <param name="obj"></param>
        /// <returns></returns>

        //*************************************************************************//
        public override bool Equals(object obj)
        {
            if(obj != null)
            {
                FamilyData f = obj as FamilyData;

                if(f != null)
                {
                    // Equality is decided by hash alone, so two instances whose two strings
                    // produce the same hash are treated as equal.
                    return (System.Object.ReferenceEquals(this, f) || hash == f.hash);

                }

                
            }

            return false;
        }

        //*************************************************************************//
        // Equals

        /// <param name="fd"></param>
        /// <returns></returns>

        //*************************************************************************//
        public bool Equals(FamilyData fd)
        {
            // The cast to object makes this a plain reference null check instead of a call into
            // the overloaded == operator.
            return (object)fd != null && hash == fd.hash;
        }
      
        //*************************************************************************//
        // GetHashCode

        /// <returns></returns>

        //*************************************************************************//
        public override int GetHashCode()
        {
            // Only familyId and familyFormattedName feed the hash, which keeps it consistent with
            // Equals and ==, since both also ignore iconRef.
            return HashFunctions.ComputeGenericHash(this.familyId, this.familyFormattedName);
        }

        /// <summary>
        /// Combines the two strings' own hash codes as ((13 * 7) + idHash) * 7 + nameHash, with
        /// unchecked letting overflow wrap; for example, idHash 2 and nameHash 5 give 93, then 656.
        /// Both strings must be non-null, or calling GetHashCode on them throws.
        /// </summary>
        public int GetLegacyHashCode()
        {
            unchecked
            {
                int hash = 13;

                hash = hash * 7 + familyId.GetHashCode();
                hash = hash * 7 + familyFormattedName.GetHashCode();

                return hash;
            }
        }

        /// <summary>
        /// Gets an integer representing the hash of the FamilyData.
        /// </summary>
        public int hash => this.GetHashCode();


        #region operators

        //*************************************************************************//
        // CompareTo

        /// <param name="obj"></param>
        /// <returns></returns>

        //*************************************************************************//
        public int CompareTo(object obj)
        {
            // obj must be a non-null FamilyData; otherwise the as cast yields null and reading
            // f.hash throws.
            FamilyData f = obj as FamilyData;

            // Ordering is by numeric hash value, not alphabetical by name or id.
            return this.hash.CompareTo(f.hash);
        }

        //*************************************************************************//
        // ==

        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>

        //*************************************************************************//
        public static bool operator ==(FamilyData f1, FamilyData f2)
        {
            // Covers both the same instance and both arguments being null.
            if (System.Object.ReferenceEquals(f1, f2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)f1 == null) || ((object)f2 == null))
            {
                return false;
            }

            // Matches Equals: two non-null instances are equal when their hashes match.
            return f1.hash == f2.hash;
        }

        //*************************************************************************//
        // !=

        /// <param name="f1"></param>
        /// <param name="f2"></param>
        /// <returns></returns>

        //*************************************************************************//
        public static bool operator !=(FamilyData f1, FamilyData f2)
        {
            // Defined as the negation of ==, so the two operators always agree.
            return !(f1 == f2);
        }

        #endregion // operators
    } // FamilyData
}
