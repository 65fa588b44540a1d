/*
 * Holds the options a JSON writer reads when turning nodes into text: quoting of keys and values,
 * the key/value separator, the newline and the indentation. Setting indentCount or indentLevel
 * rebuilds the cached indent string, and prettyPrint returns a new instance on each access.
 */
using System.Text;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;

namespace ZALRAZO.Core.Utils.JSON {
	public class JSONFormat {
		public bool quoteAllKeys = true;
		public bool quoteAllValues = false;
		public string keyValueSeparator = ": ";
		public string newline = "\n";
		private int _indentCount;
		public int indentCount {
			get { return _indentCount; }
			set { _indentCount = value; UpdateIndentString(); }
		}
		private StringBuilder _indentString;
		public string indentString {
			get { return _indentString == null ? string.Empty : _indentString.ToString(); }
		}
		/// <summary>
		/// Rebuilds the cached indent as indentCount × indentLevel spaces, so a count of 4 at level
		/// 2 gives eight spaces and level 0 gives an empty string.
		/// </summary>
		private void UpdateIndentString() {
			if (_indentString == null) {
				_indentString = new StringBuilder(_indentCount * indentLevel);
			} else {
				_indentString.Clear();
			}
			for (int i = 0; i < _indentCount * indentLevel; i++) {
				_indentString.Append(" ");
			}
		}
		private int _indentLevel;
		public int indentLevel {
			get { return _indentLevel; }
			set { _indentLevel = value; UpdateIndentString(); }
		}
		public bool escapeUnicodeCharacters = false;
		public JSONFormat() {
			indentCount = 4;
		}
		public static JSONFormat prettyPrint { get { return new JSONFormat() { indentCount = 4, keyValueSeparator = ": ", quoteAllKeys = true, quoteAllValues = false }; } }
		public static JSONFormat PrettyPrint { get { return prettyPrint; } }
	}
}
