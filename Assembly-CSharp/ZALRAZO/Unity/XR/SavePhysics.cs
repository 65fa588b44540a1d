/*
 * Extends transform saving with the Rigidbody's gravity and kinematic flags. Saving adds them only
 * when a Rigidbody is present, and loading restores the transform first and then the flags.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.SaveSystem;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    public class SavePhysics : SaveTransform
    {
        public override JSONNode SaveToJSON()
        {
            var jsonObject = base.SaveToJSON();
            var rb = GetComponent<Rigidbody>();
            // Without a Rigidbody the two flags are simply left out of the node.
            if (!IGameObjectHelper.IsComponentDestroyed(rb))
            {
                jsonObject["useGravity"].AsBool = rb.useGravity;
                jsonObject["isKinematic"].AsBool = rb.isKinematic;
            }
            return jsonObject;
        }

        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);
            // The base load can return without work on a destroyed component, so the same check
            // here stops any Rigidbody access in that case.
            if (!IGameObjectHelper.IsComponentDestroyed(this))
            {
                var rb = GetComponent<Rigidbody>();
                if (!IGameObjectHelper.IsComponentDestroyed(rb))
                {
                    rb.useGravity = node["useGravity"].AsBool;
                    rb.isKinematic = node["isKinematic"].AsBool;
                }
            }
        }
    }
}
