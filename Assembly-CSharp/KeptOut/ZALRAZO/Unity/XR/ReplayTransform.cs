/*
 * A replayable component that writes its transform's position, rotation and local scale into a
 * JSON node and reads them back on load, after the base class has loaded its own part of the node.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    [AddComponentMenu("ZALRAZO/Replayable/Replay Transform [IReplayable]")]
    public class ReplayTransform : ReplayableBase
    {
        public override ReplayManager.OrderingLevel orderingLevel
        {
            get { return ReplayManager.OrderingLevel.Unordered3; }
        }

        public override string asyncInitFamily
        {
            get { return "006_XR_REPLAY"; }
        }

        public override void LoadFromJSON(ZALRAZO.Utils.JSON.JSONNode node)
        {
            base.LoadFromJSON(node);
            var position = node["position"].AsObject.ReadVector3();
            var rotation = node["rotation"].AsObject.ReadQuaternion();
            var localScale = node["localScale"].AsObject.ReadVector3();
            // Position and rotation are applied together as world values, while scale can only be
            // set locally.
            transform.SetPositionAndRotation(position, rotation);
            transform.localScale = localScale;
        }

        public override ZALRAZO.Utils.JSON.JSONNode SaveToJSON()
        {
            // Starts from the node CreateDummySaveNode returns and adds position, rotation and
            // scale to it through the shared save helpers.
            var jsonObject = CreateDummySaveNode();
            ZALRAZO.Unity.XR.SaveSystem.SaveSystemHelper.SaveTransformPosition(transform, jsonObject);
            ZALRAZO.Unity.XR.SaveSystem.SaveSystemHelper.SaveTransformRotation(transform, jsonObject);
            ZALRAZO.Unity.XR.SaveSystem.SaveSystemHelper.SaveTransformScale(transform, jsonObject);
            return jsonObject;
        }
    }
}
