/*
 * Holds one dialog's conversations as a replayable component and serves them to DialogController
 * by ID, matched without regard to case. The first lookup triggers one attempt to overwrite
 * conversation texts from a JSON file named after _dialogId in a fixed folder. Later lookups use
 * the array as it stands. SetConversationButtons rebuilds a conversation's grid from the shared
 * gridButtonPool. In the editor, OnValidate fills in a default name and replaces button colors
 * equal to Color.clear with white.
 */
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using System;
using UnityEngine;
using System.IO;

namespace ZALRAZO.Unity.XR.Dialog
{
    public class DialogData : ReplayableBase
    {
        #region Static variables
        /// <summary>
        /// A relative path, so Directory and File calls resolve it against the process's current
        /// working directory.
        /// </summary>
        public const string __JSON_FOLDER   = "ZALRAZO/Dialogs/";
        public const int    __JSON_VERSION  = 1;
        #endregion

        [SerializeField]
        [Required]
        private string _dialogId;

        [SerializeField]
        [Required]
        string _dialogDataName = string.Empty;

        public string dialogDataName { get { return _dialogDataName; } }
        public Conversation[] conversations = new Conversation[0];
        public System.Collections.Generic.List<GridButtonContent> gridButtonPool = new System.Collections.Generic.List<GridButtonContent>();

        public override string asyncInitFamily { get { return "050_DIALOG_COMPONENTS"; } }

        /// <summary>
        /// Return the conversation by ID if found.
        /// </summary>
        public Conversation GetConversationByID(string id)
        {
            // The flag is set after the attempt whether or not the folder or file was found, so a
            // missing file is not searched for again.
            if (!_attemptToLoadFromJSON)
            {
                LoadFromJSON();
                _attemptToLoadFromJSON = true;
            }

            // Both sides are lowercased, so "Intro" matches "intro". The first match in array
            // order wins.
            return Array.Find(conversations, conv => conv.ID.ToLower() == id.ToLower());
        }

        /// <summary>
        /// Get a conversation by is ID and replace the content of the ids of buttons to display.
        /// </summary>
        /// <param name="conversationName">Conversation ID</param>
        /// <param name="buttonsIDs">Button IDs list</param>
        public void SetConversationButtons(string conversationName, System.Collections.Generic.List<string> buttonsIDs)
        {
            Conversation conv = GetConversationByID(conversationName);

            if (conv != null)
            {
                // The grid is rebuilt in pool order, not in buttonsIDs order, and IDs missing from
                // the pool are ignored. For example, pool [A, B, C] with IDs [C, A, X] gives [A,
                // C]. The added entries are the pool's own objects, shared by reference.
                conv.gridButtons.Clear();

                foreach (var button in gridButtonPool)
                {
                    if (buttonsIDs.Contains(button.ID))
                    {
                        conv.gridButtons.Add(button);
                    }
                }
            }
        }

        private bool _attemptToLoadFromJSON;
        void LoadFromJSON()
        {
            if( Directory.Exists(__JSON_FOLDER))
            {
                // Example: _dialogId "intro" reads ZALRAZO/Dialogs/intro.json.
                var dialogPath = Path.Combine(__JSON_FOLDER, string.Format("{0}.json", _dialogId));
                if (File.Exists(dialogPath))
                {
                    JSONNode json = null;
                    try {
                        json = JSONNode.Parse(File.ReadAllText(dialogPath));
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }

                    if (json == null) return;

                    var conversationsJSON = json["conversations"].AsArray;
                    // Matching here uses exact, case-sensitive IDs, unlike GetConversationByID.
                    // Each JSON entry updates the first conversation with that ID from its
                    // "DialogText" key, and entries with no match are skipped.
                    for (int i = 0; i < conversationsJSON.count; ++i) {
                        for (int j = 0, j_cnt = conversations.Length; j < j_cnt; ++j) {
                            if (conversations[j].ID == conversationsJSON[i]["ID"]) {
                                conversations[j].dialogText = conversationsJSON[i]["DialogText"];
                                break;
                            }
                        }
                    }
                }
            }
        }

        void OnValidate()
        {
            if (!EditorUtils.prefabStageActive)
            {
                // Fills an empty name from the GameObject's name while values are edited.
                if (_dialogDataName == string.Empty)
                {
                    _dialogDataName = gameObject.name;
                }


                foreach (var conv in conversations)
                {
                    foreach (var btn in conv.gridButtons)
                    {
                        // Only colors equal to Color.clear are replaced. Other colors, including
                        // other transparent ones, are kept.
                        if (btn.color == Color.clear)
                        {
                            btn.color = Color.white;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overload of ReplayableBase LoadFromJSON()
        /// </summary>
        public override void LoadFromJSON(JSONNode node)
        {
           base.LoadFromJSON(node);
        }

        /// <summary>
        /// Overload of replayable save. The DialogData never change in game.
        /// </summary>
        public override JSONNode SaveToJSON()
        {
            // Writes only the two identifiers and none of the conversation contents.
            JSONNode node = CreateDummySaveNode();

            node["dialogId"] = _dialogId;
            node["dialogDataName"] = _dialogDataName;
            return node;
        }
    }
}
