/*
 * Wraps a search result row, exposing its button and a text property whose setter resizes the row
 * to fit the text.
 */
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher
{
	public class SearchResult
	{
		private ITextMeshProUGUI_Wrapper _textComponent = null;
		private IUIManualLayoutElement _manualLayoutElement = null;

		public GameObject gameObject { get; private set; }
		public Button button { get; private set; }

		//--------------------

		public string text
		{
			get
			{
				return _textComponent.text;
			}
			set
			{
				_textComponent.text = value;
				// The height snaps to 23-unit lines plus one extra line. A preferredHeight of 50
				// gives (int)(50/23)*23+23 = 69, exactly 46 also gives 69, and 23 or less gives
				// 23.
				if (preferredHeight > 23)
				{
					_manualLayoutElement.fixedSize = new Vector2(0, ((int)(preferredHeight / 23) * 23) + 23);
				}
				else
				{
					_manualLayoutElement.fixedSize = new Vector2(0, 23);
				}
			}
		}

		public float preferredHeight
		{
			get
			{
				return _textComponent.preferredHeight;
			}
		}

		//--------------------

		public SearchResult(GameObject gameObject)
		{
			this.gameObject = gameObject;

			this._textComponent = gameObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>(true);
			this._manualLayoutElement = gameObject.GetComponent<IUIManualLayoutElement>();
			this.button = gameObject.GetComponentInChildren<Button>(true);
		}
	}
}
