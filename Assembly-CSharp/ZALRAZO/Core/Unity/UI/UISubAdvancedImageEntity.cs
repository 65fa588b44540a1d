/*
 * Drives one Image's look from pointer events in one of several modes: tinting from _colorBlock,
 * swapping sprites from _spriteState, or a DOTween scale sequence that can also fade and hide the
 * object. Init stores the current sprite as the one to restore and then calls OnPointerExit(null)
 * to apply the resting look. Enter, down and up apply the highlighted or pressed look, and exit
 * restores the normal one. In Scale mode _currentSequence holds the running sequence, and each new
 * enter or exit kills it before starting another. None and Animation have no case, so no pointer
 * event changes the graphic in those modes.
 */
using System;
using ZALRAZO.Core.Unity.Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Core.Unity.UI
{

	[RequireComponent(	typeof(Image))]
	public class UISubAdvancedImageEntity : UISubAdvancedEntityBase<Image>
	{

		[SerializeField]
		Transition			_transition		= Transition.SpriteSwap;

		public Transition	transition		=> _transition;

		[SerializeField]
		private SpriteState _spriteState;

		public SpriteState	spriteState		=> _spriteState;

		public Sprite	highlightedSprite
		{
			get
			{
				return _spriteState.highlightedSprite;
			}
		}

		Sprite			_defaultSprite;

		[Header("Scale")]

		[SerializeField, Range(1, 3)]
		float			_scaleEndValue		= 1.5f;

		[SerializeField, Range(0, 3)]
		float			_scaleDuration		= 1.5f;

		[SerializeField]
		Ease			_scaleEase			= Ease.Linear;

		[SerializeField]
		bool			_hideWhenExit		= true;


		Sequence		_currentSequence;

		public override void Init()
		{
			base.Init();
			// Captured before any swap, so the sprite set in the editor becomes what exit
			// restores.
			_defaultSprite = graphic.sprite;
			if (_transition == Transition.Scale && _hideWhenExit)
			{
				gameObject.SetActive(false);
			}
			if (transition == Transition.SpriteSwap)
			{
				graphic.color = Color.white;
			}
			// Applies the resting look. In Scale mode with _hideWhenExit this starts a
			// shrink-and-fade sequence.
			OnPointerExit(null);
		}

		/// <summary>
		/// Only stores sprites; graphic.sprite is not changed until the next enter, down or exit.
		/// Example: SetSprites(a, b) gives pressed a, selected b and disabled a.
		/// </summary>
		public void SetSprites(
			Sprite normal,
			Sprite highlight,
			Sprite pressed = null,
			Sprite selected = null,
			Sprite disabled = null)
		{
			_spriteState.highlightedSprite	= highlight;
			_spriteState.pressedSprite		= pressed == null ? normal : pressed;
			_spriteState.selectedSprite		= selected == null ? highlight : selected;
			_spriteState.disabledSprite		= disabled == null ? normal : disabled;
			_defaultSprite = normal;
		}

		public void SetColorBlock(ColorBlock colorBlock)
		{
			_colorBlock = colorBlock;
		}

		/// <summary>
		/// Only ColorTint reacts. Other modes ignore state.
		/// </summary>
		public override void SetGraphicActive(bool state)
		{
			if (_transition == Transition.ColorTint)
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
		}
		
		public override void OnPointerEnter(PointerEventData ped)
		{
			// A hidden object ignores enter here, except in Scale mode with _hideWhenExit, which
			// deactivates the object on exit and activates it again below.
			if (gameObject.activeInHierarchy || (_transition == Transition.Scale && _hideWhenExit))
			{
				base.OnPointerEnter(ped);
				switch (_transition)
				{
					case Transition.ColorTint:
						graphic.color	= _colorBlock.highlightedColor;
						break;

					case Transition.SpriteSwap:
						graphic.sprite	= _spriteState.highlightedSprite;
						break;

					case Transition.Scale:
						// Killing an old exit sequence runs its OnKill, which deactivates the
						// object and calls Alpha(0) on the color. The SetActive(true) that follows
						// brings the object back, so the kill must come first.
						_currentSequence?.Kill();
						gameObject.SetActive(true);
						_currentSequence = DOTweenUIUtils.CreateUnscaledSequence()
								.Append(transform.DOScale(_scaleEndValue, _scaleDuration)).SetEase(_scaleEase);
						if (_hideWhenExit)
						{
							// Fades in alongside the scale so it mirrors the fade-out on exit.
							_currentSequence.Join(graphic.DOFade(1, _scaleDuration).SetEase(_scaleEase));
						}
						_currentSequence.OnComplete(() =>
						{ 
							_currentSequence = null;
							if (_hideWhenExit)
							{
								graphic.color	= graphic.color.Alpha(1);
							}
						});
						// Kill callbacks clear the field as completion does, so a stale sequence
						// is never killed twice.
						_currentSequence.OnKill(() =>
						{
							_currentSequence = null;
							if (_hideWhenExit)
							{
								graphic.color	= graphic.color.Alpha(1);
							}
						});
						break;
				}
			}
		}

		public override void OnPointerExit(PointerEventData ped)
		{
			base.OnPointerExit(ped);
			switch (_transition)
			{
				case Transition.ColorTint:
					graphic.color	= _colorBlock.normalColor;
					break;

				case Transition.SpriteSwap:
					graphic.sprite	= _defaultSprite;
					break;

				case Transition.Scale:
					// Any running enter sequence is killed first, and its OnKill applies Alpha(1)
					// before the fade to 0 starts.
					_currentSequence?.Kill();
					_currentSequence = DOTweenUIUtils.CreateUnscaledSequence()
							.Append(transform.DOScale(1, _scaleDuration))
							.SetEase(_scaleEase);
							
					if (_hideWhenExit)
					{
						_currentSequence.Join(graphic.DOFade(0, _scaleDuration).SetEase(_scaleEase));
					}	
					_currentSequence.OnComplete(() =>
					{
						_currentSequence = null;
						if (_hideWhenExit)
						{
							// The object is hidden only once the sequence ends or is killed. This
							// is why enter must be allowed on an inactive object.
							gameObject.SetActive(false);
							graphic.color	= graphic.color.Alpha(0);
						}
					});
					_currentSequence.OnKill(() =>
					{ 
						_currentSequence = null;
						if (_hideWhenExit)
						{
							gameObject.SetActive(false);
							graphic.color	= graphic.color.Alpha(0);
						}
					});
					break;
			}
		}

		public override void OnPointerUp(PointerEventData ped)
		{
			// Unless _hasExited is set, releasing replays the whole enter transition, so Scale
			// mode starts a new grow sequence.
			if (!_hasExited)
			{
				OnPointerEnter(ped);
			}
		}

		public override void OnPointerDown(PointerEventData ped)
		{
			switch (_transition)
			{
				case Transition.ColorTint:
					graphic.color	= _colorBlock.pressedColor;
					break;

				case Transition.SpriteSwap:
					// A null pressed sprite falls back to the highlighted one. Scale mode has no
					// pressed look.
					if (_spriteState.pressedSprite != null)
					{
						graphic.sprite = _spriteState.pressedSprite;
					}
					else
					{
						graphic.sprite = _spriteState.highlightedSprite;
					}
					break;
			}
		}

		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation,
			Scale
		}
	}

}
