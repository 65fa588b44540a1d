namespace ZALRAZO.Core
{
    /// <summary>
    /// Null checks that also see a destroyed Unity object (still referenced, but equal to null) as gone.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNull(this object obj) => obj == null || obj.Equals(null);

        public static bool IsNotNull(this object obj) => !obj.IsNull();

        public static bool IsDestroyed(this object obj) => obj.IsNull();

        public static bool IsNotDestroyed(this object obj) => !obj.IsNull();
    }
}

namespace ZALRAZO.Core.Unity
{
    public static class UnityObjectExtensions
    {
        /// <summary>
        /// The object seen through one of its interfaces or types; null when it is not one.
        /// </summary>
        public static T As<T>(this UnityEngine.Object obj) where T : class => obj as T;
    }
}

namespace ZALRAZO.Core.Unity.Extensions
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// "Name<Type>", the name of the component's object and the component's type.
        /// </summary>
        public static string GetName(this UnityEngine.Component component) => $"{component.name}<{component.GetType().Name}>";
    }
}
