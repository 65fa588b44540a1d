/*
 * Two ways to add a custom folder: shortcut (0), remoteDrive (1).
 */
namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    internal enum CustomFolderAddType
    {
        shortcut,
        remoteDrive
    }
}
