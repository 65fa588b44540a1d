/*
 * Represents a filter tag, optionally bound to a UI object, together with the product references
 * that carry it. Selecting or deselecting recolours the object and toggles its outline. Closing
 * hides the object, deselects the tag and broadcasts "TAG_EVENT" so that listeners can react.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity;

namespace ZALRAZO.Launcher
{
    public class Tag
    {
        private bool _currentlySelected = false;

        public bool isSecondary { get; set; } = false;
        public GameObject gameObject { get; private set; }
        public GameObject outline { get; private set; }
        public Button closeButton { get; private set; }
        public Button button { get; private set; }
        public string tag { get; set; }
        public List<string> productReferences { get; private set; }

        public bool currentlySelected
        {
            get
            {
                return this._currentlySelected;
            }
            // Does work only on a real change. It shows or hides the outline and stretches it
            // again, then swaps the colours: a selected tag has a white background with black
            // text, and an unselected one a dark grey background with white text.
            internal set
            {
                if (this._currentlySelected != value)
                {
                    this._currentlySelected = value;

                    if (this.outline != null)
                    {
                        this.outline.SetActive(this._currentlySelected);

                        this.outline.GetComponent<UIStretchToParent>().Stretch();
                    }

                    if (this.gameObject != null)
                    {
                        if (!this._currentlySelected)
                        {
                            this.gameObject.GetComponent<Image>().color = new Color(0.1792453f, 0.1792453f, 0.1792453f, 1.0f);
                            this.gameObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().color = Color.white;
                        }
                        else
                        {
                            this.gameObject.GetComponent<Image>().color = Color.white;
                            this.gameObject.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().color = Color.black;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With a null object only the text, the flag and the references are set, as for tags
        /// parsed from JSON. Otherwise the object's children are expected in fixed order: index 1
        /// holds the close button, shown only for secondary tags, and index 3 the outline, hidden
        /// at start.
        /// </summary>
        public Tag(string tag, string productReference, GameObject gameObject, bool isSecondary)
        {
            this.tag = tag;
            this.isSecondary = isSecondary;

            if (gameObject != null)
            {
                this.closeButton = gameObject.transform.GetChild(1).GetComponent<Button>();
                this.closeButton.gameObject.SetActive(isSecondary);
                this.closeButton.onClick.AddListener(OnClickClose);
                this.outline = gameObject.transform.GetChild(3).gameObject;
                this.outline.SetActive(false);
                this.button = gameObject.GetComponent<Button>();
            }

            // A null or empty reference leaves the list empty rather than adding a blank entry.
            this.productReferences = new List<string>(10);
            if (!string.IsNullOrEmpty(productReference))
            {
                this.productReferences.Add(productReference);
            }
            this.gameObject = gameObject;
        }

        /// <summary>
        /// Adds without checking for duplicates.
        /// </summary>
        public void AddProductReference(string productReference)
        {
            this.productReferences.Add(productReference);
        }

        private void OnClickClose()
        {
            // The tag is hidden before its parent's children are laid out again, so the layout
            // stretches without it.
            this.gameObject.SetActive(false);

            UIStretchToParent.PropagateToChildren(this.gameObject.transform.parent, null);

            this.currentlySelected = false;

            // Sent after deselecting, so listeners already see the tag as unselected.
            NotifyManager.SendMessage(null, "TAG_EVENT");
        }
    }
}
