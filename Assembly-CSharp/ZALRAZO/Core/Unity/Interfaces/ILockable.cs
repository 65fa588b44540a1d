namespace ZALRAZO.Core.Unity.Interfaces
{
	
	/// <summary>
	/// Lockable interface can be extended by entities that can be locked/unlocked 
	/// </summary>
	public interface ILockable
	{
	
		/// <summary>
		/// Read-only here; state changes only through Lock and Unlock.
		/// </summary>
		bool locked {get;}

		void Lock();
		void Unlock();	
	}

}
