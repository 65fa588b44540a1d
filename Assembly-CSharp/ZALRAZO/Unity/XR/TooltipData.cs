/*
 * Serializable tooltip settings that can be edited in the inspector and round-tripped through
 * JSON. SaveToJSON writes a version number, the enable flag, the text and the offset. LoadFromJSON
 * reads back those same three settings and ignores the version. Neither method touches lookAtUser
 * or freezeRotation, so those two keep their current values across a load.
 */
using System;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [Serializable]
    public class TooltipData
    {
        /// <summary>
        /// Defaults give an enabled, user-facing tooltip with empty text and no offset.
        /// </summary>
        [SerializeField] private bool _useTooltip = true;
        [SerializeField] private bool _lookAtUser = true;
        [SerializeField] private string _tooltipText = string.Empty;
        [SerializeField] private Vector3 _offset = Vector3.zero;
        [SerializeField] private RotationAxis _freezeRotation;

        /// <summary>
        /// Written under "version" on every save. Load does not read it.
        /// </summary>
        protected const int _TOOLTIP_DATA_SAVE_VERSION = 1;

        public bool useTooltip { get => _useTooltip; set => _useTooltip = value; }
        public bool lookAtUser { get => _lookAtUser; set => _lookAtUser = value; }
        public string tooltipText { get => _tooltipText; set => _tooltipText = value; }
        public Vector3 offset { get => _offset; set => _offset = value; }
        public RotationAxis freezeRotation { get => _freezeRotation; set => _freezeRotation = value; }

        /// <summary>
        ///     Trim the end and beginning of the string without changing the content.
        /// </summary>
        /// <returns>Returns a trimmed copy of the tooltip content.</returns>
        public string TrimTooltipText()
        {
            // Returns a new trimmed string and leaves the stored text untouched. A null text,
            // which SetTooltipText(null) allows, would make this throw.
            return tooltipText.Trim();
        }

        /// <summary>
        ///     Set the content of the tooltip.
        /// </summary>
        /// <param name="text">Text to display in the tooltip.</param>
        public void SetTooltipText(string text)
        {
            tooltipText = text;
        }

        /// <summary>
        /// Load and save share these keys, so renaming one changes both the written format and what
        /// can be read back.
        /// </summary>
        private const string _SETTINGS_USE_TOOLTIP = "useTooltip";
        private const string _SETTINGS_TOOLTIP_TEXT = "tooltipText";
        private const string _SETTINGS_TOOLTIP_OFFSET = "offset";

        public void LoadFromJSON(JSONNode node)
        {
            // Missing keys fall back to whatever AsBool and the string conversion of the JSON
            // library return for an absent node.
            useTooltip  = node[_SETTINGS_USE_TOOLTIP].AsBool;
            tooltipText = node[_SETTINGS_TOOLTIP_TEXT];

            // The offset lives in its own child object and is read through the ReadVector3
            // extension.
            var jsonNode = node[_SETTINGS_TOOLTIP_OFFSET].AsObject;
            offset = jsonNode.ReadVector3();
        }

        public virtual void SaveToJSON(JSONNode node)
        {
            // Written before the settings so each saved node records the format it was produced
            // with.
            node["version"].AsInt = _TOOLTIP_DATA_SAVE_VERSION;

            node[_SETTINGS_USE_TOOLTIP].AsBool = useTooltip;
            node[_SETTINGS_TOOLTIP_TEXT] = tooltipText;

            // The offset is written into a child object under the same key that LoadFromJSON
            // reads.
            var jsonNode = node[_SETTINGS_TOOLTIP_OFFSET].AsObject;
            jsonNode.WriteVector3(offset);
        }
    }
}
