/*
 * Adds no behaviour and only places the inherited navigation in the component menu.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Navigation/Rift")]
	public class RiftNavigation : OpenXRNavigation
	{
	}
}
