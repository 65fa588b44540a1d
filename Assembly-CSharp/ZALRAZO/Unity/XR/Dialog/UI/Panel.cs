using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Dialog.UI
{
    /// <summary>
    /// Dialog panel: ghosted text, optional button grid and a footer with the four footer buttons.
    /// </summary>
    public class Panel : MonoBehaviour
    {
        public UIGhostedText text;
        public ButtonGrid grid;
        public RectTransform footer;
        public FooterButton validateButton, repeatButton, previousButton, cancelButton;

        public void SetFooterButtonsState(bool validate, bool repeat, bool previous, bool cancel)
        {
            // Unassigned buttons are skipped.
            if (validateButton) validateButton.gameObject.SetActive(validate);
            if (repeatButton) repeatButton.gameObject.SetActive(repeat);
            if (previousButton) previousButton.gameObject.SetActive(previous);
            if (cancelButton) cancelButton.gameObject.SetActive(cancel);
        }

        public Sequence ShowFooter(bool animated) => ScaleFooter(Vector3.one, animated);

        public Sequence HideFooter(bool animated) => ScaleFooter(Vector3.zero, animated);

        public Sequence HideShowFooter()
        {
            // Scales the footer to zero, then back to one: 0.3 s each, 0.6 s in all.
            Sequence seq = HideFooter(true);
            seq.Append(ShowFooter(true));
            return seq;
        }

        Sequence ScaleFooter(Vector3 scale, bool animated)
        {
            Sequence seq = DOTween.Sequence();
            // Without a footer, the sequence stays empty.
            if (footer) seq.Append(footer.DOScale(scale, animated ? 0.3f : 0f));
            // A non-animated scale is completed at once, so it is applied before returning.
            if (!animated) seq.Complete();
            return seq;
        }

        public void Rebuild() => LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }
}
