/*
 * Kinds of custom folder entry: shortcut (0) or remote drive (1).
 */
using UnityEngine;
using ZALRAZO.Unity.XR.Generic;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    internal enum CustomFolderAddType { shortcut = 0, remoteDrive = 1 };
}
