/*
 * Groups a clip can belong to; TryGetClip compares against their names.
 */
using ZALRAZO.Core.Unity.Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace ZALRAZO.Core.Unity.Audio
{
    public enum AudioGroup
    {
        Master,
        Ambient,
        SFX,
        Voices,
        Music,
    }
}
