/*
 * Stores footstep sounds as assets: each data asset pairs one floor type with a clip list, and a
 * library asset lists data assets, which FloorTypeSoundsLibrary scans in order for the first one
 * matching a floor type.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
    [CreateAssetMenu(fileName = "New_FootStepsData", menuName = "FootSteps/Data", order = 2)]
    public class FootStepsLibraryDataSO : ScriptableObject
    {
        [SerializeField]
        private FloorTypes _floorType;
        public FloorTypes floorType => _floorType;

        [SerializeField]
        private List<AudioClip> _audioClips;
        public List<AudioClip> audioClips => _audioClips;
    }

    [CreateAssetMenu(fileName = "New_FootStepsLibrary", menuName = "FootSteps/Library", order = 1)]
    public class FootStepsSoundsLibrarySO : ScriptableObject
    {
        [SerializeField]
        private List<FootStepsLibraryDataSO> _datas;
        public List<FootStepsLibraryDataSO> datas => _datas;
    }
}
