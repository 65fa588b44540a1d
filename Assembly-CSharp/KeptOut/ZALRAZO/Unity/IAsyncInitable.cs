/*
 * Declares IEnumerator-based initialisation with a family name, a done flag, and Awake and
 * OnDestroy hooks.
 */
namespace ZALRAZO.Unity
{
    using System.Collections;

    public interface IAsyncInitable
    {
        string asyncInitFamily { get; }
        bool asyncInitDone { get; }
        IEnumerator AsyncInit();
        void Awake();
        void OnDestroy();
    }
}
