/*
 * Wraps a TextMeshProUGUI component behind plain properties and DOTween helpers, and can fill its
 * text from a culture key. Every member goes through instance, which finds the component lazily,
 * caches it and adds a CanvasRenderer when the object lacks one. The key is applied whenever
 * langKey changes to a new value, and once during async initialization in the culture-finalize
 * family, one frame after that starts. A key with no translation leaves the current text
 * unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Validator;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class TextMeshProUGUI_Wrapper : SimpleAsyncInitable, ITextMeshProUGUI_Wrapper
    {
        private TextMeshProUGUI _instance;

        [SerializeField]
        [Optional]
        private string _langKey;

        private TextMeshProUGUI instance
        {
            get
            {
                // For a UnityEngine.Object, == null is also true after the component is destroyed,
                // so a destroyed text is fetched again rather than used.
                if (_instance == null)
                {
                    _instance = gameObject.GetComponentOrAdd<TextMeshProUGUI>();
                    // UI graphics draw through a CanvasRenderer, so one is added only when
                    // TryGetComponent finds none, which avoids a duplicate.
                    if (!gameObject.TryGetComponent(out CanvasRenderer _))
                        gameObject.AddComponent<CanvasRenderer>();
                }

                return _instance;
            }
        }

        #region Langkeys
        public string langKey
        {
            get => _langKey;
            set
            {
                // Setting the same key again skips the lookup, so text written directly through
                // text stays until the key really changes.
                if (_langKey != value)
                {
                    _langKey = value;
                    UpdateText();
                }
            }
        }

        private void UpdateText()
        {
            // A null or empty key leaves the text alone, so a wrapper without a key keeps whatever
            // text is set by hand.
            if (!string.IsNullOrEmpty(_langKey))
            {
                if (CultureManager.TryGetValue(langKey, out string translation))
                    instance.text = translation;
            }
        }

        #endregion

        public Color color
        {
            get => instance.color;
            set => instance.color = value;
        }

        public string text
        {
            get => instance.text;
            set => instance.text = value;
        }

        public RectTransform rectTransform => instance.rectTransform;

        public bool autoSize
        {
            get => instance.enableAutoSizing;
            set => instance.enableAutoSizing = value;
        }

        public bool autoSizeTextContainer
        {
            get => instance.autoSizeTextContainer;
            set => instance.autoSizeTextContainer = value;
        }

        /// <summary>
        /// The int is cast straight to and from HorizontalAlignmentOptions, with no check that it
        /// names a defined option; verticalAlignment below does the same with
        /// VerticalAlignmentOptions.
        /// </summary>
        public int horizontalAlignment
        {
            get => (int) instance.horizontalAlignment;
            set => instance.horizontalAlignment = (HorizontalAlignmentOptions) value;
        }

        public int verticalAlignment
        {
            get => (int) instance.verticalAlignment;
            set => instance.verticalAlignment = (VerticalAlignmentOptions) value;
        }

        public float fontSize
        {
            get => instance.fontSize;
            set => instance.fontSize = value;
        }

        public float wordSpacing
        {
            get => instance.wordSpacing;
            set => instance.wordSpacing = value;
        }

        public ScriptableObject spriteAsset
        {
            get => instance.spriteAsset;
            set => instance.spriteAsset = (TMP_SpriteAsset) value;
        }

        public ScriptableObject font
        {
            get => instance.font;
            set
            {
                // A null value also fails this test, so both null and non-font assets throw
                // ArgumentException and the font stays unchanged.
                if (!(value is TMP_FontAsset _))
                    throw new ArgumentException("Value type must inherit from TMPro.TMP_FontAsset");
                instance.font = value as TMP_FontAsset;
            }
        }

        public Vector2 GetPreferredValues()
        {
            return new Vector2(preferredWidth, preferredHeight);
        }

        public float preferredWidth => instance.preferredWidth;

        public float preferredHeight => instance.preferredHeight;

        /// <summary>
        /// The getter and setter go through instance on each tween step, and the tween's target is
        /// the text component, not this wrapper.
        /// </summary>
        public Tweener DOText(string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return DOTween.To(() => instance.text, delegate (string x) { instance.text = x; }, endValue, duration)
                    .SetOptions(richTextEnabled, scrambleMode, scrambleChars)
                    .SetTarget(instance);
        }

        /// <summary>
        /// Returns the DOTween fade of the component's alpha from its current value to endValue.
        /// </summary>
        public Tweener DOFade(float endValue, float duration)
        {
            return instance.DOFade(endValue, duration);
        }

        public override string asyncInitFamily
        {
            get
            {
                return AsyncInitializerManager.Families.__CULTURE_FINALIZE;
            }
        }

        /// <summary>
        /// Yields one frame before applying the key, then sets asyncInitDone to report this step
        /// finished.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            yield return null;
            UpdateText();
            asyncInitDone = true;
        }
    }
}
