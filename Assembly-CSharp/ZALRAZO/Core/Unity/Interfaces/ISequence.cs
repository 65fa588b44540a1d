namespace ZALRAZO.Core.Unity.Interfaces
{
    /// <summary>
    /// Interface ISequence
    /// Sequence interface is extended in classes/components that handle Sequences (animations).
    /// </summary>
    public interface ISequence
    {

        /// <summary>
        /// Kills (terminates) the sequence.
        /// </summary>
        /// <param name="complete">If TRUE, the sequence should be instantly completed before being destroyed/killed.</param>
        void Kill(bool complete = false);

        /// <summary>
        /// Attempts to completes the sequence.
        /// </summary>
        /// <param name="withCallbacks">If true, any OnComplete callbacks attached to the sequence should be performed.</param>
        void Complete(bool withCallbacks = true);
    }

}
