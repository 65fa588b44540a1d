/*
 * Opens the link under a click on a TextMeshProUGUI text: the click position and press camera
 * locate the clicked link, and that link's ID is passed to Application.OpenURL. The text component
 * is looked up once and cached.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity
{
    public class TextMeshProUGUI_ClickableLink : CoreMonoBehaviour, IPointerClickHandler
    {
        private TextMeshProUGUI _instance;

        private TextMeshProUGUI instance
        {
            get
            {
                // For a UnityEngine.Object, == null is also true once the component is destroyed,
                // so a destroyed text is looked up again.
                if (_instance == null)
                {
                    _instance = gameObject.GetComponentOrAdd<TextMeshProUGUI>();
                }

                return _instance;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (active)
            {
                int linkIndex = TMP_TextUtilities.FindIntersectingLink(instance, eventData.position, eventData.pressEventCamera);
                // -1 means the click hit no link; any other value indexes textInfo.linkInfo.
                if(linkIndex != -1)
                {
                    TMP_LinkInfo linkInfo = instance.textInfo.linkInfo[linkIndex];
                    Application.OpenURL(linkInfo.GetLinkID());      
                }
            }
        }
    }
}
