/*
 * Plays a screenshot effect. ScreenshotFX activates the object with a fully opaque flash and an
 * upright, full-size preview. After a short wait, Update fades the flash, turns the preview toward
 * 130 degrees and shrinks it, then hides the whole object once all three are close to their
 * targets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIPicturingAnimation: MonoBehaviour
	{
		public Image flash;
		public RawImage preview;

		private const float FLASH_SPEED = 3.0f;
		private const float ROTATION_SPEED = 3.0f;
		private const float SCALE_SPEED = 4.0f;
		private const float WAIT_TIME = 0.25f;

		private float _rotationDistance = 0.0f;
		private float _scaleDistance = 0.0f;
		private float _activeTime = 0.0f;

		void Start( )
		{
			flash.gameObject.SetActive( true );
			preview.gameObject.SetActive( true );
		}

		void Update( )
		{
			// The wait is measured from the time ScreenshotFX stored, so the flash and preview
			// hold still for a quarter second before anything moves.
			if ( Time.timeSinceLevelLoad - _activeTime > WAIT_TIME )
			{
				Color flashColor = flash.color;
				flashColor.a = 0.0f;
				// Lerping by deltaTime times a speed eases toward the target rather than moving
				// linearly; at 60 fps, 0.0167 × 3 ≈ 0.05, so each frame removes about 5% of the
				// remaining alpha.
				flash.color = Color.Lerp( flash.color, flashColor, Time.deltaTime * FLASH_SPEED );

				Vector3 rotationEuler = preview.rectTransform.eulerAngles;
				rotationEuler.z = 130.0f;
				preview.rectTransform.eulerAngles = Vector3.Lerp( preview.rectTransform.eulerAngles, rotationEuler, Time.deltaTime * ROTATION_SPEED );
				_rotationDistance = Vector3.Distance( rotationEuler, preview.rectTransform.eulerAngles );

				Vector3 scaleEuler = preview.rectTransform.localScale;
				scaleEuler.x = 0.01f;
				scaleEuler.y = 0.01f;
				preview.rectTransform.localScale = Vector3.Lerp( preview.rectTransform.localScale, scaleEuler, Time.deltaTime * SCALE_SPEED );
				_scaleDistance = Vector3.Distance( scaleEuler, preview.rectTransform.localScale );

				if ( flash.color.a <= 0.01f && _rotationDistance <= 1.0f && _scaleDistance <= 0.01f )
				{
					gameObject.SetActive( false );
				}
			}
		}

		public void ScreenshotFX( )
		{
			gameObject.SetActive( true );
			_activeTime = Time.timeSinceLevelLoad;

			var flashColor = flash.color;
			flashColor.a = 1.0f;
			flash.color = flashColor;
			preview.rectTransform.localRotation = Quaternion.identity;
			preview.rectTransform.localScale = Vector3.one;
		}
	}
}
