/*
 * Wraps one welcome-screen item GameObject and keeps its child UI in step with its data. Setting
 * the name, resource type, sprite or QR code writes straight into fixed child positions of the
 * prefab. Init fills both images, either from the sprites passed in or by downloading them from
 * spriteUrl and qrCodeUrl, then hides the download area and wires its button. Clicking the item
 * opens videos in the collaborative player and opens http or https links in the system browser.
 * The download path saves the url's file into a Videos folder and shows the progress as an image
 * fill.
 */
using System;
using System.Net;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.UI;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Utils.Network;
using FilterMode = UnityEngine.FilterMode;

namespace ZALRAZO.Unity.XR {
    public class UIWelcomeItemData {
        public GameObject gameObject { get; private set; }
        private string _name = string.Empty;
        private ResourceType _resourceType = ResourceType.Website;
        private Sprite _sprite;
        private Sprite _qrCode;
        private Image _downloadPicto;
        private Image _downloadProgress;
        public string name {
            get { return _name; }
            set {
                _name = value;
                // The UI is only touched while IsComponentDestroyed reports the object alive. The
                // backing field is stored either way.
                if (!gameObject.IsComponentDestroyed()) {
                    gameObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = name;
                }
            }
        }

        public ResourceType resourceType {
            get => _resourceType;
            set {
                _resourceType = value;
                if (!gameObject.IsComponentDestroyed()) {
                    // The indicator at child 1 of child 0 is shown only for Video and Audio items.
                    gameObject.transform.GetChild(0).GetChild(1).gameObject.SetActive(resourceType == ResourceType.Video || resourceType == ResourceType.Audio);
                }
            }
        }
        public string url { get; set; }
        public string appRef { get; set; }
        public string spriteUrl {get; set; }

        public Sprite sprite {
            get => _sprite; set {
                _sprite = value;
                if (!gameObject.IsComponentDestroyed()) {
                    var img = gameObject.transform.GetChild(0).GetChild(0).GetComponentInChildren<Image>(true);
                    img.sprite = sprite;
                    // A null sprite, such as one from a failed download, hides the image instead
                    // of showing it empty.
                    img.gameObject.SetActive(sprite != null);
                }
            }
        }

        public string qrCodeUrl {get;set;}

        public Sprite qrCode {
            get => _qrCode;
            set {
                _qrCode = value;
                if (!gameObject.IsComponentDestroyed()) {
                    var img = gameObject.transform.GetChild(2).GetComponentInChildren<Image>(true);
                    img.sprite = qrCode;
                    img.gameObject.SetActive(qrCode != null);
                }
            }
        }
        /// <summary>
        /// Rebuilds the Videos path under the loaded settings' downloads folder on every read, and
        /// creates the folder when it is missing.
        /// </summary>
        private static string _videoDownloadFolder {
            get {
                var directory = PathEx.Normalize(Path.Combine(XREnvironment.loadedSettings.downloadsFolder, "Videos"));
                if (!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }

                return directory;
            }
        }

        public bool allowDownload {get;set;}

        public UIWelcomeItemData(GameObject instance) {
            gameObject = instance;
            // The click listener is added once here, so each wrapper registers exactly one Click
            // handler.
            gameObject.GetComponent<Button>().onClick.AddListener(Click);
        }

