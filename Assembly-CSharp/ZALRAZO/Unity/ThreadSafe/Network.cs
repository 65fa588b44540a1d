/*
 * Stores the IPv4 result of IPManager.GetIP once, before the first scene loads, so ipAddress
 * returns that saved value or throws InitException before then.
 */
using ZALRAZO.Core.Utils;
using UnityEngine;

namespace ZALRAZO.Unity.ThreadSafe
{
    public static class Network
    {
        static bool initialized = false;

        static string _ipAddress;

        public static string ipAddress
        { get { if (!initialized) throw new InitException(); else return _ipAddress; } }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void GetDataFromUnity()
        {
            initialized = true;
            _ipAddress = IPManager.GetIP(ADDRESSFAM.IPv4);
        }
    }
}
