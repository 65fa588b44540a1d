/*
 * Adds one method to a game object that returns a newly generated replay id string.
 */
namespace ZALRAZO.Unity.XR
{
	public interface ICustomReplayID : ZALRAZO.Unity.IGameObject
	{
		string GenerateNewReplayID();
	}
}
