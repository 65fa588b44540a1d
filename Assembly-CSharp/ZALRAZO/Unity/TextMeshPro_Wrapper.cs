/*
 * Exposes the color, text, font size, font and MeshRenderer of the TextMeshPro mesh text on this
 * object, fetched through GetComponentOrAdd on first use and cached in instance.
 */
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class TextMeshPro_Wrapper : MonoBehaviour, ITextMeshPro_Wrapper
    {
        private TextMeshPro _instance;

        private TextMeshPro instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = gameObject.GetComponentOrAdd<TextMeshPro>();
                }

                return _instance;
            }
        }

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

        public float fontSize
        {
            get => instance.fontSize;
            set => instance.fontSize = value;
        }

        /// <summary>
        /// Looked up on each read rather than cached.
        /// </summary>
        public MeshRenderer meshRenderer => instance.GetComponent<MeshRenderer>();

        public ScriptableObject font
        {
            get => instance.font;
            set
            {
                // A null value or one that is not a TMP_FontAsset is ignored, leaving the current
                // font in place.
                if (value is TMP_FontAsset _)
                    instance.font = value as TMP_FontAsset;
            }
        }
    }
}
