using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.EventSystems
{
    /// <summary>
    /// Input module of the XR pointers: one WorldEventData per pointer id (-1 and -2 for the two hands), filled by the users'
    /// controllers from their rays; handleWorldScroll lets it pass scrolls to world objects too.
    /// </summary>
    public class WorldInputModule : PointerInputModule, IGameObject
    {
        public bool handleWorldScroll;

        /// <summary>
        /// Holds one entry per pointer id. Process walks every entry each frame.
        /// </summary>
        private readonly Dictionary<int, WorldEventData> _worldEventDatas = new Dictionary<int, WorldEventData>();

        public Dictionary<int, WorldEventData> GetWorldEventDatas() => _worldEventDatas;

        /// <summary>
        /// Pointers must be added before Process, not from the handlers it calls, because adding to
        /// the dictionary while it is being enumerated throws.
        /// </summary>
        public PointerEventData GetPointerEventData(int id)
        {
            // The first request for an id creates its data and stores it.
            if (!_worldEventDatas.TryGetValue(id, out WorldEventData data))
                _worldEventDatas[id] = data = new WorldEventData(eventSystem) { pointerId = id };
            return data;
        }

        /// <summary> Raycasts each pointer through the world raycasters, then sends enter/exit, down/up and click as the
        /// pointer's controller presses its action button. </summary>
        public override void Process()
        {
            foreach (WorldEventData data in _worldEventDatas.Values)
            {
                // A WorldEventSystem raycasts through its world modules; any other event system
                // raycasts through all of its raycasters.
                if (eventSystem is WorldEventSystem worldEventSystem) worldEventSystem.RaycastAllWorldModules(data, m_RaycastResultCache);
                else eventSystem.RaycastAll(data, m_RaycastResultCache);
                data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
                GameObject go = data.pointerCurrentRaycast.gameObject;
                // When data has no input, the press states are not refreshed this frame.
                if (data.input != null)
                    data.UpdatePointerStates(data.input.IsButtonUp(ButtonID.Action_A), data.input.IsButtonDown(ButtonID.Action_A), data.input.IsButtonPressed(ButtonID.Action_A));
                // Exit goes to the old object before enter goes to the new one. ExecuteHierarchy
                // climbs the parents until one handles the event.
                if (data.pointerEnter != go)
                {
                    ExecuteEvents.ExecuteHierarchy(data.pointerEnter, data, ExecuteEvents.pointerExitHandler);
                    data.pointerEnter = go;
                    ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
                }
                if (data.isPointerDown)
                {
                    data.eligibleForClick = true;
                    data.pressPosition = data.position;
                    data.pointerPressRaycast = data.pointerCurrentRaycast;
                    data.rawPointerPress = go;
                    // When nothing handles the down event, the click handler is kept instead, so a
                    // release can still click.
                    data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
                }
                if (data.isPointerUp)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    // A click fires only when the release is over the same click handler that took
                    // the press.
                    if (data.eligibleForClick && data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go))
                        ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                    // Clearing the press state makes each press start fresh.
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
            }
        }
    }
}
