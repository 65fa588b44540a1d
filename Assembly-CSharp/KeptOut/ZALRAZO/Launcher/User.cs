/*
 * Holds the logged-in user's identity fields and copies them to and from JSON.
 */
using UnityEngine;

using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Launcher
{
	internal class User
	{
		public string name;
		public string userName;
		public string partnerDisplayName;
		public string partnerID;
		public string sessionID;
		public bool isLogged = false;

		public void Clear()
		{
			this.isLogged = false;
			this.name = string.Empty;
			this.userName = string.Empty;
			this.partnerDisplayName = string.Empty;
			this.partnerID = string.Empty;
			this.sessionID = string.Empty;
		}

		/// <summary>
		/// Only four fields are written. sessionID and isLogged are left out, and FromJSON leaves
		/// those two as they were.
		/// </summary>
		public void ToJSON(JSONNode rootNode)
		{
			rootNode["name"] = this.name;
			rootNode["userName"] = this.userName;
			rootNode["partnerDisplayName"] = this.partnerDisplayName;
			rootNode["partnerID"] = this.partnerID;
		}

		public void FromJSON(JSONNode rootNode)
		{
			this.name = rootNode["name"];
			this.userName = rootNode["userName"];
			this.partnerDisplayName = rootNode["partnerDisplayName"];
			this.partnerID = rootNode["partnerID"];
		}
	}
}
