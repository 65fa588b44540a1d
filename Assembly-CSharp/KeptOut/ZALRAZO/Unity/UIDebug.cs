/*
 * Moves SRDebugger's button container, and later its content panel, under this object so they
 * follow its transform.
 */
using SRDebugger.Internal;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class UIDebug : MonoBehaviour
    {
        GameObject srDebugger;
        GameObject srButtonContainer;
        GameObject srContent;


        // Start is called before the first frame update
        void Start()
        {
            srDebugger = GameObject.Find("SRDebugger");
            // If no SRDebugger object exists at start, srButtonContainer stays null and Update
            // never acts.
            if (srDebugger)
            {
                srButtonContainer = srDebugger.FindInChildren("SR_ButtonContainer", false);
                if (srButtonContainer)
                {
                    srButtonContainer.transform.SetParent(this.transform);
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // The content is reparented only once the panel is visible, after which the component
            // disables itself so this runs once.
            if (srButtonContainer && Service.Panel.IsVisible)
            {
                srContent = srDebugger.FindInChildren("SR_Content", false);
                srContent.transform.SetParent(this.transform);
                this.enabled = false;
            }
        }
    }
}
