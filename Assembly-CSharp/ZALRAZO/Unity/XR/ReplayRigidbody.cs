/*
 * Extends the transform replay record with Rigidbody attributes. Saving writes them into the
 * transform node when a live Rigidbody is attached. Loading restores transform and active state
 * first, then copies the stored attributes onto the Rigidbody.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    [AddComponentMenu("ZALRAZO/Replayable/Replay Rigidbody [IReplayable]")]
    public class ReplayRigidbody : ReplayTransform
    {
        protected const int __REPLAY_RIGIDBODY_VERSION = 1;
        public override JSONNode SaveToJSON()
        {
            JSONNode node = base.SaveToJSON();
        
            Rigidbody rb = GetComponent<Rigidbody>();
            if (!rb.IsComponentDestroyed())
            {
                new RigidbodyAttributes(rb).SaveAttributesToJSON(node);
            }
            
            return node;
        }

        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);
            // Checked after the base load, which toggles the GameObject and runs saveable loaders,
            // before the Rigidbody is touched.
            if (!this.IsDestroyed())
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                if (!rb.IsComponentDestroyed())
                {
                    new RigidbodyAttributes(rb).LoadAttributesFromJSONToRigidbody(node, rb);
                }
            }
        }
    }
}
