using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Edit scriptable property attribute.
	/// Example:
	/// [EditScriptable] public Weapon weapon;
	/// </summary>
	public class EditScriptableAttribute : PropertyAttribute {}
}
