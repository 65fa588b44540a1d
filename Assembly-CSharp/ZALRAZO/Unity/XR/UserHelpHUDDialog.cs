/*
 * A dialog asset made of a name, an ordered array of entries and a cursor into that array.
 * DisplayDialog places the cursor either on the named entry or on the first entry that agrees to
 * display, and ShowNextEntry moves the cursor forward one step. Display counts live in the shared
 * UserHelpHUDDialogEntry.displayCount, keyed "dialogName_entryName", and LoadReferences seeds each
 * key with 0.
 */
using System;
using System.Collections;
using ZALRAZO.Core.Utils.Extensions;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    [CreateAssetMenu(fileName = "UserHelpHUDDialog", menuName = "ScriptableObjects/UserHelpHUDDialog", order = 5)]
    [Serializable]
    public class UserHelpHUDDialog : ScriptableObject {
        [SerializeField] private string _dialogName;
        [SerializeField] private UserHelpHUDDialogEntry[] _dialogEntries;
        [SerializeField] private bool _isSequence = true;
        public string dialogName => _dialogName;

        /// <summary>
        /// -1 means no entry is selected. currentEntry returns null for -1 and for any index past
        /// the end, for example after ShowNextEntry moves beyond the last entry.
        /// </summary>
        private int _currentEntry = -1;
        public bool isDisplayed { get; private set; }
        public bool isSequence => _isSequence;
        public UserHelpHUDDialogEntry currentEntry {
            get {
                if (_currentEntry < 0 || _currentEntry >= _dialogEntries.Length)
                    return null;
                
                return _dialogEntries[_currentEntry];
            }
        }

        internal IEnumerator LoadReferences() {
            for (var i = 0; i < _dialogEntries.Length; i++) {
                var entryKey = $"{_dialogName}_{_dialogEntries[i].name}";
                // Keys that already exist keep their count, so reloading references does not reset
                // it.
                if (!UserHelpHUDDialogEntry.displayCount.ContainsKey(entryKey)) {
                    UserHelpHUDDialogEntry.displayCount.Add(entryKey, 0);
                }
                yield return _dialogEntries[i].LoadReferences(entryKey);
            }
        }

        /// <summary>
        /// Takes a bare entry name and adds the dialog prefix here. Unknown keys read as 0.
        /// </summary>
        public int GetDisplayCount(string entryKey) {
            var finalEntryKey = $"{_dialogName}_{entryKey}";
            if (!UserHelpHUDDialogEntry.displayCount.TryGetValue(finalEntryKey, out var count)) {
                count = 0;
            }

            return count;
        }
        internal bool DisplayDialog(string entryName = null) {
            var isAnyDisplayed = false;
            // With a name, the search stops at the first case-insensitive match whether or not
            // that entry shows. Without a name, each entry is tried in order until one shows. When
            // nothing shows, the cursor stays on the last index it was set to. isDisplayed mirrors
            // the result.
            if (!string.IsNullOrEmpty(entryName)) {
                for (var i = 0; i < _dialogEntries.Length; i++) {
                    if (string.Equals(_dialogEntries[i].name, entryName, StringComparison.OrdinalIgnoreCase)) {
                        _currentEntry = i;
                        if (ShowEntry() != null) {
                            isAnyDisplayed = true;
                        }

                        break;
                    }
                }
            }
            else {
                for (var i = 0; i < _dialogEntries.Length; i++) {
                    _currentEntry = i;

                    if (ShowEntry() != null) {
                        isAnyDisplayed = true;
                        break;
                    }
                }
            }

            isDisplayed = isAnyDisplayed;
            return isAnyDisplayed;
        }

        public UserHelpHUDDialogEntry GetDialogEntry(string entryName) {
            UserHelpHUDDialogEntry entry = null;
            for (var i = 0; i < _dialogEntries.Length; i++) {
                if(string.Equals(_dialogEntries[i].name, entryName, StringComparison.OrdinalIgnoreCase)) {
                    entry = _dialogEntries[i];
                    break;
                }
            }
            return entry;
        }

        internal void HideDialog() {
            isDisplayed = false;
        }

        internal UserHelpHUDDialogEntry ShowEntry() {
            UserHelpHUDDialogEntry res = null;
            // Only the upper bound is checked. Every caller sets the cursor to 0 or above before
            // getting here.
            if (_currentEntry < _dialogEntries.Length && _dialogEntries[_currentEntry].TryToDisplay()) {
                res = _dialogEntries[_currentEntry];
            }

            return res;
        }

        internal UserHelpHUDDialogEntry ShowNextEntry() {
            // The cursor advances even when the next entry refuses to display.
            _currentEntry++;
            return ShowEntry();
        }
    }
}
