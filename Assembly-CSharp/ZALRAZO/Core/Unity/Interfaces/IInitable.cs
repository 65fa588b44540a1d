namespace ZALRAZO.Core.Unity.Interfaces
{

    /// <summary>
    /// Interface IInitable
    /// This interface is extended by every class/component that requires initialization.
    /// </summary>
    public interface IInitable
    {

        /// <summary>
        /// Implementations define whether a repeated call is allowed or ignored.
        /// </summary>
        void Init();
    }

}
