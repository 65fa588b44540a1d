/*
 * Replayable component with no state beyond the base save, in the replay init family at the AFTER
 * ordering level; Reset assigns a fresh replay id.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Replayable/Replay Behaviour [IReplayable]")]
	[DisallowMultipleComponent]
	public class ReplayBehaviour : ReplayableBase
	{
		public override OrderingLevel orderingLevel => OrderingLevel.AFTER;
		public override string asyncInitFamily => XRAsyncInitFamiliesData.REPLAY;

		protected override void Reset()
        {
            GenerateReplayId();
        }
    }
}
