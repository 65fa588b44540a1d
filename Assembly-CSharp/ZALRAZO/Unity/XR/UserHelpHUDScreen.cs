/*
 * Fills a help dialog panel from a UserHelpHUDDialogEntry and animates it in and out. UpdateUI
 * sets the text, sprite and audio feedback, strips any buttons tag from the text and raises
 * HighlightButtons. ShowAnimation and HideAnimation build DOTween sequences that slide the
 * background and fade the canvas group; the running one is kept in _currentSequence so Kill and
 * Complete act on it. Init must run first, because it stores the transform and canvas group that
 * the other methods use.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Validator;
using System.Text.RegularExpressions;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Screen that updates the text and image of a dialog panel.
	/// </summary>
	[System.Serializable]
	public class UserHelpHUDScreen : ISequence
	{
		/// <summary>
		/// The text ghost component.
		/// </summary>
		public UIGhostedText text => _text;
		[SerializeField]
		[Required]
		private UIGhostedText _text;
		/// <summary>
		/// The dialog image component.
		/// </summary>
		public Image dialogImage => _dialogImage;
		[SerializeField]
		[Required]
		private Image _dialogImage;
		/// <summary>
		/// The time image component.
		/// </summary>
		public Image timeImage => _timeImage;
		[SerializeField]
		[Required]
		private Image _timeImage;
		/// <summary>
		/// Visual feedback for wavelength.
		/// </summary>
		public AudioWavelengthVisualFeedback audioWavelengthVisualFeedback => _audioWavelengthVisualFeedback;
		[SerializeField]
		[Required]
		private AudioWavelengthVisualFeedback _audioWavelengthVisualFeedback;
		/// <summary>
		/// Canvas group used to display the panel.
		/// </summary>
		/// <remarks>
		/// Used for animation.
		/// </remarks>
		public CanvasGroup canvasGroup { get; private set; }

		/// <summary>
		/// Holds the running show or hide sequence; the sequence's kill and complete callbacks set
		/// it back to null.
		/// </summary>
		Sequence _currentSequence;
		Transform _transform;

		/// <summary>
		/// The lazy match stops at the first '&gt;', so "&lt;buttons=A,B&gt; text" captures only
		/// "A,B".
		/// </summary>
		readonly Regex _buttonsCommandRegex = new Regex("<buttons=(?<val>.*?)>");

		/// <summary>
		/// Raised with the button names from the tag, or with null when the text has no tag.
		/// </summary>
		public event StringsEvent HighlightButtons;

		#region Init

		internal void Init(Transform transform)
		{
			canvasGroup = transform.GetComponent<CanvasGroup>();
			_transform = transform;

			_audioWavelengthVisualFeedback.Init();
		}
		#endregion

		#region Animation
		internal void UpdateUI(UserHelpHUDDialogEntry entry)
		{
			string dialogText = entry.dialogText;
			Match matchButtonsCommand = _buttonsCommandRegex.Match(dialogText);

			if (matchButtonsCommand.Success)
			{
				string buttonCommands = matchButtonsCommand.Groups["val"].Value;
				// Exceptions from listeners are logged so that the dialog text still updates.
				try
				{
					HighlightButtons?.Invoke(buttonCommands.Split(','));
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}

				Debug.Log(buttonCommands);
				// Removes the whole tag, so "Press <buttons=A> now" is shown as "Press  now".
				dialogText = dialogText.Replace(matchButtonsCommand.Value, string.Empty);
			}
			else
			{
				try
				{
					HighlightButtons?.Invoke(null);
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}
			}
	
			text.DisplayTextOverTime(dialogText, timeBetweenCharacters: 0.1f);

			// With no sprite, the image object is hidden and its sprite is set to null.
			_dialogImage.gameObject.SetActive(entry.sprite != null);
			_dialogImage.sprite = entry.sprite;

			// Runs only when no show or hide sequence is in progress.
			if (_currentSequence == null)
				UIStretchToParent.PropagateToChildren(_transform);

			if (entry.audioClip != null)
			{
				audioWavelengthVisualFeedback.StartAnimate();
			}
			else
			{
				audioWavelengthVisualFeedback.StopAnimate();
			}
		}

		internal Sequence ShowAnimation(Vector2 targetPosition)
		{
			// Expects the first child of the panel to be the background RectTransform.
			RectTransform background = _transform.GetChild(0) as RectTransform;
			RectTransform textBackground = text.transform.parent as RectTransform;
			IUIManualLayoutElement textBackgroundUI = textBackground.GetComponent<IUIManualLayoutElement>();

			// The target width comes from the layout element's fixed size and the height stays the
			// same. The width is then set to 0 so the last step can grow it.
			Vector2 textBackgroundSizeDelta = new Vector2(textBackgroundUI.fixedSize.x, textBackground.sizeDelta.y);
			
			textBackground.sizeDelta = new Vector2(0, textBackground.sizeDelta.y);

			Sequence sequence = DOTweenUIUtils.CreateUnscaledSequence();
			sequence.Append(background.DOAnchorPos(targetPosition, 0.5f, false).SetEase(Ease.OutExpo));
			sequence.Join(canvasGroup.DOFade(1f, 0.5f).SetEase(Ease.OutExpo));
			// Append starts the widening only after the 0.5 s slide and fade, so the full sequence
			// lasts 1 s.
			sequence.Append(textBackground.DOSizeDelta(textBackgroundSizeDelta, 0.5f, false).SetEase(Ease.OutQuart));

			sequence.OnKill(() => _currentSequence = null);
			// Sets the final position, width and alpha directly when the sequence completes.
			sequence.OnComplete(() =>
			{
				background.anchoredPosition = targetPosition;
				textBackground.sizeDelta = textBackgroundSizeDelta;
				canvasGroup.alpha = 1f;

				_currentSequence = null;
			});

			_currentSequence = sequence;

			return sequence;
		}

		internal Sequence HideAnimation(Vector2 targetPosition)
		{
			// Stops any running sequence without completing it, so the hide starts from the
			// current position and alpha.
			Kill();

			RectTransform background = _transform.GetChild(0) as RectTransform;

			Sequence sequence = DOTweenUIUtils.CreateUnscaledSequence();

			sequence.Append(background.DOAnchorPos(targetPosition, 0.5f, false).SetEase(Ease.OutExpo));
			sequence.Join(canvasGroup.DOFade(0f, 0.5f).SetEase(Ease.InExpo));

			sequence.OnKill(() => _currentSequence = null);
			sequence.OnComplete(() =>
			{
				_audioWavelengthVisualFeedback.StopAnimate();

				RectTransform textBackground = text.transform.parent as RectTransform;
				// Sets the text background width back to 0, which is the start state for the next
				// ShowAnimation.
				textBackground.sizeDelta = new Vector2(0, textBackground.sizeDelta.y);
				background.anchoredPosition = targetPosition;
				canvasGroup.alpha = 0f;

				_currentSequence = null;
			});

			_currentSequence = sequence;

			return sequence;
		}

		public void Kill(bool complete = false)
		{
			// Does nothing when no sequence is running.
			_currentSequence?.Kill(complete);
		}

		public void Complete(bool withCallbacks = true)
		{
			_currentSequence?.Complete(withCallbacks);
		}
		#endregion
	}
}
