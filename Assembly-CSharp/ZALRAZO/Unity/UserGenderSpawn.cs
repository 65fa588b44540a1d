using UnityEngine;
using ZALRAZO.Unity.XR;
using System.Collections.Generic;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Defines the <see cref="UserGenderSpawn" />
    /// </summary>
    public class UserGenderSpawn : MonoBehaviour
    {
        /// <summary>
        /// Defines the <see cref="instances" /> 
        /// </summary>
        static List<UserGenderSpawn> instances;

        [SerializeField]
        Gender _gender;

        /// <summary>
        /// The Start
        /// </summary>
        void Start()
        {
            // The list is static and shared by every spawn, so it stays alive across scenes;
            // entries are only added in Start, so a spawn is not findable before its Start has
            // run.
            if (instances == null)
                instances = new List<UserGenderSpawn>(2);

            instances.Add(this);
        }

        /// <summary>
        /// The GetGenderSpawn
        /// </summary>
        /// <param name="gender">The gender<see cref="Gender"/></param>
        /// <returns>The <see cref="UserGenderSpawn"/></returns>
        public static UserGenderSpawn GetGenderSpawn(Gender gender)
        {
            UserGenderSpawn genderSpawn = null;

            if (instances != null)
            {
                // Returns the first registered spawn with the gender, which is the earliest to run
                // Start; null when none match or none have started.
                for (int i = 0; i < instances.Count; i++)
                {
                    if (instances[i]._gender == gender)
                    {
                        genderSpawn = instances[i];
                        break;
                    }
                }
            }

            return genderSpawn;
        }
        /// <summary>
        /// The OnDestroy
        /// </summary>
        void OnDestroy()
        {
            // Every destroyed spawn leaves the shared list, so a scene reload does not keep stale
            // entries.
            instances.Remove(this);
        }
    }
}
