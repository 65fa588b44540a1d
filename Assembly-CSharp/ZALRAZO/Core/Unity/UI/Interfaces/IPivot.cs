using UnityEngine;

namespace ZALRAZO.Core.Unity.UI.Interfaces
{
    /// <summary>
    /// Lets an element override the RectTransform pivot. customPivot takes effect only while
    /// useCustomPivot is true.
    /// </summary>
    public interface IPivot
    {
        #region properties

        /// <summary>
        /// Si vrai, on utilise le pivot custom au lieu de celui de la rectTransform.
        /// </summary>
        bool useCustomPivot { get; set; }

        /// <summary>
        /// Le pivot pour cet objet (utilise le pivot de la rectTransform si useCustomPivot = false.
        /// </summary>
        Vector2 customPivot { get; set; }
        #endregion
    }
}
