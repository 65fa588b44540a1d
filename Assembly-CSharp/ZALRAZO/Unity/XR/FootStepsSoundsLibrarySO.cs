using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Footsteps sounds library SO which contains
    /// the footstep audio datas
    /// </summary>
    [CreateAssetMenu(fileName = "New_FootStepsLibrary", menuName = "FootSteps/Library", order = 1)]
    public class FootStepsSoundsLibrarySO : ScriptableObject
    {
        #region Private Members
        /// <summary>
        /// Footstep audio datas
        /// </summary>
        [SerializeField]
        private List<FootStepsLibraryDataSO> _datas;
        #endregion //Private Members

        #region Public Properties
        /// <summary>
        /// Datas getter
        /// </summary>
        public List<FootStepsLibraryDataSO> datas
        {
            get { return _datas; }
        }
        #endregion //Public Properties
    }
}
