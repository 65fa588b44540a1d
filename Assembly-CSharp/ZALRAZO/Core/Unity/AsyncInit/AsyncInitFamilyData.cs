using System;
using ZALRAZO.Core.Encryption;

namespace ZALRAZO.Core.Unity.AsyncInit
{
    /// <summary>
    /// Class containing data about a family of similar AsyncInits
    /// </summary>
    public sealed class AsyncInitFamilyData: IComparable, IEquatable<string>, IEquatable<int>
    {
        /// <summary>
        /// The unique ID of this family of AsyncInits.
        /// </summary>
        public string id { get; private set; } = string.Empty;
        /// <summary>
        /// The text that should appear on the loading screen while this AsyncInitFamily is initializing.
        /// </summary>
        public string loadingText { get; private set; } = string.Empty;
        /// <summary>
        /// the maximum amount of AsyncInits that can be processed during this AsyncInitFamily's time in the loading screen.
        /// </summary>
        public int maxSynchronousInits { get; private set; } = 1;
        /// <summary>
        /// amount of inits in progress for this family.
        /// </summary>
        public int initsInProgress { get; private set; }
        /// <summary>
        /// number of times the loading text has been displayed for this family.
        /// </summary>
        public int loadingTextDisplayTimes { get; set; }
        /// <summary>
        /// constructor that sets up the id and it's friends.
        /// </summary>
        /// <param name="ID">The id.</param>
        /// <param name="maxSynchronousInits">How many inits can exist at once during this family's loadingscreen existence.</param>
        /// <param name="loadingText">the text that will be displayed during this family existence.</param>
        public AsyncInitFamilyData(string ID, int maxSynchronousInits = 1, string loadingText = null)
        {
            id = ID;
            // An omitted loadingText passes null here, replacing the empty-string default.
            this.loadingText = loadingText;
            this.maxSynchronousInits = maxSynchronousInits;
            initsInProgress = 0;
        }
        /// <summary>
        /// sets the loading text of the AsyncInitFamily to the value in string.
        /// </summary>
        /// <param name="text">the text to set it to.</param>
        public void SetLoadingText(string text)
        {
            loadingText = text;
        }
        /// <summary>
        /// Is a new initialization process allowed for this family?
        /// </summary>
        /// <returns>True if this family haven't exceeded it's max inits</returns>
        public bool IsNewInitAllowed()
        {
            // With a limit of 3, two running gives true and three gives false; a limit of zero or
            // below never allows a start.
            return initsInProgress < maxSynchronousInits;
        }
        /// <summary>
        /// starts a new process in the family.
        /// </summary>
        public void StartNewProcess()
        {
            // Nothing here checks the limit, so callers ask IsNewInitAllowed first and then call
            // this.
            initsInProgress++;
        }
        /// <summary>
        /// ends a process in the family.
        /// </summary>
        public void EndProcess()
        {
            // There is no lower bound, so each call must pair with an earlier StartNewProcess or
            // the count goes below zero.
            initsInProgress--;
        }
        /// <summary>
        /// returns whether the given object is this same instance.
        /// </summary>
        /// <param name="obj">the object to compare to.</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        /// <summary>
        /// gets the hashcode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Only the id feeds the hash, so families that == each other by id hash alike.
            return HashFunctions.ComputeGenericHash(id);
        }
        /// <summary>
        /// determines whether the two families are the same family.
        /// </summary>
        /// <param name="k1">first family</param>
        /// <param name="k2">second family</param>
        /// <returns>true if they are the same family, false otherwise</returns>
        public static bool operator ==(AsyncInitFamilyData k1, AsyncInitFamilyData k2)
        {
            // Two nulls are equal and one null never is; otherwise only the ids are compared,
            // ignoring text and limits.
            return (k1 is null && k2 is null) || (k1 is not null && k2 is not null && k1.id == k2.id);
        }
        /// <summary>
        /// determines whether the two families are not the same family.
        /// </summary>
        /// <param name="k1">first family</param>
        /// <param name="k2">second family</param>
        /// <returns>true if they are not the same family, false otherwise</returns>
        public static bool operator !=(AsyncInitFamilyData k1, AsyncInitFamilyData k2)
        {
            return !(k1 == k2);
        }
        /// <summary>
        /// compares the ids of the two families.
        /// </summary>
        /// <param name="obj">the family to compare to.</param>
        /// <returns>the ordering of this family's id relative to the other family's id</returns>
        public int CompareTo(object obj)
        {
            AsyncInitFamilyData i = obj as AsyncInitFamilyData;
            // obj must be a non-null AsyncInitFamilyData: anything else leaves i null and reading
            // i.id throws. The string order follows the current culture.
            return id.CompareTo(i.id);
        }
        /// <summary>
        /// returns whether the first family is smaller than the second one.
        /// </summary>
        /// <param name="left">first family</param>
        /// <param name="right">second family</param>
        /// <returns>whether the first family is smaller than the second one.</returns>
        public static bool operator < (AsyncInitFamilyData left, AsyncInitFamilyData right)
        {
            // Null sorts before every non-null family, and null < null is false. A null right with
            // a non-null left reaches CompareTo and throws.
            return left is null ? right is not null : left.CompareTo(right) < 0;
        }
        /// <summary>
        /// returns whether the first family is smaller or equal to the second one.
        /// </summary>
        /// <param name="left">first family</param>
        /// <param name="right">second family</param>
        /// <returns>whether the first family is smaller or equal than the second one.</returns>
        public static bool operator <=(AsyncInitFamilyData left, AsyncInitFamilyData right)
        {
            // A null left is <= anything, null included.
            return left is null || left.CompareTo(right) <= 0;
        }
        /// <summary>
        /// returns whether the first family is larger than the second one.
        /// </summary>
        /// <param name="left">first family</param>
        /// <param name="right">second family</param>
        /// <returns>whether the first family is larger than the second one.</returns>
        public static bool operator > (AsyncInitFamilyData left, AsyncInitFamilyData right)
        {
            // A null left is never greater than anything.
            return left is not null && left.CompareTo(right) > 0;
        }
        /// <summary>
        /// returns whether the first family is larger or equal to the second one.
        /// </summary>
        /// <param name="left">first family</param>
        /// <param name="right">second family</param>
        /// <returns>whether the first family is larger or equal than the second one.</returns>
        public static bool operator >=(AsyncInitFamilyData left, AsyncInitFamilyData right)
        {
            // A null left is >= only another null.
            return left is null ? right is null : left.CompareTo(right) >= 0;
        }
        /// <summary>
        /// Returns true if other is the same as this id.
        /// </summary>
        /// <param name="other">the string to compare to.</param>
        /// <returns>True if other == id, false otherwise.</returns>
        public bool Equals(string other)
        {
            return id == other;
        }
        /// <summary>
        /// Returns true if the number is the same as this hash.
        /// </summary>
        /// <param name="other">the hash to compare to.</param>
        /// <returns>True if other == hash, false otherwise.</returns>
        public bool Equals(int other)
        {
            // This uses the same hash as GetHashCode, so a stored GetHashCode result can be
            // matched against a family.
            return HashFunctions.ComputeGenericHash(id) == other;
        }
        /// <summary>
        /// returns the string
        /// </summary>
        public override string ToString()
        {
            return $"{id} : Loading text={loadingText}, maxInits={maxSynchronousInits}";
        }
    }
}
