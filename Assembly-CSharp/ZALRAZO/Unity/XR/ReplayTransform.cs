/*
 * Records and restores a GameObject's transform and active flag for replay. Saving starts from the
 * base node (replay id, active, name, type and ISaveable data) and adds position, rotation, scale
 * and activeSelf. Loading runs the base ISaveable restore, applies activeSelf, then sets position
 * and rotation together and finally local scale.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.SaveSystem;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    [AddComponentMenu("ZALRAZO/Replayable/Replay Transform [IReplayable]")]
    public class ReplayTransform : ReplayableBase
    {
        protected const int __REPLAY_TRANSFORM_SAVE_VERSION = 1;
        
        public override OrderingLevel orderingLevel => OrderingLevel.AFTER;
        public override string asyncInitFamily => XRAsyncInitFamiliesData.REPLAY;

        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);
            
            bool activeSelf = node["activeSelf"].AsBool;
            
            // ReplayAnimator checks activeSelf after this base call returns, so the flag has to be
            // applied here, before the pose.
            gameObject.SetActive(activeSelf);
            Vector3 pos = node["position"].AsObject.ReadVector3(),
                    scale = node["localScale"].AsObject.ReadVector3();
            Quaternion rot = node["rotation"].AsObject.ReadQuaternion();
            
            transform.SetPositionAndRotation(pos, rot);
            transform.localScale = scale;
        }
        public override JSONNode SaveToJSON()
        {
            // Starts from the base node rather than base.SaveToJSON, so a record is produced even
            // when no ISaveable component is attached.
            JSONNode node = CreateDummySaveNode();
            
            SaveSystemHelper.SaveTransformPosition(transform, node, false);
            SaveSystemHelper.SaveTransformRotation(transform, node, false);
            SaveSystemHelper.SaveTransformScale(transform, node, false);
            
            node["activeSelf"].AsBool = gameObject.activeSelf;
            return node;
        }
    }
}
