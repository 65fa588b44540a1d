using System.Collections;
using TMPro;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A text that writes itself one character at a time.
    /// </summary>
    public class UIGhostedText : TextMeshProUGUI
    {
        private Coroutine _display;

        public void DisplayTextOverTime(string fullText, float timeBetweenCharacters, float delay = 0f)
        {
            // Stops any running reveal first, so two coroutines never write into the same text.
            StopDisplayText();
            text = string.Empty;
            _display = StartCoroutine(Display(fullText ?? string.Empty, timeBetweenCharacters, delay));
        }

        public void StopDisplayText()
        {
            if (_display != null)
                StopCoroutine(_display);
            _display = null;
        }

        private IEnumerator Display(string fullText, float timeBetweenCharacters, float delay)
        {
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            // Starts at 1 so each wait follows a visible character; an empty text shows nothing
            // and only clears the handle.
            for (int i = 1; i <= fullText.Length; i++)
            {
                text = fullText.Substring(0, i);
                yield return new WaitForSeconds(timeBetweenCharacters);
            }
            _display = null;
        }
    }
}
