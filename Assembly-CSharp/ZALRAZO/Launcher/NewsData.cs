/*
 * Serialisable news item that round-trips through JSON. GetJSON writes its fields into a node,
 * storing the image and picto URLs in remote form as Base64 of their UTF-8 text. ReadFromJSON
 * decodes them back into a new instance.
 */
using System;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;
using UnityEngine;

namespace ZALRAZO.Launcher {
	[System.Serializable]
	public class NewsData {
		public int ID = -1;
		public string imageURL;
		public string pictoURL;
		public string title = string.Empty;
		public string details = string.Empty;
		public Sprite loadedSprite;
		public Sprite loadedPicto;
		public bool displayMoreInformationButton;
		public string moreInformationURL = string.Empty;

		public const int __MAX_DISPLAYED_NEWS = 5;

		public void GetJSON(JSONNode rootNode) {
			try {
				// An exception here is logged, and the keys after the failing one are not written.
				rootNode["logoURL"] = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Network.ConvertToRemoteURL(imageURL)));
				rootNode["pictoURL"] = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Network.ConvertToRemoteURL(pictoURL)));
				rootNode["ID"].AsInt = ID;
				rootNode["title"] = title;
				rootNode["details"] = details;
				rootNode["displayMoreInformationButton"].AsBool = displayMoreInformationButton;
				rootNode["moreInformationURL"] = moreInformationURL;
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		public static NewsData ReadFromJSON(JSONNode rootNode) {
			NewsData news = new NewsData();
			try {
				// Decoded URLs stay in the remote form that GetJSON wrote. If any read throws, the
				// exception is logged and the fields not yet read keep their initial values, e.g.
				// ID -1 and an empty title.
				news.imageURL = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(rootNode["logoURL"]));
				news.pictoURL = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(rootNode["pictoURL"]));
				news.ID = rootNode["ID"].GetInt(-1);
				news.title = rootNode["title"];
				news.details = rootNode["details"];
				news.displayMoreInformationButton = rootNode["displayMoreInformationButton"].AsBool;
				news.moreInformationURL = rootNode["moreInformationURL"];
			} catch (Exception e) {
				Debug.LogException(e);
			}
			return news;
		}
	}
}
