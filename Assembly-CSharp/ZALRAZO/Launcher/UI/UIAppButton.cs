using System;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// One tile of the library: a click opens the application, the toggle marks it as favourite, and its download
    /// data shows the download, install and uninstall progress.
    /// </summary>
    public class UIAppButton : MonoBehaviour
    {
        [SerializeField, Required] private Button _button;
        [SerializeField, Required] private Toggle _favoriteToggle;
        [SerializeField, Required] private Image _image;
        [SerializeField] private UIAppButtonDownloadData _downloadData;
        [SerializeField] private GameObject _uninstallButton;

        internal ApplicationCustomData.Entry entry { get; private set; }
        internal Target target { get; private set; }
        internal UIAppButtonDownloadData downloadData => _downloadData;

        internal event Action<UIAppButton> OnClick;
        internal event Action<UIAppButton, bool> OnFavoriteChanged;

        internal void Init(ApplicationCustomData.Entry entry, Target target, bool installed, bool favorite)
        {
            this.entry = entry;
            this.target = target;
            name = entry.reference;
            _image.sprite = entry.mainImage;
            var label = GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            if (label != null)
            {
                label.text = entry.name;
            }

            _downloadData.Init(this);
            _downloadData.currentTarget = target;
            _downloadData.currentApplicationEntryBase = entry;
            _downloadData.isInstalled = installed;
            _downloadData.SetDownloadButtonState(!installed && !entry.isSoon);
            _uninstallButton.SetActive(installed);
            _favoriteToggle.SetIsOnWithoutNotify(favorite);
            _button.onClick.AddListener(() => OnClick?.Invoke(this));
            _favoriteToggle.onValueChanged.AddListener(value => OnFavoriteChanged?.Invoke(this, value));
        }

        internal void DoUpdate()
        {
            _downloadData.DoUpdate();
        }

        /// <summary>The tile's Download button (a call set in the prefab): the library downloads this target's release.</summary>
        public void OnClickDownload()
        {
            NotifyManager.SendMessage(this, "REQUEST_DOWNLOAD_APP", entry, target);
        }

        /// <summary>The tile's Uninstall button (a call set in the prefab): asks, then runs the application's uninstaller.</summary>
        public void OnClickUninstall()
        {
            _downloadData.RequestUninstall();
        }
    }
}
