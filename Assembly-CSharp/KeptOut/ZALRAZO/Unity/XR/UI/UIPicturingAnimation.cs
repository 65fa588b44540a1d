/*
 * Plays a capture effect. ScreenshotFX shows the object, makes the flash fully opaque and resets
 * the preview's rotation and scale. After a 0.25 s wait, Update fades the flash, turns the preview
 * toward 130° on z and shrinks it to 0.01, then hides the object once all three are close to their
 * targets.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI {
    public class UIPicturingAnimation : MonoBehaviour {
        public Image flash;
        public RawImage preview;

        /// <summary>
        /// Each speed times deltaTime is the fraction of the remaining gap closed per frame, so
        /// every value eases in and never lands exactly.
        /// </summary>
        const float FLASH_SPEED = 3f;
        const float ROTATION_SPEED = 3f;
        const float SCALE_SPEED = 4f;
        const float WAIT_TIME = 0.25f;
        float _rotationDistance;
        float _scaleDistance;
        float _activeTime;

        void Start() {
            flash.gameObject.SetActive(true);
            preview.gameObject.SetActive(true);
        }

        void Update() {
            // The wait is timed from the timeSinceLevelLoad that ScreenshotFX stores.
            if(Time.timeSinceLevelLoad - _activeTime > WAIT_TIME) {
                Color c = flash.color;
                c.a = 0f;
                flash.color = Color.Lerp(flash.color, c, Time.deltaTime * FLASH_SPEED);

                Vector3 targetRotation = preview.rectTransform.eulerAngles;
                targetRotation.z = 130;
                preview.rectTransform.eulerAngles = Vector3.Lerp(preview.rectTransform.eulerAngles, targetRotation, Time.deltaTime * ROTATION_SPEED);
                _rotationDistance = Vector3.Distance(targetRotation, preview.rectTransform.eulerAngles);

                Vector3 targetScale = preview.rectTransform.localScale;
                targetScale.x = 0.01f;
                targetScale.y = 0.01f;
                preview.rectTransform.localScale = Vector3.Lerp(preview.rectTransform.localScale, targetScale, Time.deltaTime * SCALE_SPEED);
                _scaleDistance = Vector3.Distance(targetScale, preview.rectTransform.localScale);

                // Tolerances are needed because the Lerp only approaches its targets.
                if(flash.color.a <= 0.01f && _rotationDistance <= 1f && _scaleDistance <= 0.01f) {
                    gameObject.SetActive(false);
                }
            }
        }

        public void ScreenshotFX() {
            gameObject.SetActive(true);
            _activeTime = Time.timeSinceLevelLoad;
            Color c = flash.color;
            c.a = 1f;
            flash.color = c;
            preview.rectTransform.localRotation = Quaternion.identity;
            preview.rectTransform.localScale = Vector3.one;
        }
    }
}
