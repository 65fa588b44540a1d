/*
 * Receives pointer Enter, Stay and Exit with an optional device and returns a bool, plus
 * interaction and OnDestroy calls.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserTarget : ZALRAZO.Unity.IGameObject, ZALRAZO.Unity.IActivable
	{
		void OnDestroy();

		bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null);

		void OnInteract(IUserDevice userDevice);
	}
}
