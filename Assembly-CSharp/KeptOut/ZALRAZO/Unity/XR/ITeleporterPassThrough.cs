/*
 * Adds one settable flag, passThroughActive, to a game object.
 */
namespace ZALRAZO.Unity.XR
{
	public interface ITeleporterPassThrough : ZALRAZO.Unity.IGameObject
	{
		bool passThroughActive { get; set; }
	}
}
