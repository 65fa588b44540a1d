/*
 * Field attribute that holds either a list of types or the name of another field. The constructor
 * used decides which of the two is set, and the other stays null.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class InterfaceAttribute : PropertyAttribute
    {
        public Type[] types;
        public string typeFromFieldName;

        public InterfaceAttribute(Type type, params Type[] types)
        {
            // The required first type goes at index 0 and the extra types follow it, so (A, B, C)
            // gives [A, B, C].
            this.types = new Type[types.Length + 1];
            this.types[0] = type;
            for (int i = 0; i < types.Length; i++)
                this.types[i + 1] = types[i];
        }

        public InterfaceAttribute(string typeFromFieldName)
        {
            this.typeFromFieldName = typeFromFieldName;
        }
    }
}
