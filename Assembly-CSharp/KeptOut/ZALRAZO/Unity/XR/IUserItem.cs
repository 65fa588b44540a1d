/*
 * Adds a settable activeUser, of type IUser, to a game object.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserItem : ZALRAZO.Unity.IGameObject
	{
		IUser activeUser { get; set; }
	}
}
