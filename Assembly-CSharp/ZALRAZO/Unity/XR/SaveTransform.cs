/*
 * A saveable component that stores position, rotation and local scale in a JSON object and applies
 * them back on load. While enabled it is subscribed to NotifyManager messages, and OnMessage
 * recognises the load-over message sent by SaveSystemGlobalUI.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.SaveSystem;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    public class SaveTransform : MonoBehaviour, ISaveable
    {
        public virtual void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (sender is SaveSystemGlobalUI && message == "save_system_load_over")
            {
            }
        }
        protected virtual void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps one handler registration for
            // each enabled period.
            NotifyManager.instance.OnMessage += OnMessage;
        }

        protected virtual void OnDisable()
        {
            // The manager may already be gone when this is disabled, so the check avoids a null
            // access.
            if (NotifyManager.instance != null)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }
        public virtual JSONNode SaveToJSON()
        {
            var jsonObject = new JSONClass();
            SaveSystemHelper.SaveTransformPosition(transform, jsonObject);
            SaveSystemHelper.SaveTransformRotation(transform, jsonObject);
            SaveSystemHelper.SaveTransformScale(transform, jsonObject);

            return jsonObject;
        }

        public virtual void LoadFromJSON(JSONNode node)
        {
            // Skips the load on a destroyed component, so no transform is touched after
            // destruction.
            if (!IGameObjectHelper.IsComponentDestroyed(this))
            {
                var position = node["position"].AsObject.ReadVector3();
                var rotation = node["rotation"].AsObject.ReadQuaternion();
                var localScale = node["localScale"].AsObject.ReadVector3();
                // Position and rotation are set as world values in one call, and scale is set
                // locally.
                transform.SetPositionAndRotation(position, rotation);
                transform.localScale = localScale;
            }
        }
    }
}
