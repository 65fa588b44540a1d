using UnityEngine;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Saves the captured Rigidbody settings into a replay node under "rigidbody" and reads them back.
    /// </summary>
    public static class RigidbodyAttributesJSON
    {
        public static void SaveAttributesToJSON(this RigidbodyAttributes attributes, JSONNode node)
        {
            // The keys here must match the ones LoadAttributesFromJSONToRigidbody reads.
            JSONNode rb = node["rigidbody"];
            rb["mass"].AsFloat = attributes.mass;
            rb["drag"].AsFloat = attributes.drag;
            rb["angularDrag"].AsFloat = attributes.angularDrag;
            rb["useGravity"].AsBool = attributes.useGravity;
            rb["isKinematic"].AsBool = attributes.isKinematic;
            // Enums are stored as ints, so saved values depend on the current numbering of the
            // Unity enums. Constraints flags are stored combined.
            rb["interpolation"].AsInt = (int)attributes.interpolation;
            rb["collisionDetectionMode"].AsInt = (int)attributes.collisionDetectionMode;
            rb["constraints"].AsInt = (int)attributes.constraints;
        }

        /// <summary>
        /// A value missing from the node keeps the one captured from the Rigidbody.
        /// </summary>
        public static void LoadAttributesFromJSONToRigidbody(this RigidbodyAttributes attributes, JSONNode node, Rigidbody rigidbody)
        {
            JSONNode rb = node["rigidbody"];
            // Each Get call falls back to the value already in attributes.
            attributes.mass = rb["mass"].GetFloat(attributes.mass);
            attributes.drag = rb["drag"].GetFloat(attributes.drag);
            attributes.angularDrag = rb["angularDrag"].GetFloat(attributes.angularDrag);
            attributes.useGravity = rb["useGravity"].GetBool(attributes.useGravity);
            attributes.isKinematic = rb["isKinematic"].GetBool(attributes.isKinematic);
            attributes.interpolation = (RigidbodyInterpolation)rb["interpolation"].GetInt((int)attributes.interpolation);
            attributes.collisionDetectionMode = (CollisionDetectionMode)rb["collisionDetectionMode"].GetInt((int)attributes.collisionDetectionMode);
            attributes.constraints = (RigidbodyConstraints)rb["constraints"].GetInt((int)attributes.constraints);
            // Copied to the rigidbody only after every field has been read.
            attributes.CopyTo(rigidbody);
        }
    }
}
