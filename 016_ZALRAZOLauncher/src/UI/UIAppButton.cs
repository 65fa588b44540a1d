using System;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;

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
            _favoriteToggle.SetIsOnWithoutNotify(favorite);
            _button.onClick.AddListener(() => OnClick?.Invoke(this));
            _favoriteToggle.onValueChanged.AddListener(value => OnFavoriteChanged?.Invoke(this, value));
        }

        internal void DoUpdate()
        {
            _downloadData.DoUpdate();
        }
    }
}
