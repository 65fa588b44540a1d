using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Marks a world canvas that devices can point at; its box collider takes the rays.
    /// </summary>
    public class InteractiveCanvas : MonoBehaviour
    {
        [SerializeField] private bool _isCollaborativeCanvas;
        public bool isCollaborativeCanvas => _isCollaborativeCanvas;

        public BoxCollider boxCollider => GetComponent<BoxCollider>();
    }
}
