/*
 * Copies Unity's version string and editor flag into static fields once, before the first scene
 * loads. The getters return those copies and throw InitException if they are read before that copy
 * is made.
 */
using UnityEngine;

namespace ZALRAZO.Unity.ThreadSafe
{
    public static class Application
    {
        static bool initialized = false;

        static string _unityVersion;
        static bool _isEditor;

        public static string unityVersion
        { get { if (!initialized) throw new InitException(); else return _unityVersion; } }

        public static bool isEditor
        { get { if (!initialized) throw new InitException(); else return _isEditor; } }


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void GetDataFromUnity()
        {
            initialized = true;

            // Fully qualified because this class's own name hides UnityEngine.Application inside
            // it.
            _unityVersion = UnityEngine.Application.unityVersion;
            _isEditor = UnityEngine.Application.isEditor;
        }
    }
}
