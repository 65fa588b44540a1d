using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Cleans a displayed text (rich-text tags, line breaks, accents, repeated spaces) into a plain name.
	/// </summary>
	public static class StringExtensions
	{
		public static string RemoveTags(this string text) => Regex.Replace(text, "<[^>]*>", string.Empty);

		public static string RemoveLineBreaks(this string text) => Regex.Replace(text, "\r\n|\r|\n", " ");

		public static string RemoveDiacritics(this string text) =>
			new string(text.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);

		public static string RemoveMultipleSpaces(this string text) => Regex.Replace(text, " {2,}", " ");

		/// <summary>
		/// Keeps letters, digits, spaces, '_', '-' and '.', so the text can name a file.
		/// </summary>
		public static string RemoveSpecialCharacters(this string text) => Regex.Replace(text, @"[^\w\s\-.]", string.Empty);
	}
}
