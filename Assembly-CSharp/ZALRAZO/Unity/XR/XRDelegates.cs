/*
 * Declares a callback type that receives two JSON nodes, one for settings and one for the app.
 */
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    public delegate void OnSettingsDelegate(JSONNode settingsNode, JSONNode appNode);
}
