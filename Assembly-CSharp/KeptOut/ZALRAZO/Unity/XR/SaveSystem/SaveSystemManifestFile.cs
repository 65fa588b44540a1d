/*
 * Describes one save in the "settings" object of a JSON file: who made it, for which activity and
 * scene, when, which files it includes, and a preview image. ReadJSON fills the fields from that
 * object and WriteJSON writes them back, keeping the date as ticks and the image as base64 PNG.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemManifestFile : BaseFile, ISerializable
    {
        public const string EXTENSION = ".json";
        public const int __VERSION = 1;

        public string title;
        public string user;
        public string activity;
        public string sceneName;
        public int sceneBuildIndex;
        public string scenePath;
        public DateTime date;
        /// <summary>
        /// Names of the files that belong to this save; ReadJSON appends to this list rather than
        /// replacing it.
        /// </summary>
        public List<string> savedFiles = new List<string>();
        public UnityEngine.Sprite imageSprite { get; set; } = null;

        public override float contentVersion { get { return __VERSION; } }

        public override JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
        {
            rootNode = base.ReadJSON(fileName, rootNode);
            JSONNode settingsNode = rootNode["settings"].AsObject;
            this.user = settingsNode["user"];
            this.activity = settingsNode["activity"];
            this.sceneName = settingsNode["sceneName"];
            this.sceneBuildIndex = settingsNode["sceneBuildIndex"].AsInt;
            this.scenePath = settingsNode["scenePath"];
            // The date is stored as a tick count, so it round-trips exactly with what WriteJSON
            // writes.
            this.date = new DateTime(settingsNode["date"].GetLong());
            this.title = settingsNode["title"];

            // Without a stored title, one is built from the user name, a dot, and then the date as
            // day.month.year.hour.minute, with two-digit fields and a four-digit year.
            if(string.IsNullOrEmpty(this.title))
            {
                string date = this.date.ToString("dd'.'MM'.'yyyy'.'HH'.'mm");
                string title = $"{this.user}.{date}";
                this.title = title;
            }

            JSONNode savedFilesNode = settingsNode["savedFiles"].AsArray;
            for (int i = 0; i < savedFilesNode.count; i++)
            {
                this.savedFiles.Add(savedFilesNode[i].value);
            }

            string encodedImage = settingsNode["imageData"];
            if (!string.IsNullOrEmpty(encodedImage))
            {
                byte[] imageData = Convert.FromBase64String(encodedImage);
                // The 256 by 256 size is only the starting size; Texture2D.LoadImage resizes the
                // texture to the decoded image.
                UnityEngine.Texture2D tex2d = new UnityEngine.Texture2D(256, 256, UnityEngine.TextureFormat.RGBA32, false);
                tex2d.LoadImage(imageData);
                imageSprite = tex2d.CreateSprite();
            }
            return rootNode;
        }

        public override JSONNode WriteJSON(string fileName)
        {
            JSONNode rootNode = base.WriteJSON(fileName);
            JSONNode settingsNode = rootNode["settings"].AsObject;
            settingsNode["settingsVersion"].AsInt = __VERSION;
            settingsNode["user"] = this.user;
            settingsNode["title"] = this.title;
            settingsNode["activity"] = this.activity;
            settingsNode["sceneName"] = this.sceneName;
            settingsNode["sceneBuildIndex"].AsInt = this.sceneBuildIndex;
            settingsNode["scenePath"] = this.scenePath;
            settingsNode["date"].AsLong = this.date.Ticks;
            JSONNode savedFilesNode = settingsNode["savedFiles"].AsArray;
            for (int i = 0; i < this.savedFiles.Count; i++)
            {
                savedFilesNode[i] = this.savedFiles[i];
            }
            // imageSprite must be set before writing, because its texture is encoded to PNG here.
            settingsNode["imageData"] = Convert.ToBase64String(imageSprite.texture.EncodeToPNG());
            return rootNode;
        }
    }
}
