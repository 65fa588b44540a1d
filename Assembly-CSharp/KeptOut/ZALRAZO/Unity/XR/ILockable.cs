/*
 * Holds a read-only locked flag, with Lock and Unlock as the only declared ways to change it.
 */
namespace ZALRAZO.Unity.XR
{
	public interface ILockable
	{
		bool locked { get; }

		void Lock();

		void Unlock();
	}
}
