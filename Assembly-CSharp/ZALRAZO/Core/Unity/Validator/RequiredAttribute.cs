using System;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Validator
{
    /// <summary>
    /// Marks a serialized reference that must be set in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Marks a serialized reference that may stay empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class OptionalAttribute : PropertyAttribute
    {
    }
}
