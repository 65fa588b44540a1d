/*
 * Lets a scene object place itself on a mountpoint, with optional extra arguments.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.Mountpoint
{
	public interface IMountable : IGameObject
	{
		void PlaceOnMountpoint(IMountpoint mountpoint, params object[] args);
	}
}
