using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALRAZO.Core.Utils
{
    /// <summary>
    /// The types of all loaded assemblies, gathered again when an assembly has been loaded since; lookups by name are cached.
    /// </summary>
    public static class TypeCache
    {
        private static List<Type> _types;
        private static int _assemblyCount;
        private static readonly Dictionary<string, Type> _byName = new Dictionary<string, Type>();

        public static List<Type> types
        {
            get
            {
                lock (_byName)
                {
                    Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    if (_types == null || assemblies.Length != _assemblyCount)
                    {
                        var list = new List<Type>();
                        foreach (Assembly a in assemblies)
                        {
                            try { list.AddRange(a.GetTypes()); }
                            catch (ReflectionTypeLoadException e) { foreach (Type t in e.Types) if (t != null) list.Add(t); }
                        }
                        _types = list;
                        _assemblyCount = assemblies.Length;
                        _byName.Clear();
                    }
                    return _types;
                }
            }
        }

        /// <summary>
        /// Finds a type by full name (or assembly-qualified name), else by simple name; null when none is loaded.
        /// </summary>
        public static Type GetType(string typeName)
        {
            List<Type> all = types;
            lock (_byName)
            {
                Type found;
                if (_byName.TryGetValue(typeName, out found)) return found;
                found = Type.GetType(typeName, false) ?? all.Find(t => t.FullName == typeName) ?? all.Find(t => t.Name == typeName);
                if (found != null) _byName.Add(typeName, found);
                return found;
            }
        }
    }
}
