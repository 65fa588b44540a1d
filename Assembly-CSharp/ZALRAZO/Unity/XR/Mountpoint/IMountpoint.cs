using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.Mountpoint
{
	public interface IMountpoint : IGameObject
	{
		/// <summary>
		/// Flag that callers can toggle at runtime to switch this mountpoint on or off.
		/// </summary>
		bool active { get; set; }

		//Most of the time the attachedTransform is equal to the mountpoint's transform
		//But some times you may want to have a part of the mountpoint being the anchor and not the mountpoint itself
		Transform attachedTransform { get; set; }
	}
}
