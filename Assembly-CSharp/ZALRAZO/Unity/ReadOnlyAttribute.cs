using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Readonly property attribute.
	/// Example:
	/// [ReadOnly] public string text;
	/// </summary>
	public class ReadOnlyAttribute : PropertyAttribute {}
}
