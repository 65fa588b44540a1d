using System;
using System.Globalization;

namespace ZALRAZO
{
    /// <summary>
    /// Defines the <see cref="Culture" />
    /// </summary>
    public static class Culture
    {
        /// <summary>
        /// Defines the _fr
        /// </summary>
        static CultureInfo _fr;

        /// <summary>
        /// Defines the _en
        /// </summary>
        static CultureInfo _en;

        /// <summary>
        /// Gets the fr
        /// </summary>
        public static CultureInfo fr { get { if (_fr == null) { _fr = new CultureInfo("fr-FR"); } return _fr; } }

        /// <summary>
        /// Gets the en
        /// </summary>
        public static CultureInfo en { get { if (_en == null) { _en = new CultureInfo("en-US"); } return _en; } }

        /// <summary>
        /// The GetDateTimeNow
        /// </summary>
        /// <returns>The <see cref="string"/></returns>
        public static string GetDateTimeNow() { return DateTime.Now.ToString(fr); }

        /// <summary>
        /// The GetDateTimeNow
        /// </summary>
        /// <param name="format">The format<see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        public static string GetDateTimeNow(string format) { return DateTime.Now.ToString(format, fr); }

        /// <summary>
        /// The GetDateTimeNowTicks
        /// </summary>
        /// <param name="format">The format<see cref="string"/></param>
        /// <returns>The <see cref="long"/></returns>
        public static long GetDateTimeNowTicks(string format) { return DateTime.Now.Ticks; }
    }
}
