/*
 * Declares Play and Revert for a side and a user, built like IHandheld on the ZALRAZO.Core
 * IGameObject.
 */
using ZALRAZO.Core.Unity.Interfaces;
namespace ZALRAZO.Unity.XR
{
	public interface IUserAnimation : ZALRAZO.Core.Unity.Interfaces.IGameObject
	{
		void Play(Side side, IUser user);

		void Revert(Side side, IUser user);
	}
}
