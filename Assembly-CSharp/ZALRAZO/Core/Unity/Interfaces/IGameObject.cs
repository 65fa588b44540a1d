using UnityEngine;


namespace ZALRAZO.Core.Unity.Interfaces
{
	
	/// <summary>
	/// IGameObject is the interface for every game object related element
	/// </summary>
	public interface IGameObject
	{
		/// <summary>
		/// Named to match Component members, so MonoBehaviours can satisfy these without extra
		/// code.
		/// </summary>
		Transform transform {get;}
		GameObject gameObject {get;}
		bool enabled {get;set;}
	}

}
