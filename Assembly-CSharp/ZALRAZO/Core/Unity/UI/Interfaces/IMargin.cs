namespace ZALRAZO.Core.Unity.UI.Interfaces
{
    /// <summary>
    /// Read-only margins on each side of an element. This contract only exposes them, so layout
    /// code elsewhere decides how they are applied.
    /// </summary>
    public interface IMargin
    {
        #region properties

        /// <summary>
        /// Marge vers la gauche.
        /// </summary>
        float leftMargin { get; }

        /// <summary>
        /// Marge vers la Droite.
        /// </summary>
        float rightMargin { get; }

        /// <summary>
        /// Marge vers le haut.
        /// </summary>
        float topMargin { get; }

        /// <summary>
        /// Marge vers le Bas.
        /// </summary>
        float bottomMargin { get; }

        #endregion
    }
}
