using System;
using System.Globalization;

namespace ZALRAZO.Core.Utils
{
    /// <summary>
    /// Converts a stored string to T through the type its code names, read with the invariant culture.
    /// </summary>
    public static class Generics
    {
        public static T ConvertTo<T>(string value, TypeCode typeCode)
        {
            object converted = Convert.ChangeType(value, typeCode, CultureInfo.InvariantCulture);
            return converted is T result ? result : (T)Convert.ChangeType(converted, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
