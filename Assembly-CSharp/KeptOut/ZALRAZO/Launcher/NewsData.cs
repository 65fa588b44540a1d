/*
 * Serializable news item that round-trips through a JSON node. GetJSON writes each field, turning
 * both image URLs into remote form and then into base64 text, and ReadFromJSON reads them back
 * into a new instance. Errors in either direction are logged, not thrown.
 */
using System;
using System.Text;
using ZALRAZO.Utils.JSON;
using UnityEngine;
using ZALRAZO.Utils.Network;



namespace ZALRAZO.Launcher
{
    [Serializable]
    public class NewsData
    {
        public const int __MAX_DISPLAYED_NEWS = 5;

        public string imageURL;
        public string pictoURL;
        /// <summary>
        /// -1 marks a news item with no ID; ReadFromJSON also falls back to -1 when the key is
        /// missing.
        /// </summary>
        public int ID = -1;
        public string title = string.Empty;
        public string details = string.Empty;


        public string moreInformationURL = string.Empty;
        public bool useEmbeddedBrowserForMoreInformation = true;
        
        public bool displayMoreInformationButton;

        /// <summary>
        /// The loaded sprites are neither written by GetJSON nor read by ReadFromJSON.
        /// </summary>
        public Sprite loadedSprite;
        public Sprite loadedPicto;

        public void GetJSON(JSONNode rootNode)
        {
            try
            {
                // The URL goes through Network.ConvertToRemoteURL, then UTF-8 bytes, then base64,
                // so the JSON holds only base64 text for it.
                rootNode["logoURL"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Network.ConvertToRemoteURL(imageURL)));
                rootNode["pictoURL"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(Network.ConvertToRemoteURL(pictoURL)));
                rootNode["ID"].AsInt = ID;
                rootNode["title"] = title;
                rootNode["details"] = details;
                rootNode["displayMoreInformationButton"].AsBool = displayMoreInformationButton;
                rootNode["moreInformationURL"] = moreInformationURL;
                rootNode["useEmbeddedBrowserForMoreInformation"].AsBool = useEmbeddedBrowserForMoreInformation;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static NewsData ReadFromJSON(JSONNode rootNode)
        {
            NewsData d = new NewsData();
            // A malformed base64 value throws FormatException; it is logged, and the partly filled
            // object is returned with defaults for unread fields.
            try
            {
                // Only the base64/UTF-8 wrapping is undone here; the remote-form URL from GetJSON
                // is kept as is.
                d.imageURL = Encoding.UTF8.GetString(Convert.FromBase64String(rootNode["logoURL"]));
                d.pictoURL = Encoding.UTF8.GetString(Convert.FromBase64String(rootNode["pictoURL"]));

                d.ID = rootNode["ID"].GetInt(-1);
                d.title = rootNode["title"];
                d.details = rootNode["details"];
                d.displayMoreInformationButton = rootNode["displayMoreInformationButton"].AsBool;
                d.moreInformationURL = rootNode["moreInformationURL"];
                d.useEmbeddedBrowserForMoreInformation = rootNode["useEmbeddedBrowserForMoreInformation"].AsBool;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return d;
        }
    }
}
