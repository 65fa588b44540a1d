/*
 * Turns raw values into display text: second counts and TimeSpans become French or abbreviated
 * duration phrases, camel-case words gain spaces, a blank user name falls back to the system
 * account, and markup tags and backticks are stripped. Every method is static and stands alone,
 * with no shared state.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ZALRAZO.Core.Activity
{
    public static class ActivityUtils
    {
        public static string GetTimeFromFloat(float time)
        {
            // The int cast drops fractions, so 59.9 gives "59 secondes".
            if (time < 60)
            {
                return $"{(int)time} secondes";
            }
            else
            {
                // Example: 125.7 truncates to 125, giving min 2 and sec 5, so "2 minutes 5
                // secondes"; 120 gives "2 minutes".
                var min = (int)time / 60;
                var sec = (int)time - min * 60;

                if (sec == 0)
                {
                    return $"{min} minutes";
                }
                else
                {
                    return $"{min} minutes {sec} secondes";
                }
            }
        }

        public static string GetTimeFromTimeSpan(TimeSpan timeSpan)
        {
            // Only Hours, Minutes and Seconds are read, so days are ignored; 1h 0m 5s gives "1 h.
            // 5 sec." and a zero span gives "0 sec.".
            return timeSpan.Hours > 0
                ? string.Format("{0} h.{1}{2}", timeSpan.Hours, timeSpan.Minutes > 0 ? string.Format(" {0} min.", timeSpan.Minutes) : "", timeSpan.Seconds > 0 ? string.Format(" {0} sec.", timeSpan.Seconds) : "")
                : (timeSpan.Minutes > 0 ? (timeSpan.Seconds == 0 ? string.Format("{0} min.", timeSpan.Minutes) : string.Format("{0} min. {1} sec.", timeSpan.Minutes, timeSpan.Seconds)) : string.Format("{0} sec.", timeSpan.Seconds));
        }

        public static string GetFormattedString(string text)
        {
            var nameBuilder = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                // A capital after the first character becomes a space plus its lowercase form, so
                // "PlayerName" becomes "Player name".
                if (char.IsUpper(text[i]))
                {
                    if (i == 0)
                        nameBuilder.Append(text[i]);
                    else
                        nameBuilder.Append(string.Format(" {0}", char.ToLower(text[i])));
                }
                else
                    nameBuilder.Append(text[i]);
            }

            return nameBuilder.ToString();
        }
        /// <summary>
        /// The signed-in user's name, or the system's user name when nobody is signed in.
        /// </summary>
        public static string RetrieveUserName(string userName)
        {
            return string.IsNullOrEmpty(userName) ? Environment.UserName : userName;
        }

        /// <summary>
        /// Removes NGUI color codes from the input string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string NcifyRichText(string input)
        {
            var output = input.Replace("`", string.Empty);
            // Only tags made of letters, digits, '=', '#' and '/' match, such as "<b>" or
            // "</color>"; tags with spaces or other characters stay.
            var regex = new Regex("<[a-zA-Z0-9=#\\/]*>");
            output = regex.Replace(output, string.Empty);
            return output;
        }
    }
}
