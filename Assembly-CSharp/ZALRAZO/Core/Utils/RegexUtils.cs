using System.Net;
using System.Text.RegularExpressions;

namespace ZALRAZO.Core.Utils
{
    public static class RegexUtils
    {
        public static bool IsValidEmailAddress(this string email)
        {
            // At least one character, one @, then a domain with a dot that has text on both sides.
            // Whitespace and a second @ are refused.
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Dotted IPv4 only, four numbers 0 to 255.
        /// </summary>
        public static bool IsValidIPAddress(this string ip)
        {
            return !string.IsNullOrEmpty(ip) && Regex.IsMatch(ip, @"^(\d{1,3})(\.\d{1,3}){3}$") && IPAddress.TryParse(ip, out _);
        }

        public static bool IsValidPhoneNumber(this string phone)
        {
            // An optional leading plus, then 6 to 20 characters taken from digits, spaces, dots,
            // hyphens and parentheses.
            return !string.IsNullOrEmpty(phone) && Regex.IsMatch(phone, @"^\+?[0-9 .\-()]{6,20}$");
        }
    }
}
