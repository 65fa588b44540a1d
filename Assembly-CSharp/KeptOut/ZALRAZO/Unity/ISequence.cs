namespace ZALRAZO.Unity
{
    /// <summary>
    /// Defaults differ: Kill skips completion unless asked, while Complete fires callbacks unless
    /// asked not to.
    /// </summary>
    public interface ISequence
    {
        /// <summary>
        /// directly kill DOTween's sequences
        /// </summary>
        /// <param name="complete">complete all the sequence's steps</param>
        void Kill(bool complete = false);

        /// <summary>
        /// directly complete DOTween's sequences
        /// </summary>
        /// <param name="withCallbacks">completion to be triggered or not</param>
        void Complete(bool withCallbacks = true);
    }
}
