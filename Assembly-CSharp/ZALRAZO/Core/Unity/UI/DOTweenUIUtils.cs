using DG.Tweening;

namespace ZALRAZO.Core.Unity.UI
{
	/// <summary>
	/// UI tweens run on unscaled time, so they keep moving while the game is paused (timeScale 0).
	/// </summary>
	public static class DOTweenUIUtils
	{
		public static Sequence CreateUnscaledSequence()
		{
			return DOTween.Sequence().SetUpdate(true);
		}
	}
}
