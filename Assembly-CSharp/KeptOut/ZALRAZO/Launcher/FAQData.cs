/*
 * Converts a title and details pair to and from a JSON node. GetJSON writes both fields into a
 * node the caller supplies, and ReadFromJSON builds a new instance from a node.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Launcher
{
	public class FAQData
	{
		public string title = string.Empty;
		public string details = string.Empty;

		//-------------------------------------

		public void GetJSON(JSONNode rootNode)
		{
			try
			{
				rootNode["title"] = title;
				rootNode["details"] = details;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		public static FAQData ReadFromJSON(JSONNode rootNode)
		{
			FAQData newData = new FAQData();
			try
			{
				newData.title = rootNode["title"];
				newData.details = rootNode["details"];

				// Empty or missing details are replaced by a fixed placeholder sentence. If
				// reading throws, the exception is logged and the partly filled instance is still
				// returned.
				if (string.IsNullOrEmpty(newData.details))
				{
					newData.details = "Description à venir, consultez la FAQ complète en cliquant sur un des boutons affichés à l'écran.";
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}

			return newData;
		}
	}
}
