using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRAZO.Odoo.License
{
	public static class LicenseUtils
	{
		/// <summary>
		/// Special function. For OpenXR check if we contain HTC Vive or Oculus Rift
		/// </summary>
		public static bool ContainsSystem(List<string> systems, string system)
		{
			bool rv = false;

			// Matching is ordinal and case-insensitive. A null system throws here, and null
			// systems throws in Contains.
			if(system.Equals("OPENXR", StringComparison.OrdinalIgnoreCase))
			{
				// An OPENXR query also passes when the list names VIVE or RIFT, so OpenXR is
				// accepted on either headset.
				rv = systems.Contains(system, StringComparer.OrdinalIgnoreCase)
					|| systems.Contains("VIVE", StringComparer.OrdinalIgnoreCase)
					|| systems.Contains("RIFT", StringComparer.OrdinalIgnoreCase);
			}
			else
			{
				rv = systems.Contains(system, StringComparer.OrdinalIgnoreCase);
			}
			return rv;
		}
	}
}
