/*
 * Hooks a game object into replay through six lifecycle callbacks, per-tick SaveData and LoadData
 * with a float ratio, JSON round-tripping, and settable replay data and id.
 */
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	public interface IReplayable : ZALRAZO.Unity.IGameObject
	{
		void ReplayAwake();

		void ReplayPreUpdate();

		void ReplayUpdateRecording();

		void ReplayUpdateReplaying();

		void ReplayUpdate();

		void ReplayPostUpdate();


		void SaveData(long tick, long subtick);

		void LoadData(long tick, long subtick, float ratio);


		/// <summary>
		/// These JSON members match the signatures in ISaveable without inheriting it, so one
		/// method pair on a class satisfies both interfaces.
		/// </summary>
		void LoadFromJSON(JSONNode node);

		JSONNode SaveToJSON();


		IReplayData replayData { get; set; }

		string replayId { get; set; }
	}
}
