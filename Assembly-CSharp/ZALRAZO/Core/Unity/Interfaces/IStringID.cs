namespace ZALRAZO.Core.Unity.Interfaces
{
	
	/// <summary>
	/// StrinID basic interface for elements that have a "string id" property (not to be confused with monobehaviour's traditional "string name").
	/// </summary>
	public interface IStringID
	{
		/// <summary>
		/// Separate from GameObject name, so renaming objects leaves ids intact.
		/// </summary>
		string id {get;}
	}

}
