using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Changing these settings does not rebuild the rope by itself; call Regenerate afterwards.
    /// </summary>
    public interface IUltimateRope_Wrapper : IGameObject
    {
        #region Properties

        //Basic options
        //! Set the starting point of the rope (Assign a transform)
        GameObject ropeStart { get; set; }
        //! Set the rope diameter
        float ropeDiameter { get; set; }
        //! Set the rope material
        Material ropeMaterial { get; set; }
        //! Set the rope material (Only visible for editing when 'Section Hanging' is selected) 
        Material ropeSectionMaterial { get; set; }
        //! Set the first node (Assign a transform)
        GameObject firstNode { get; set; }
        //Clamp options
        //! Set the length of the first clamp
        float firstNodeLenght { get; set; }
        //! Set the number of joints used for the first node clamp
        int firstNodeLinksNumber { get; set; }
        //! Lock Starting and Ending points in Z axis?
        bool lockStartEndInZAxis { get; set; }
        //! Set the total rope length
        float totalRopeLength { get; set; }


        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the rope from the current settings.
        /// </summary>
        void Regenerate();
        #endregion
    }
}
