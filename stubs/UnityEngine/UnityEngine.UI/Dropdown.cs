// Stand-in for Unity's UnityEngine.UI.Dropdown: only its OptionData is used.
using System;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text { get; set; }
			public Sprite image { get; set; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
		}

		protected Dropdown() { }
	}
}
