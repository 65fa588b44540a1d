/*
 * Describes one save for listing and reloading: who saved it, under which activity and title, in
 * which scene and when, which files belong to it, and an optional thumbnail. ReadJSON and
 * WriteJSON extend BaseFile's JSON with a settings object holding these values, and each reads
 * back what the other writes.
 */
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils.JSON;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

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

        public override float contentVersion { get { return 1; } }

        public List<string> savedFiles = new List<string>();
        public Sprite imageSprite { get; set; }

        public override JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
        {
            rootNode = base.ReadJSON(fileName, rootNode);

            JSONNode settingsNode = rootNode["settings"].AsObject;
            this.user = settingsNode["user"];
            this.activity = settingsNode["activity"];
            this.sceneName = settingsNode["sceneName"];
            this.sceneBuildIndex = settingsNode["sceneBuildIndex"].AsInt;
            this.scenePath = settingsNode["scenePath"];
            // The date is kept as DateTime.Ticks, so the long written by WriteJSON rebuilds
            // exactly the same DateTime.
            this.date = new DateTime(settingsNode["date"].GetLong(0));
            this.title = settingsNode["title"];
            if (string.IsNullOrEmpty(this.title))
            {
                // A save without a title gets one built from its user and date: the user name, a
                // dot, then day.month.year.hour.minute with two-digit parts and a four-digit year.
                // The quoted dots are literal, so the culture cannot change them.
                string dateStr = this.date.ToString("dd'.'MM'.'yyyy'.'HH'.'mm");
                this.title = $"{this.user}.{dateStr}";
            }

            JSONNode savedFilesArrayNode = settingsNode["savedFiles"].AsArray;
            // Entries are appended to the current list, so reading into an instance that already
            // holds files adds to them instead of replacing them.
            for (int i = 0; i < savedFilesArrayNode.count; i++)
            {
                this.savedFiles.Add(savedFilesArrayNode[i].value);
            }

            string imageDataBase64 = settingsNode["imageData"];
            if (!string.IsNullOrEmpty(imageDataBase64))
            {
                // The thumbnail is stored as Base64 text of PNG bytes; here it is decoded back to
                // bytes, loaded into a texture and wrapped in a sprite.
                byte[] imageData = Convert.FromBase64String(imageDataBase64);
                var texture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
                ImageConversionUtils.LoadImage(texture, imageData);
                imageSprite = UIUtils.CreateSprite(texture);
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

            JSONNode savedFilesArrayNode = settingsNode["savedFiles"].AsArray;
            for (int i = 0; i < this.savedFiles.Count; i++)
            {
                // Files are written in list order, and ReadJSON keeps that order when it rebuilds
                // the list.
                savedFilesArrayNode[i] = this.savedFiles[i];
            }
            if (imageSprite != null)
            {
                // The thumbnail key is written only when a sprite exists; for a missing or empty
                // value, ReadJSON leaves imageSprite unset.
                settingsNode["imageData"] = Convert.ToBase64String(ImageConversionUtils.EncodeToPNG(imageSprite.texture));
            }

            return rootNode;
        }
    }
}
