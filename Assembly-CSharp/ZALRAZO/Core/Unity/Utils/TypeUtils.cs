using System;
using System.Collections;

namespace ZALRAZO.Core.Unity.Utils
{
    public static class TypeUtils
    {
        public static bool IsTypeDictionary(Type type)
        {
            return typeof(IDictionary).IsAssignableFrom(type);
        }

        /// <summary>
        /// Any list or array but not a string nor a dictionary.
        /// </summary>
        public static bool IsTypeCollection(Type type)
        {
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && !IsTypeDictionary(type);
        }
    }
}
