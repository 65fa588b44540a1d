using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR.Dialog.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace ZALRAZO.Unity.XR.Dialog {
    /// <summary>
    /// The Conversation class contained in a DialogController. Conversations can be displayed thanks to their ID.
    /// DialogData objects can contain unlimited Conversation.
    /// </summary>
    [Serializable]
    public class Conversation
    {
        [Required]
        public string ID;

        public Vector2 gridButtonsSize = new Vector2(100, 50);

        [Optional]
        public AudioClip dialogAudioClip;

        [Optional]
        public Sprite dialogIcon;

        public bool useCustomButtonSize;

        [Tooltip("Use custom position instead of DialogController position")]
        public bool useCustomPosition;

        [Tooltip("If Vector3.zero, conversation will be displayed in front of the current user.")]
        public Vector3 customWorldPosition;

        public Color gizmoColor = Color.green;

        [TextArea(5, 10)]
        public string dialogText;
        public List<GridButtonContent> gridButtons = new List<GridButtonContent>();
        public List<FooterButtonContent> footersButtons = new List<FooterButtonContent>();

        public UnityEvent OnMessagePlayed;

        // Find footer button content by its type. Return null if not found.
        public FooterButtonContent GetFooterButtonByType(FooterButton.Type footerButtonType)
        {
            return footersButtons.Find(ft => ft.Type == footerButtonType);
        }

        // Find grid button content by its ID. Return null if not found.
        public GridButtonContent GetGridButtonByID(string id)
        {
            return gridButtons.Find(gt => gt.ID == id);
        }

        public GridButtonContent[] ConvertUIButtonInButtonContent(GridButton[] uiButton)
        {
            // Gives null rather than an empty array when no buttons are selected.
            GridButtonContent[] buttonContents = new GridButtonContent[uiButton == null ? 0 : uiButton.Length];
            
            //Check if no button, if the array is null or empty
            if (uiButton == null || uiButton.Length == 0)
            {
                buttonContents = null;
            }
            else
            {
                for (int i = 0; i < buttonContents.Length; i++)
                {
                    // A UI button whose ID is not in this conversation leaves a null entry at its
                    // index.
                    buttonContents[i] = GetGridButtonByID(uiButton[i].ID);
                }
            }

            return buttonContents;
        }

        /// <summary>
        /// Empty: saved conversation data is not read back.
        /// </summary>
        public void LoadFromJSON(JSONNode node)
        {
        }

        /// <summary>
        /// Save registers only necessary for the Conversation. Make sure you don't need it before using it.
        /// </summary>
        public JSONNode SaveToJSON()
        {
            JSONClass json = new JSONClass();
            json["ID"]          = ID;
            json["dialogText"]  = dialogText;
            return json;
        }
    }

    /// <summary>
    /// Grid button contained in a Conversation. The grid buttons can be displayed on the UI as buttons to select.
    /// Each button contain an ID usefull to identify itself from others and trigger actions.
    /// </summary>
    [Serializable]
    public class GridButtonContent
    {
        [Required]
        public string ID;

        [Optional]
        public string groupID;
        public bool overrideSelectedSquareGlobalColor;

        [TextArea(3, 10)]
        [Optional]
        public string buttonText;

        [Optional]
        public Sprite sprite;

        /// <summary>
        /// Default blue given in 0–255 channel values: 45, 148, 222.
        /// </summary>
        public Color color = new Color(45f / 255f, 148f / 255f, 222f / 255f);
        public Color selectedSquareColor = Color.white;

        public UnityEvent OnClick;
    }

    /// <summary>
    /// Footer button contained in a Conversation. The footer buttons can be displayed at the bottom of the dialog panel as buttons to select.
    /// Each button can only be of one type but it can trigger different actions if an event was added on Unity Editor.
    /// </summary>
    [Serializable]
    public class FooterButtonContent
    {
        public FooterButton.Type Type;
        public UnityEvent OnClick;
    }
}
