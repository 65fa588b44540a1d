/*
 * Pool component for AnimationClip assets, looked up by name through Pool.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class AnimationClipPool : Pool<AnimationClip>
    {
    }
}
