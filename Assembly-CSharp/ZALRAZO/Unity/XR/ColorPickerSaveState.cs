/*
 * Serializable pairing of a cache hash with a color, holding one saved color choice.
 */
using System;
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	[Serializable]
	public class ColorPickerSaveState
	{
		#region Init
        
		public int hash
		{
			get;
			set;
		}
        
		public Color color
		{
			get;
			set;
		}

		#endregion
	}
}
