using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using DG.Tweening;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Intended to wrap TMProUGUI
    /// Should only be used when TMProUGUI usage is necessary and LabelFix usage is not feasible, like for example custom Inspector usages.
    /// </summary>
    public interface ITextMeshProUGUI_Wrapper : IGameObject
    {
        #region Properties
        Color color { get; set; }
        string text { get; set; }
        RectTransform rectTransform { get; }
        bool autoSize { get; set; }
        bool autoSizeTextContainer { get; set; }
        /// <summary>
        /// Alignments are ints so that no TextMeshPro enum types leak into this contract.
        /// </summary>
        int horizontalAlignment { get; set; }
        int verticalAlignment { get; set; }
        float fontSize { get; set; }
        float wordSpacing { get; set; }
        float preferredWidth { get; }
        float preferredHeight { get; }
        ScriptableObject spriteAsset { get; set; }
        ScriptableObject font { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the size the current text needs, e.g. for sizing a parent layout before the rect
        /// is updated.
        /// </summary>
        Vector2 GetPreferredValues();
        /// <summary>
        /// DOTween tween on the text alpha; the caller owns the returned Tweener and may kill or
        /// chain it.
        /// </summary>
        Tweener DOFade(float endValue, float duration);
        Tweener DOText(string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null);
        #endregion
    }
}
