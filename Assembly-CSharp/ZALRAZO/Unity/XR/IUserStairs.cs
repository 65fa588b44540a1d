using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A humanoid walkable and travseable floor (ie: stairs)
    /// </summary>
    public interface IUserStairs : IUserFloor
    {
        /// <summary>
        /// depth and direction describe the steps of the stairs.
        /// </summary>
        float depth { get; set; }
        Vector3 direction { get; set; }
    }
}
