/*
 * Abstract base for Unity components that adds a serialized, overridable active flag and exposes
 * transform, gameObject and enabled through explicit IGameObject members.
 */
#define LOG_INFO
#define LOG_WARNING
#define LOG_ERROR
using ZALRAZO.Core.Unity.Interfaces;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public abstract class CoreMonoBehaviour : MonoBehaviour, IGameObject, IActivable
    {
        /// <summary>
        /// Defaults to true and can be set per instance in the Inspector.
        /// </summary>
        [SerializeField]
        protected bool _active = true;

        public virtual bool active { get => _active; set => _active = value; }

        Transform IGameObject.transform => transform;

        GameObject IGameObject.gameObject => gameObject;

        bool IGameObject.enabled { get => enabled; set => enabled = value; }
    }
}
