/*
 * Holds state shared by the user window's partial parts: the input length limit, a reflected field
 * handle, and the two message kinds.
 */
using System.Reflection;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

#region Project Usings
using Object = UnityEngine.Object;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;

using Gender = ZALRAZO.Unity.XR.Gender;

using UIAdvancedFileBrowser = ZALRAZO.Unity.XR.UI.FileBrowser.UIAdvancedFileBrowser;
#endregion

namespace ZALRAZO.Unity.XR.UI
{
    public partial class UIUser : ZALRAZO.Unity.UI.UIWindow
    {
        /// <summary>
        /// Checks use '&lt;', so a 24-character input passes and a 25-character one fails.
        /// </summary>
        private const int __MAX_INPUT_LENGTH = 25;

        private FieldInfo _userPathFieldInfo;

        private enum MessageType
        {
            information,
            error
        }
   }
}
