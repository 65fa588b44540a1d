/*
 * Asset holding the XR user kind, the assist flag and the edit toggles, which all default to true;
 * XRPlayer reads them through its matching properties.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class XRSettings : ScriptableObject
	{
		public XRUser user;

		public bool assist = true;

		public bool editPlayerSettings = true;

		public bool editEyeMask = true;

		public bool editVRDevice = true;

		public bool editApiRendering = true;

		public bool editRunInBackground = true;

		public bool editSplashScreenShow = true;

		public bool editGpuSkinning = true;

		public bool editIcons = true;
	}
}
