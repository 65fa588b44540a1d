/*
 * Pairs an application ID with a list of partner names that starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Launcher
{
	internal class SpecificReferenceData
	{
		public int applicationID;
		public List<string> partners;

		public SpecificReferenceData(int applicationID)
		{
			this.applicationID = applicationID;
			this.partners = new List<string>();
		}
	}
}
