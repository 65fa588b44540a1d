namespace ZALRAZO.Core.Unity.Interfaces
{
	
	/// <summary>
	/// Basic interface for properties that can be turned on and off
	/// </summary>
	public interface IActivable
	{
		/// <summary>
		/// Lowercase name allows reuse of existing Unity-style properties.
		/// </summary>
		bool active {get;set;}
	}

}
