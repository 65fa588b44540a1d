/*
 * A replayable component with no data of its own, placed in the third unordered replay level and
 * the replay init family; resetting it in the editor generates a fresh replay id.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    [AddComponentMenu("ZALRAZO/Replayable/Replay Behaviour [IReplayable]")]
    public class ReplayBehaviour : ReplayableBase
    {
        public override ReplayManager.OrderingLevel orderingLevel
        {
            get { return ReplayManager.OrderingLevel.Unordered3; }
        }

        public override string asyncInitFamily
        {
            get { return "006_XR_REPLAY"; }
        }

        protected override void Reset()
        {
            GenerateReplayId();
        }
    }
}
