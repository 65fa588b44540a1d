using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIRecordingAnimation: MonoBehaviour
	{
		public Image logo;

		// Update is called once per frame
		void Update()
		{
			// Shows the logo on even whole seconds and hides it on odd ones, giving a one-second
			// blink.
			logo.enabled = (int)Time.timeSinceLevelLoad % 2 == 0;
		}
	}
}
