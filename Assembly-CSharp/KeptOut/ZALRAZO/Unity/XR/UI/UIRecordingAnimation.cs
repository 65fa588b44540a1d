/*
 * Blinks the logo: visible on even whole seconds since level load.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIRecordingAnimation : MonoBehaviour
	{
		public Image logo;

		void Update()
		{
			logo.enabled = ((int)(Time.timeSinceLevelLoad)) % 2 == 0;
		}
	}
}
