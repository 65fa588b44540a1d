/*
 * Collects UI raycast hits in two separate passes. One pass covers world-space raycasters of type
 * WorldRaycaster. The other covers all remaining raycasters, filtered by CanvasGroup visibility.
 * Both passes read a raycaster list snapshotted by CacheRaycasters, which also keeps a
 * per-instance map from each raycaster to a CanvasGroup and adds one to the raycaster's GameObject
 * when none exists. Hits from either pass are ordered by one shared static comparison: camera
 * depth, module priorities, sorting layer and order, hierarchy depth within the same outermost
 * raycaster, then distance and index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.EventSystems
{
    /// <summary>
    /// Declares no members of its own, so any behaviour comes from CoreMonoBehaviour.
    /// </summary>
    public class EventSystemDebugger : ZALRAZO.Core.Unity.CoreMonoBehaviour
    {
    }

    public class WorldEventSystem : EventSystem
    {
        #region RAYCASTERS
        /// <summary>
        /// Shared by every WorldEventSystem instance and never cleared here. Each key maps to the
        /// last raycaster returned by GetComponentsInParent on it, which can be the key itself when
        /// it has no raycaster ancestor.
        /// </summary>
        private static readonly Dictionary<BaseRaycaster, BaseRaycaster> _rootRaycasters
            = new Dictionary<BaseRaycaster, BaseRaycaster>(50);

        /// <summary>
        /// Answers from the cache when possible, otherwise searches the hierarchy and stores the
        /// answer. When the search finds nothing, null is returned and nothing is cached, so the
        /// search repeats on every later call for that raycaster.
        /// </summary>
        private static BaseRaycaster GetRootRaycaster(BaseRaycaster baseRaycaster)
        {
            if (!_rootRaycasters.TryGetValue(baseRaycaster, out BaseRaycaster result))
            {
                var parentRaycasters = baseRaycaster.GetComponentsInParent<BaseRaycaster>();
                if (parentRaycasters.Length == 0) return null;
                else
                {
                    // The last entry of the parent search is the outermost raycaster, which is
                    // what the comparer uses to tell whether two hits share a root.
                    result = parentRaycasters[parentRaycasters.Length - 1];
                    _rootRaycasters.Add(baseRaycaster, result);
                }
            }
            return result;
        }
        #endregion RAYCASTERS

        #region COMPARISON
        /// <summary>
        /// Built once so that each List.Sort call reuses this delegate instead of wrapping the
        /// method again.
        /// </summary>
        private static readonly System.Comparison<RaycastResult> _raycastComparer = new System.Comparison<RaycastResult>(RaycastComparer);

        /// <summary>
        /// A negative result puts lhs first. Most steps compare rhs against lhs so higher values
        /// come first; for example, sortOrderPriority 2 against 1 gives 1.CompareTo(2) = -1, so lhs
        /// leads. Distance is the exception: 1.5 against 3.0 gives -1, so nearer hits come first.
        /// </summary>
        static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module)
            {
                var lhsEventCamera = lhs.module.eventCamera;
                var rhsEventCamera = rhs.module.eventCamera;
                // Camera depth is only compared when both modules have an event camera. A camera
                // at depth 1 against one at depth 0 returns -1, so the higher depth comes first.
                if (lhsEventCamera != null && rhsEventCamera != null && lhsEventCamera.depth != rhsEventCamera.depth)
                {
                    // need to reverse the standard compareTo
                    if (lhsEventCamera.depth < rhsEventCamera.depth)
                        return 1;
                    if (lhsEventCamera.depth == rhsEventCamera.depth)
                        return 0;

                    return -1;
                }

                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);

                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
            }

            // Higher sorting-layer values come first.
            if (lhs.sortingLayer != rhs.sortingLayer)
            {
                // Uses the layer value to properly compare the relative order of the layers.
                var rid = SortingLayer.GetLayerValueFromID(rhs.sortingLayer);
                var lid = SortingLayer.GetLayerValueFromID(lhs.sortingLayer);
                return rid.CompareTo(lid);
            }


            if (lhs.sortingOrder != rhs.sortingOrder)
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);

            // comparing depth only makes sense if the two raycast results have the same root canvas (case 912396)
            if (lhs.depth != rhs.depth && GetRootRaycaster(lhs.module) == GetRootRaycaster(rhs.module))
                return rhs.depth.CompareTo(lhs.depth);

            // Nearer hits win on distance. The raycaster-assigned index is the final tie-break, so
            // equal hits keep a fixed order.
            if (lhs.distance != rhs.distance)
                return lhs.distance.CompareTo(rhs.distance);

            return lhs.index.CompareTo(rhs.index);
        }
        #endregion COMPARISON

        /// <summary>
        /// Stays null until the first CacheRaycasters call. It holds whatever list RaycasterManager
        /// returned.
        /// </summary>
        private List<BaseRaycaster> _cachedRaycasters;
        private Dictionary<BaseRaycaster, CanvasGroup> _cachedCanvases;

        /// <summary>
        /// When RaycasterManager throws, the exception is logged and an empty list is used, so both
        /// passes then find nothing. The CanvasGroup map is created once and updated incrementally.
        /// Live raycasters not yet mapped gain an entry. Mapped raycasters still listed but now
        /// destroyed are removed. Entries for raycasters that left the list stay in the map.
        /// </summary>
        public void CacheRaycasters()
        {
            try
            {
                _cachedRaycasters = RaycasterManager.GetRaycasters();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                _cachedRaycasters = new List<BaseRaycaster>();
            }

            // Create cache for CanvasGroups
            if (_cachedCanvases == null)
            {
                _cachedCanvases = new Dictionary<BaseRaycaster, CanvasGroup>(_cachedRaycasters.Count);
            }
            for (int i = 0; i < _cachedRaycasters.Count; i++)
            {
                // Check if there is no canvases already cached
                if (!_cachedCanvases.ContainsKey(_cachedRaycasters[i]))
                {
                    // Make sure it wasn't deleted before
                    if (!Core.Unity.IGameObjectHelper.IsComponentDestroyed(_cachedRaycasters[i]))
                    {
                        // Cache the Canvases
                        _cachedRaycasters[i].TryGetComponent<CanvasGroup>(out CanvasGroup cg);
                        if (cg == null)
                        {
                            // Adding the component changes the scene, so the next TryGetComponent
                            // on this raycaster finds it.
                            cg = _cachedRaycasters[i].gameObject.AddComponent<CanvasGroup>();
                            Debug.LogWarningFormat(_cachedRaycasters[i], "Cannot find a CanvasGroup on the raycaster {0}, adding one", _cachedRaycasters[i].name);
                        }
                        _cachedCanvases.Add(_cachedRaycasters[i], cg);
                    }
                }
                // Check if a we haven't removed a cached component but it's now destroyed
                else
                {
                    // Drops the entry so a destroyed raycaster is not looked up through a stale
                    // CanvasGroup.
                    if (Core.Unity.IGameObjectHelper.IsComponentDestroyed(_cachedRaycasters[i]))
                    {
                        _cachedCanvases.Remove(_cachedRaycasters[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Raycasts all the world canvas raycasters
        /// </summary>
        /// <param name="eventData">Event data.</param>
        /// <param name="raycastResults">Raycast results.</param>
        public void RaycastAllWorldModules(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            // The list is output only; earlier contents are discarded.
            raycastResults.Clear();

            // Cache raycasters
            if (_cachedRaycasters == null)
            {
                // The snapshot is taken lazily here only once. After that this pass sees new
                // raycasters only when something else, such as RaycastAllClassic, calls
                // CacheRaycasters again.
                CacheRaycasters();
            }

            for (int i = 0; i < _cachedRaycasters.Count; i++)
            {
                // The `as` cast yields null for every non-world raycaster, so the check on the
                // next line skips them.
                var baseRaycaster = _cachedRaycasters[i] as WorldRaycaster;
                if (baseRaycaster == null || !baseRaycaster.IsActive() || !baseRaycaster.CheckCanvasState()) continue;
                baseRaycaster.Raycast(eventData, raycastResults);
            }

            // Comparer exceptions are logged, not thrown, so the caller still gets the collected
            // hits.
            try { raycastResults.Sort(_raycastComparer); } catch (System.Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// Raycasts all the classic GUI modules.
        /// </summary>
        /// <param name="eventData">Event data.</param>
        /// <param name="raycastResults">Raycast results.</param>
        public void RaycastAllClassic(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();

            // Refreshes the snapshot and the CanvasGroup map on every classic pass.
            CacheRaycasters();

            for (int i = 0; i < _cachedRaycasters.Count; i++)
            {
                var baseRaycaster = _cachedRaycasters[i];
                if (baseRaycaster == null) continue;
                if (!baseRaycaster.IsActive()) continue;
                // World raycasters belong to RaycastAllWorldModules and are excluded here so no
                // hit is reported twice.
                if (baseRaycaster is WorldRaycaster) continue;

                // Check it's visible
                var visible = ZALRAZO.Core.Unity.Utils.UIUtils.IsCanvasGroupVisible(_cachedCanvases[baseRaycaster], false);
                // A raycaster is queried only when its mapped CanvasGroup counts as visible.
                if (visible) baseRaycaster.Raycast(eventData, raycastResults);
            }

            // Unlike the world pass, this sort is not wrapped, so comparer exceptions reach the
            // caller.
            raycastResults.Sort(_raycastComparer);
        }
    }
}
