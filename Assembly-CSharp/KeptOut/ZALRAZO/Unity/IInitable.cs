namespace ZALRAZO.Unity
{
    /// <summary>
    /// Normal init interface for initialisation used within Awake or later Unity's calls to delay 
    /// * Used as Init
    /// * Used as case for late init (below Awake)
    /// </summary>
    public interface IInitable
    {
        /// <summary>
        /// initialisation
        /// * Used as Init
        /// * Used as case for late init (below Awake)
        /// </summary>
        void Init();
    }
}
