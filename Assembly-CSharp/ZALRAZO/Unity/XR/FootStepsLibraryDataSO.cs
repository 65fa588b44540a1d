using System.Collections.Generic;
using ZALRAZO.Core.Unity.Audio;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Audio library data SO which containts the
    /// audio clips and floor type linked to
    /// </summary>
    [CreateAssetMenu(fileName = "New_FootStepsData", menuName = "FootSteps/Data", order = 2)]
    public class FootStepsLibraryDataSO : ScriptableObject
    {
        #region Private Members
        /// <summary>
        /// Footstep audio data floor type
        /// </summary>
        [SerializeField]
        private FloorTypes _floorType;
        /// <summary>
        /// Footstep audio clip depending on the type of the floor
        /// </summary>
        [SerializeField]
        private List<AdvancedAudioClipID> _audioClips;
        #endregion //Private Members

        #region Public Properties
        /// <summary>
        /// Floor tyoe getter
        /// </summary>
        public FloorTypes floorType
        {
            get { return _floorType; }
        }

        /// <summary>
        /// Audoi clips getter
        /// </summary>
        public List<AdvancedAudioClipID> audioClips
        {
            get { return _audioClips; }
        }
        #endregion //Public Properties
    }
}
