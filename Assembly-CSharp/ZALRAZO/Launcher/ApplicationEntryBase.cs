/*
 * Holds the shared catalogue data for a launcher entry and turns its base64-encoded images into
 * sprites in two stages. A subclass parses JSON and calls LoadImagesFromJSON, which only stores
 * the encoded strings. LoadMainImage then decodes the main, pictogram and corner images, and
 * LoadSecondaryImages decodes the QR code and tooltip images and then raises
 * SecondaryImagesLoaded. After decoding, each encoded string is set to null or cleared, so calling
 * a loader again does no work for that image. Both loaders are coroutines that do all their work
 * before their single yield.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils.JSON;
using static ZALRAZO.Unity.XR.Manifest;
using ZALRAZO.Unity;

namespace ZALRAZO.Launcher
{
    public abstract class ApplicationEntryBase
    {
        /// <summary>
        /// An image field may carry this value instead of base64 data; it is compared
        /// case-insensitively, and like a null or empty string it means there is no image.
        /// </summary>
        const string __STR_FALSE = "false";

        private string _image64;
        private string _pictoImage64;
        private string _cornerImage;
        private List<string> _tooltipImages64;
        private string _qrCodeString;

        /// <summary>
        /// Raised at the end of LoadSecondaryImages, after qrCode and tooltipImages are set; an
        /// exception from a handler is logged and not rethrown.
        /// </summary>
        public event EmptyEvent SecondaryImagesLoaded;

        public string name { get; set; }
        public string reference { get; internal set; }
        public int applicationID { get; set; } = -1;
        public Data.Type type { get; set; }
        public Tag[] tags { get; protected set; }
        public Dictionary<Target, Release> latestVersions { get; set; }
        public bool isSoon { get; protected set; }
        public bool isFree { get; protected set; }
        public Sprite mainImage { get; private set; }
        public Sprite pictoImage { get; private set; }
        public Sprite cornerImage { get; private set; }
        public List<Sprite> tooltipImages { get; private set; }
        public Sprite qrCode { get; private set; }

        /// <summary>
        /// Only copies the encoded strings and leaves decoding to the loaders. A tooltip entry
        /// whose name equals "qrcode" in any case becomes the QR code source rather than a tooltip,
        /// and if several entries match, the last one wins. The tooltip list is recreated on each
        /// call, so earlier entries are dropped.
        /// </summary>
        protected void LoadImagesFromJSON(JSONNode parent)
        {
            _image64 = parent["image"];
            _pictoImage64 = parent["pictogramImage"];
            _cornerImage = parent["cornerImage"];

            var tooltipImagesArray = parent["tooltipImages"].AsArray;
            _tooltipImages64 = new List<string>();

            for (int i = 0; i < tooltipImagesArray.count; ++i)
            {
                JSONClass tooltipEntry = tooltipImagesArray[i].AsObject;
                if (tooltipEntry["name"].value.Equals("qrcode", StringComparison.OrdinalIgnoreCase))
                {
                    _qrCodeString = tooltipEntry["image"].value.ToString();
                }
                else
                {
                    _tooltipImages64.Add(tooltipEntry["image"].value.ToString());
                }
            }
        }

        public IEnumerator LoadMainImage()
        {
            // Skipped when the field is null, empty or "false"; otherwise FromBase64String throws
            // on malformed text, and the exception leaves the coroutine.
            if (!string.IsNullOrEmpty(_image64) && !_image64.Equals(__STR_FALSE, StringComparison.OrdinalIgnoreCase))
            {
                byte[] buffer = Convert.FromBase64String(_image64);
                // The 1x1 size is only a starting size, because LoadImage resizes the texture to
                // the decoded image; the name joins the entry name and the field.
                Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false) { name = $"{name}_image64" };
                t.LoadImage(buffer);
                mainImage = t.CreateSprite();

                // Releases the encoded text and keeps a repeated call from building another
                // texture.
                _image64 = null;
            }

            if (!string.IsNullOrEmpty(_pictoImage64) && !_pictoImage64.Equals(__STR_FALSE, StringComparison.OrdinalIgnoreCase))
            {
                byte[] buffer = Convert.FromBase64String(_pictoImage64);
                Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false) { name = $"{name}_pictoImage64" };
                t.LoadImage(buffer);
                pictoImage = t.CreateSprite();

                _pictoImage64 = null;
            }

            if (!string.IsNullOrEmpty(_cornerImage) && !_cornerImage.Equals(__STR_FALSE, StringComparison.OrdinalIgnoreCase))
            {
                byte[] buffer = Convert.FromBase64String(_cornerImage);
                Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false) { name = $"{name}_cornerImage" };
                t.LoadImage(buffer);

                cornerImage = t.CreateSprite();

                _cornerImage = null;
            }

            yield return null;
        }

        public IEnumerator LoadSecondaryImages()
        {
            if (!string.IsNullOrEmpty(_qrCodeString) && !_qrCodeString.Equals(__STR_FALSE, StringComparison.OrdinalIgnoreCase))
            {
                byte[] buffer = Convert.FromBase64String(_qrCodeString);
                Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false) { name = $"{name}_qrCode" };
                t.LoadImage(buffer);

                qrCode = t.CreateSprite();
                _qrCodeString = null;
            }

            if (_tooltipImages64 != null)
            {
                // Capacity matches the encoded count, but only images that LoadImage accepts are
                // added, so the sprite list can be shorter than the encoded list and its indices
                // need not match the numbers in the texture names.
                this.tooltipImages = new List<Sprite>(_tooltipImages64.Count);
                for (int i = 0; i < _tooltipImages64.Count; ++i)
                {
                    if (!string.IsNullOrEmpty(_tooltipImages64[i]) && !_tooltipImages64[i].Equals(__STR_FALSE, StringComparison.OrdinalIgnoreCase))
                    {
                        byte[] buffer = Convert.FromBase64String(_tooltipImages64[i]);
                        // Texture names count from 1, so the third entry becomes name_tooltip3.
                        Texture2D t = new Texture2D(1, 1, TextureFormat.RGB24, false) { name = $"{name}_tooltip{i + 1}" };
                        if (t.LoadImage(buffer))
                        {
                            tooltipImages.Add(t.CreateSprite());
                        }
                    }
                }
                // Clearing instead of nulling keeps the list non-null, so a second call builds an
                // empty sprite list rather than taking the warning branch.
                _tooltipImages64.Clear();
            }
            else
            {
                Debug.LogWarningFormat("The tooltip images collection is null, this whould no happen ({0})", this.name);
                // Listeners get an empty list rather than null.
                tooltipImages = new List<Sprite>();
            }

            try
            {
                this.SecondaryImagesLoaded?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            yield return null;
        }

        /// <summary>
        /// Shows the display name and the reference, for example "Demo =&gt; demo".
        /// </summary>
        public override string ToString()
        {
            return $"{name} => {reference}";
        }
    }
}
