/*
 * Declares a Unity property attribute holding options for drawing the marked field. The
 * constructor sets four flags and fixes the other three at defaults, which only subclasses can
 * change through the protected setters.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class ReorderableAttribute : PropertyAttribute
    {
        public string elementHeader { get; protected set; }
        public bool headerZeroIndex { get; protected set; }
        public bool elementSingleLine { get; protected set; }
        public bool isExpandable { get; protected set; }
        public bool drawElementLabel { get; protected set; }
        public bool drawSizeField { get; protected set; }
        public bool drawPath { get; protected set; }

        /// <summary>
        /// Positional arguments follow this parameter order, not the assignment order:
        /// [Reorderable(true, true)] sets isExpandable and drawPath and leaves the rest false.
        /// </summary>
        public ReorderableAttribute(bool isExpandable = false, bool drawPath = false, bool drawElementLabel = false, bool drawSizeField = false)
        {
            this.isExpandable = isExpandable;
            this.drawElementLabel = drawElementLabel;
            this.drawSizeField = drawSizeField;
            this.drawPath = drawPath;
            this.elementHeader = string.Empty;
            this.headerZeroIndex = false;
            this.elementSingleLine = false;
        }        
    }
}
