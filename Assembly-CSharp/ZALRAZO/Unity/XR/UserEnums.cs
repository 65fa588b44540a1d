/*
 * Holds the nested Completion enum, with explicit values from inProgress 0 to unknown 3.
 */
using System;
using Object=UnityEngine.Object;
using Type=System.Type;

namespace ZALRAZO.Unity.XR
{
    public static class UserEnums
    {
        public enum Completion
        {
            inProgress = 0,
            fail       = 1,
            success    = 2,
            unknown    = 3
        }
    }
}
