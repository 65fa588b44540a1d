/*
 * Declares Grab by side and user, and Release; its IGameObject comes from ZALRAZO.Core, not from
 * ZALRAZO.Unity.
 */
using ZALRAZO.Core.Unity.Interfaces;
namespace ZALRAZO.Unity.XR
{
	public interface IHandheld : ZALRAZO.Core.Unity.Interfaces.IGameObject
	{
		void Grab(Side side, IUser user);

		void Release();
	}
}
