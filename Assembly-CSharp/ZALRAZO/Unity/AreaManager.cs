using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.AsyncInit;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Regroupement d'aires.
    /// </summary>
    public class AreaManager : SimpleAsyncInitable
    {
        #region Variables

        [SerializeField]
        private string _managerName;
        
        /// <summary>
        /// Permet de savoir si ce manager d'aire est inclus dans l'évaluation.
        /// </summary>
        public bool includeInEvaluation = true;

        /// <summary>
        /// La liste d'aire.
        /// </summary>
        public CubicArea[] areas;

        /// <summary>
        /// Permet de savoir si le mode de capture est activé.
        /// </summary>
        [SerializeField]
        private bool _screenshotMode;

        /// <summary>
        /// La liste des AreaManagers enregistrés.
        /// </summary>
        public static List<AreaManager> registeredAreaManagers { get; private set; }

        /// <summary>
        /// Cherche à travers tous les areaManagers enregistrés pour trouver la première aire avec le nom spécifié.
        /// </summary>
        /// <param name="name">Le nom de l'aire qu'on veut obtenir.</param>
        /// <param name="onlyEvaluationMethods">Permettre de savoir si on ne veut que ceux utilisés par la méthode d'évaluation, ou bien tous les gestionnaires d'aires.</param>
        public static CubicArea GetFirstArea(string name, bool onlyEvaluationMethods = true)
        {
            // Returns the area from the first registered manager, in registration order, that has
            // this name. If no list exists yet or nothing matches, the result is null.
            CubicArea theArea = null;
            if (registeredAreaManagers != null)
            {
                for (int i = 0; i < registeredAreaManagers.Count; i++)
                {
                    // When onlyEvaluationMethods is false, managers with includeInEvaluation off
                    // are searched too.
                    if (!onlyEvaluationMethods || registeredAreaManagers[i].includeInEvaluation)
                    {
                        // Cherche ici une aire
                        theArea = registeredAreaManagers[i].GetArea(name);
                        // Si on trouve une aire, on peut quitter la boucle.
                        if (theArea != null)
                        {
                            break;
                        }
                    }
                }
            }

            return theArea;
        }

        /// <summary>
        /// Cherche à travers tous les areaManagers enregistrés pour trouver la première aire avec le nom spécifié.
        /// </summary>
        /// <param name="name">Le nom de l'aire qu'on veut obtenir.</param>
        /// <param name="onlyEvaluationMethods">Permettre de savoir si on ne veut que ceux utilisés par la méthode d'évaluation, ou bien tous les gestionnaires d'aires.</param>
        public static Transform GetFirstAreaTransform(string name, bool onlyEvaluationMethods = true)
        {
            Transform theTransform = null;
            if (registeredAreaManagers != null)
            {
                for (int i = 0; i < registeredAreaManagers.Count; i++)
                {
                    if (!onlyEvaluationMethods || registeredAreaManagers[i].includeInEvaluation)
                    {
                        // Cherche ici une aire
                        if (registeredAreaManagers[i].GetArea(name) != null)
                        {
                            // Si on trouve une aire, on prend le top parent
                            theTransform = registeredAreaManagers[i].transform;
                            break;
                        }
                    }
                }
            }

            return theTransform;
        }

        /// <summary>
        /// Le dictionnaire des aires trouvées dans le gestionnaire d'aires.
        /// </summary>
        private Dictionary<string, CubicArea> _cachedAreas;

        /// <summary>
        /// Le dictionnaire des aires trouvées dans le gestionnaire d'aires. Indexé par un hash directement dans l'aire.
        /// </summary>
        private Dictionary<int, CubicArea> _cachedAreasHashes;

        /// <summary>
        /// Le nom du gestionnaire d'aires.
        /// </summary>
        public string managerName
        {
            get => _managerName;
        }

        /// <summary>
        /// Indique si le mode capture d'écran peut être activé.
        /// </summary>
        public bool screenshotMode
        {
            get => _screenshotMode;
        }

        /// <summary>
        /// Retourne la famille d'asyncinit.
        /// </summary>
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.CORE;

        #endregion

        /// <summary>
        /// Méthode de démarrage au niveau du composant
        /// </summary>
        /// <returns></returns>
        public override IEnumerator AsyncInit()
        {
            // Met une attente ici
            yield return null;


            // Both caches are built only after the one-frame wait. Before this point
            // GetArea(string) falls back to a linear scan, and GetArea(int) would dereference a
            // null dictionary.
            _cachedAreas = new Dictionary<string, CubicArea>(areas.Length);
            _cachedAreasHashes = new Dictionary<int, CubicArea>(areas.Length);
            for (int i = 0; i < areas.Length; i++)
            {
                CacheArea(areas[i]);
            }
            
            // Registration happens only after the caches are full, so static lookups never see a
            // half-built manager.
            Register();
            
            asyncInitDone = true;
        }

        /// <summary>
        /// Destruction du composant.
        /// </summary>
        public override void OnDestroy()
        {
            if (registeredAreaManagers != null && registeredAreaManagers.Count > 0)
            {
                // List.Remove returns false when this instance was never registered, for example
                // when it is destroyed before AsyncInit finishes.
                registeredAreaManagers.Remove(this);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Enregister le composant dans la liste des gestionnaires d'aires.
        /// </summary>
        private void Register()
        {
            if (registeredAreaManagers == null)
            {
                registeredAreaManagers = new List<AreaManager>(10);
            }

            registeredAreaManagers.Add(this);
        }

        /// <summary>
        /// Retourne l'aire par son nom.
        /// </summary>
        /// <param name="name">Le nom de l'aire</param>
        public CubicArea GetArea(string name)
        {
            CubicArea theArea = null;
            if (_cachedAreas != null)
            {
                _cachedAreas.TryGetValue(name, out theArea);
            }
            else
            {
                // This scan runs only before AsyncInit. It keeps the last match, while the cache
                // keeps the first, so duplicate names can resolve differently before and after
                // init.
                for (int i = 0; i < areas.Length; i++)
                {
                    if (areas[i].name == name)
                    {
                        theArea = areas[i];
                    }
                }
            }

            return theArea;
        }
        
        /// <summary>
        /// Retourne l'aire par son hash.
        /// </summary>
        /// <param name="hash">Le hash de l'aire</param>
        public CubicArea GetArea(int hash)
        {
            // This lookup requires AsyncInit to have run, because _cachedAreasHashes is null until
            // then.
            _cachedAreasHashes.TryGetValue(hash, out CubicArea theArea);
            return theArea;
        }

        /// <summary>
        /// Retourne la première aire trouvée où le point est dans l'aire.
        /// </summary>
        /// <param name="point">Le point à évaluer</param>
        public CubicArea GetFirstInside(Vector3 point)
        {
            CubicArea theArea = null;
            // Areas are tested in array order, so overlapping areas resolve to the earliest one.
            for (int i = 0; i < areas.Length; i++)
            {
                if (areas[i].isInside(point))
                {
                    theArea = areas[i];
                    break;
                }
            }

            return theArea;
        }

        /// <summary>
        /// Retourne toutes les aires trouvées où le point est dans l'aire.
        /// </summary>
        /// <param name="point">Le point à évaluer</param>
        public IEnumerable<CubicArea> GetAllInside(Vector3 point)
        {
            List<CubicArea> theAreas = new List<CubicArea>();
            for (int i = 0; i < areas.Length; i++)
            {
                if (areas[i].isInside(point))
                {
                    theAreas.Add(areas[i]);
                }
            }

            // A new list is allocated on every call. When nothing contains the point, it is empty,
            // not null.
            return theAreas.AsReadOnly();
        }

        /// <summary>
        /// Ajoute une aire au gestionnaire.
        /// </summary>
        /// <param name="area"></param>
        public void AddArea(CubicArea area)
        {
            // On a name clash the area is renamed to a GUID string. This mutates the caller's
            // object, and the caller then has to look it up under the new name.
            if (_cachedAreas.ContainsKey(area.name))
            {
                area.name = Guid.NewGuid().ToString();
            }
            
            // The array is copied to a new one of length plus one, so each add costs O(n).
            // References to the old array do not see the new area.
            CubicArea[] areas = new CubicArea[this.areas.Length + 1];
            for (int i = 0; i < this.areas.Length; i++)
            {
                areas[i] = this.areas[i];
            }
            areas[this.areas.Length] = area;
            this.areas = areas;
            
            // The added area's points are recomputed against this manager's transform, and it is
            // placed in both caches.
            CacheArea(area);
        }

        private void CacheArea(CubicArea area)
        {
            // Il faut ajouter ici un global transform pour le position. 
            area.UpdatePoints(transform);
            // On duplicate names the first area wins the name cache. Later duplicates stay in
            // the array and can still be found by GetFirstInside and GetAllInside.
            if (!_cachedAreas.ContainsKey(area.name))
            {
                _cachedAreas.Add(area.name, area);
            }

            // Hashes come from each area's serialized field and are not recalculated here.
            // Areas that share a hash value, for example two areas both left at 0, collapse to
            // the first one.
            if (!_cachedAreasHashes.ContainsKey(area.hash))
            {
                _cachedAreasHashes.Add(area.hash, area);
            }
        }
    }
}
