/*
 * Declares the OrderingLevel enum and the replay contract: an id, an ordering level, three update
 * phases, and JSON load and save.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    public enum OrderingLevel
    {
        Ordered = -1, // must be always index "0" in OrderingLevel!
        Unordered1 = 0, // must be always index "1" in OrderingLevel!
        Unordered2 = 1,
        Unordered3 = 2,
        AFTER,
        Initialise,
        Setup,
        Terminate,
        NORMAL,
        Low,
        BEFORE_NORMAL,
        /// <summary>
        /// Unordered shares the value 0 with Unordered1. AFTER follows Unordered3 (2) and takes 3,
        /// and the later members continue on, up to BEFORE_NORMAL at 9.
        /// </summary>
        Unordered = Unordered1,
    }

    public interface IReplayable : IGameObject, IActivable
    {
        string replayId { get; set; }

        OrderingLevel orderingLevel { get; }

        void ReplayPreUpdate();

        void ReplayUpdate();

        void ReplayPostUpdate();

        void LoadFromJSON(JSONNode node);

        JSONNode SaveToJSON();
    }
}
