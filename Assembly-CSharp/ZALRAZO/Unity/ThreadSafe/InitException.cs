/*
 * Thrown by this namespace's getters when they are read before their class has copied its values
 * from Unity.
 */
using System;

namespace ZALRAZO.Unity.ThreadSafe
{
    public class InitException : Exception
    {
        static string FormatMessage()
        {
            return string.Format("Class not initialized !");
        }

        public InitException() : base(FormatMessage())
        {
        }
    }
}
