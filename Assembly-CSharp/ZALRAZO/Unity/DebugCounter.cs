/*
 * A component that exposes one public integer counter for inspection.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
	[AddComponentMenu("ZALRAZO/Debug/Debug Counter")]
	public class DebugCounter : MonoBehaviour
	{
		public int counter;
	}
}
