/*
 * Tags an object with a single public string, name.
 */
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.Stereo
{
    [AddComponentMenu("ZALRAZO/XR/Stereo/MultiFaceID")]
    public class MultiFaceID : MonoBehaviour
    {
        /// <summary>
        /// Hides the inherited name property for code typed as MultiFaceID.
        /// </summary>
        public string name;

    }
}
