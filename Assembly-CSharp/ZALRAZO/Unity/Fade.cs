/*
 * Camera image effect that blits each frame through a material whose _opacity is driven by a timed
 * fade. Execute runs one sequence: opacity rises to 1 over duration, then falls to 0 over
 * duration, and after a further 2 × duration the component destroys itself. Awake sets opacity to
 * 0 and builds the material from a pooled shader.
 */
using ZALRAZO.Core.Unity;
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class Fade : CoreMonoBehaviour
    {
        [Range(0f, 1f)]
        public float opacity = 1f;

        private Material _material;
        private float _startTime;
        private float _duration;
        private bool _isFading;
        private float _startOpacity = 1f;
        private int _endOpacity = 1;

        public void Execute(float duration)
        {
            StartCoroutine(DoFade(duration));
        }

        private IEnumerator DoFade(float duration)
        {
            FadeIn(duration);

            yield return new WaitForSeconds(duration);

            FadeOut(duration);

            yield return new WaitForSeconds(duration * 2);

            Destroy(this);
        }

        void FadeIn(float duration = 1f)
        {
            _duration = duration;
            _startTime = Time.time;
            _startOpacity = opacity;
            _endOpacity = 1;
            _isFading = true;
        }

        void FadeOut(float duration = 1f)
        {
            _duration = duration;
            _startTime = Time.time;
            _startOpacity = opacity;
            _endOpacity = 0;
            _isFading = true;
        }

        private void Awake()
        {
            opacity = 0;

            _material = new Material(Pool<Shader>.Get("FadeCameraShader", typeof(ShaderPool)));
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (_isFading && _duration > 0)
            {
                // Lerp clamps its factor, so opacity lands exactly on the end value once duration
                // has passed, which clears _isFading. For example, start 0, end 1, duration 2 and
                // 1 s elapsed give 0.5.
                opacity = Mathf.Lerp(_startOpacity, _endOpacity, (Time.time - this._startTime) / this._duration);
                _isFading = opacity != _endOpacity;
            }

            // At opacity 1 the blit is skipped.
            if (opacity < 1)
            {
                _material.SetFloat("_opacity", opacity);
                Graphics.Blit(source, destination, _material);
            }
        }
    }
}
