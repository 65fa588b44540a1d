using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.Attributes;

namespace ZALRAZO.Launcher
{
    /// <summary>
    /// Delegate for specify application custom data entry event
    /// </summary>
    /// <param name="applicationCustomDataEntry"></param>
    public delegate void ApplicationCustomDataEvent( ApplicationCustomData.Entry applicationCustomDataEntry );
}