        /// <summary>
        /// Only the sprites that were not passed in are downloaded, the main image with bilinear
        /// filtering and the QR code with point filtering.
        /// </summary>
        public async Task Init(Sprite mainSprite = null, Sprite qrCodeSprite = null) {
            if(mainSprite == null)
                sprite = await LoadSpriteFromURL(spriteUrl, FilterMode.Bilinear);
            else
                sprite = mainSprite;

            if(qrCodeSprite == null)
                qrCode = await LoadSpriteFromURL(qrCodeUrl, FilterMode.Point);
            else 
                qrCode = qrCodeSprite;
            // allowDownload is forced to false, so the download area at child 3 starts hidden. Its
            // button's first and second children serve as the pictogram and the progress image.
            allowDownload = false;
            gameObject.transform.GetChild(3).gameObject.SetActive(allowDownload);
            Button downloadButton = gameObject.transform.GetChild(3).GetComponentInChildren<Button>();
            downloadButton.onClick.AddListener(ClickDownload);
            _downloadPicto = downloadButton.transform.GetChild(0).GetComponent<Image>();
            _downloadProgress = downloadButton.transform.GetChild(1).GetComponent<Image>();
            _downloadProgress.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns null when the url is empty, the host is unreachable, no file exists after the
        /// download, or the bytes do not load as an image. The file goes to a temp path from
        /// PathEx.GetTempJSONFileName before it is read back.
        /// </summary>
        private async Task<Sprite> LoadSpriteFromURL(string url, FilterMode filterMode = FilterMode.Bilinear)
        {
            Sprite sprite = null;
            if (!string.IsNullOrEmpty(url))
            {
                Network.URLData urlData = new Network.URLData(url);
                // A reachability check with a plain URLData comes first, and the actual GET
                // request is only sent when that check reports the url reachable.
                await Network.CheckForInternetConnectionTaskAsync(urlData);
                if (urlData.isReachable)
                {
                    urlData = new Network.URLData(url, RequestType.GET);
                    string destination = PathEx.GetTempJSONFileName();
                    await Network.GetFileTask(urlData, destination);
                    if (File.Exists(destination))
                    {
                        var data = await File.ReadAllBytesAsync(destination);
                        Texture2D texture = new Texture2D(1,1);
                        texture.filterMode = filterMode;
                        if(ImageConversionUtils.LoadImage(texture, data))
                        {
                            sprite = UIUtils.CreateSprite(texture);
                        }
                    }
                }
            }
            return sprite;
        }

        private void Click() {
            // Video items open in CollaborativeVideoPlayer with their url and name. Every other
            // type, whether listed or not, takes the default branch.
            switch (resourceType) {
                case ResourceType.Video:
                    CollaborativeVideoPlayer.Show(url, name);
                    break;
                case ResourceType.Website:
                case ResourceType.Document:
                case ResourceType.Audio:
                default:
                    // Only absolute http or https URLs are opened. A relative path or a file: URL
                    // just logs a warning.
                    if (Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) {
                        UnityEngine.Application.OpenURL(uri.AbsoluteUri);
                    }
                    else {
                        Debug.LogWarning($"Unsupported resource url: {url}");
                    }
                    break;
            }
        }
        private void ClickDownload() {
            _ = DownloadInternal();
        }

        private async Task DownloadInternal() {
            // The button under child 2 is disabled, and the pictogram is swapped for the progress
            // image, until OnDownloadCompleted restores them.
            gameObject.transform.GetChild(2).GetComponentInChildren<Button>().interactable = false;
            _downloadPicto.gameObject.SetActive(false);
            _downloadProgress.gameObject.SetActive(true);

            var urlData = new Network.URLData(url);
            // The file is named from the item name's hash code plus the url's extension. Example:
            // a url ending in clip.mp4 yields "<hash>.mp4" inside the Videos folder.
            var destination = Path.Combine(_videoDownloadFolder, $"{name.GetHashCode()}{Path.GetExtension(url)}");

            await Network.GetFileTask(urlData, destination, OnDownloadCompleted, OnDownloadProgress);
            
        }
        
        private void OnDownloadCompleted(HttpStatusCode httpStatusCode)
        {
            Debug.Log(httpStatusCode.ToString());
            gameObject.transform.GetChild(2).GetComponentInChildren<Button>().interactable = true;
            _downloadPicto.gameObject.SetActive(true);
            _downloadProgress.gameObject.SetActive(false);
            // Only an OK status hides the child 2 area. Any other status leaves it visible with
            // its button enabled again.
            if(httpStatusCode == HttpStatusCode.OK)
            {
                gameObject.transform.GetChild(2).gameObject.SetActive(false);
            }
        }

        private void OnDownloadProgress(string ID, float value, long BytesReceived, long TotalBytesToReceive)
        {
            // The fill is the fraction of bytes received, for example 250 of 1000 gives 0.25. The
            // ID and value arguments are not used.
            var fillAmount = (float)BytesReceived / TotalBytesToReceive;
            _downloadProgress.fillAmount = fillAmount;
        }
    }
}
