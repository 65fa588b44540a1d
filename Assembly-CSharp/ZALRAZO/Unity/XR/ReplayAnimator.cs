/*
 * Adds animator playback state to the transform replay record. Saving appends the layer 0 state
 * info of the attached Animator to the transform node. Loading restores transform and active state
 * first, then reads layer, state hash, normalized time and speed.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    [AddComponentMenu("ZALRAZO/Replayable/Replay Animator [IReplayable]")]
    public class ReplayAnimator : ReplayTransform
    {
        protected const int __REPLAY_ANIMATOR_VERSION = 1;
        
        public override JSONNode SaveToJSON()
        {
            JSONNode node = base.SaveToJSON();
            
            SaveSystem.SaveSystemHelper.SaveAnimatorStateInfo(GetComponent<Animator>(), 0, node);
            
            return node;
        }

        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);
            
            int layer = node["layer"].AsInt,
                ssHash = node["shortNameHash"].AsInt;
            float nTime = node["normalizedTime"].AsFloat,
                  speed = node["speed"].AsFloat;

            // The base load has just applied the saved active flag, so playback is restored only
            // when that left the object active.
            if (gameObject.activeSelf)
            {
                Animator animator = GetComponent<Animator>();
                animator.Play(ssHash, layer, nTime);
                animator.speed = speed;
            }
        }
    }
}
