using System;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Extension helpers that build readable labels for replayable objects.
	/// </summary>
	public static class IReplayableExtensions
	{
		/// <summary>
		/// Returns the extended name of the provided replayable.
		/// </summary>
		public static string GetName(this IReplayable replayable)
		{
			// retrieve what the replayable is
			string name = replayable.ToString();

			// returns wrapping type name with backets <>
			name = name.Replace(" (", "<");
			// Only the first " (" becomes "<" but every ")" becomes ">", so a name holding other
			// parentheses also has its closing ones rewritten.
			name = name.Replace(")", ">");

			// A null replayId is written as empty, so the result then ends with a trailing space
			// after the name.
			string replayId = replayable.replayId ?? string.Empty;

			// Example: "Door (Hinge)" with id "12" gives "Door<Hinge> 12".
			return $"{name} {replayId}";
		}
	}
}
