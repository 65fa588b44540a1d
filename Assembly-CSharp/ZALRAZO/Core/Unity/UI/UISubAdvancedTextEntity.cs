/*
 * Tints a MaskableGraphic with _colorBlock on pointer events. Enter and up (unless _hasExited is
 * set) use the highlighted color, down uses the pressed color, and exit uses the normal color.
 * SetGraphicActive chooses the normal or disabled color.
 */
using ZALRAZO.Core.Unity.Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Core.Unity.UI
{
	public class UISubAdvancedTextEntity
		:
		UISubAdvancedEntityBase<MaskableGraphic>
	{

		public override void SetGraphicActive(bool state)
		{
			if (state)
			{
				graphic.color = _colorBlock.normalColor;
			}
			else
			{
				graphic.color = _colorBlock.disabledColor;
			}
		}

		public override void OnPointerEnter(PointerEventData ped)
		{
			// Enter is ignored while the object is inactive, but exit is not, so a hidden text
			// still returns to its normal color.
			if (gameObject.activeInHierarchy)
			{
				base.OnPointerEnter(ped);
				graphic.color	= _colorBlock.highlightedColor;
			}
		}

		public override void OnPointerExit(PointerEventData ped)
		{
			base.OnPointerExit(ped);
			graphic.color	= _colorBlock.normalColor;
		}

		public override void OnPointerUp(PointerEventData ped)
		{
			if (!_hasExited)
			{
				graphic.color	= _colorBlock.highlightedColor;
			}
		}

		public override void OnPointerDown(PointerEventData ped)
		{
			graphic.color	= _colorBlock.pressedColor;
		}
	}

}
