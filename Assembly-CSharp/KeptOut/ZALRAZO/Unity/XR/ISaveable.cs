/*
 * Declares a JSON load and save pair; IReplayable declares the same signatures, so one
 * implementation serves both.
 */
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
	public interface ISaveable
	{
		void LoadFromJSON(JSONNode node);

		JSONNode SaveToJSON();
	}
}
