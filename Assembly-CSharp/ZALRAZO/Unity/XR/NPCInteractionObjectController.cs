/*
 * Shows, hides and resets an object through the MeshRenderer and Animator it finds on itself at
 * Start; each call does nothing for a component that is absent.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    
    public class NPCInteractionObjectController : MonoBehaviour {
        public bool hideAtStart = false;
        private MeshRenderer _meshRenderer = null;
        private Animator _animator = null;
        
        private void Start() {
            _meshRenderer = GetComponent<MeshRenderer>();
            _animator = GetComponent<Animator>();
            
            if (hideAtStart)
                Hide();
        }

        public void Display() {
            if (_meshRenderer != null)
                _meshRenderer.enabled = true;
        }
        
        public void Hide() {
            if (_meshRenderer != null)
                _meshRenderer.enabled = false;
        }

        /// <summary>
        /// Rebind puts the Animator back in its default state, which stops playback; hiding is
        /// optional.
        /// </summary>
        public void StopAnimation(bool hide = false) {
            if (_animator != null)
                _animator.Rebind();

            if (hide) Hide();
        }
    }
    
}
