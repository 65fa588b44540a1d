/*
 * Pool component for AudioClip assets, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class AudioClipPool : Pool<AudioClip>
    {
    }
}
