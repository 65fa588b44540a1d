using System;
using System.Collections.Generic;

namespace ZALRAZO.Core.Utils
{
    /// <summary>
    /// Finds the class implementing a service interface among the loaded assemblies, by type name when one is given.
    /// </summary>
    public static class Implementator
    {
        private static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        /// <summary>
        /// The first concrete class assignable to interfaceType whose Name or FullName is typeName; any such class
        /// when typeName is null or empty; null when there is none.
        /// </summary>
        public static Type GetTypeImplementing(Type interfaceType, string typeName = null)
        {
            foreach (Type t in TypeCache.types)
            {
                if (t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && interfaceType.IsAssignableFrom(t)
                    && (string.IsNullOrEmpty(typeName) || t.Name == typeName || t.FullName == typeName))
                    return t;
            }
            return null;
        }

        /// <summary>
        /// One shared instance of the implementing class per interface, made with its parameterless constructor on
        /// first use; null while no class implements T.
        /// </summary>
        public static T Get<T>() where T : class
        {
            lock (_instances)
            {
                object instance;
                if (!_instances.TryGetValue(typeof(T), out instance))
                {
                    Type t = GetTypeImplementing(typeof(T));
                    if (t == null) return null;
                    instance = Activator.CreateInstance(t);
                    _instances.Add(typeof(T), instance);
                }
                return instance as T;
            }
        }
    }
}
