using System.Collections.Generic;
using UnityEngine.EventSystems;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.EventSystems
{
    /// <summary>
    /// Input module of the XR pointers: one WorldEventData per pointer id (-1 and -2 for the two hands), filled by the users'
    /// controllers from their rays; handleWorldScroll lets it pass scrolls to world objects too.
    /// </summary>
    public class WorldInputModule : PointerInputModule, IGameObject
    {
        public bool handleWorldScroll;

        private readonly Dictionary<int, WorldEventData> _worldEventDatas = new Dictionary<int, WorldEventData>();

        public Dictionary<int, WorldEventData> GetWorldEventDatas() => _worldEventDatas;

        public PointerEventData GetPointerEventData(int id)
        {
            if (!_worldEventDatas.TryGetValue(id, out WorldEventData data))
                _worldEventDatas[id] = data = new WorldEventData(eventSystem) { pointerId = id };
            return data;
        }

        public override void Process()
        {
        }
    }
}
