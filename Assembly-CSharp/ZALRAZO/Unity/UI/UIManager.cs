/*
 * Declares shared enumerations and two delegate signatures that have no behavior of their own; a
 * MessageBoxEvent handler receives one DialogResult, and UIAdvancedSliderPreviewEvent passes a
 * text wrapper with a percentage.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Events;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.UI
{
    public enum Axis
    {
        Horizontal = 0,
        Vertical = 1
    }

    public enum Constraint
    {
        Flexible = 0,
        FixedColumnCount = 1,
        FixedRowCount = 2
    }

    public enum Corner
    {
        UpperLeft = 0,
        UpperRight = 1,
        LowerLeft = 2,
        LowerRight = 3
    }

    public enum MessageBoxButtons
    {
        none,
        abortRetryIgnore,
        ok,
        okCancel,
        retryCancel,
        yesNo,
        yesNoCancel,
        close
    }

    /// <summary>
    /// No explicit values are given, so each member's number is its declaration position, with
    /// abort as 0 and close as 8, and reordering changes the numbers of all later members.
    /// </summary>
    public enum DialogResult
    {
        abort,  
        cancel,
        ignore,
        no,  
        none,
        ok,  
        retry,
        yes,
        close  
    }

    public delegate void MessageBoxEvent(DialogResult result);
    
    public delegate void UIAdvancedSliderPreviewEvent(ITextMeshProUGUI_Wrapper text, float percentage);
}
