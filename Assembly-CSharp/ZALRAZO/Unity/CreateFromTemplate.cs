/*
 * Holds a script file name and folder; Reset, which runs when the component is added or reset,
 * sets the name to the GameObject's name plus .cs.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
	[AddComponentMenu("ZALRAZO/Create From Template")]
	public class CreateFromTemplate : MonoBehaviour
	{
		[SerializeField] private bool editorAddComponent = false;

		//Optional:
		public string filename = "MonoBehaviour.cs";
		public string directory = "Assets/_/Scripts/";

		void Reset()
		{
			filename = gameObject.name + ".cs";
		}
	}
}
