/*
 * Exposes one side's ray and grab data, default and current colors with a nullable override,
 * controller visibility and scale, and separate visibility setters for the ray and the grab.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Marked Obsolete, so every reference to this interface draws a deprecation warning.
	/// </summary>
	[Obsolete("DEPRECATED, will be removed soon, moved to ZALRAZO.Unity.XR.Controller.UserDevice")]
	public interface IVisualRay
	{
		Side side { get; }
		RayData ray { get; }
		GrabData grab { get; }

		Color defaultColor { get; }

		Color color { get; set; }
		Color? overridenColor { get; set; }

		bool controllerVisible { get; set; }

		float controllerScale { get; set; }


		bool visible { get; set; }

		void SetRayVisible(bool visible);

		void SetGrabVisible(bool visible);
	}
}
