/*
 * Wraps one search result row: it finds the text, layout element and button under the given object
 * and resizes the row whenever the text changes.
 */
using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Launcher
{
    public class SearchResult
    {
        private ITextMeshProUGUI_Wrapper _textComponent;
        private IUIManualLayoutElement _manualLayoutElement;

        public GameObject gameObject { get; private set; }
        public Button button { get; private set; }

        public string text
        {
            get
            {
                return _textComponent.text;
            }
            set
            {
                _textComponent.text = value;

                // Rows grow in steps of 23 units: the preferred height is truncated, rounded down
                // to a multiple of 23, and one more step is added. So 50 becomes 46 + 23 = 69, and
                // 46 also becomes 69, while any height up to 23 stays at 23.
                if (preferredHeight > 23)
                {
                    _manualLayoutElement.fixedSize = new Vector2(0, (int)preferredHeight / 23 * 23 + 23);
                }
                else
                {
                    _manualLayoutElement.fixedSize = new Vector2(0, 23);
                }
            }
        }
        public SearchResult(GameObject gameObject)
        {
            this.gameObject = gameObject;
            this._textComponent = gameObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);
            this._manualLayoutElement = gameObject.GetComponent<IUIManualLayoutElement>();
            this.button = gameObject.GetComponentInChildren<Button>(true);
        }

        public float preferredHeight
        {
            get
            {
                return _textComponent.preferredHeight;
            }
        }
    }
}
