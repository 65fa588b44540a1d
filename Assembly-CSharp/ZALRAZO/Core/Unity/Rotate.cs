/*
 * Spins its transform about _axis while active, at _speed degrees per second. The spin runs in
 * Update, or in LateUpdate when _useLateUpdate is set, so exactly one of the two methods rotates
 * each frame.
 */
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    public class Rotate : CoreMonoBehaviour
    {
        [SerializeField] private float _speed = 1f;

        [SerializeField] private Vector3 _axis = Vector3.forward;

        [SerializeField] private bool _useLateUpdate = false;

        private void Update()
        {
            if (active && !_useLateUpdate)
            {
                // Transform.Rotate takes degrees in local space; at speed 90 and 60 fps each frame
                // adds 1.5 degrees.
                transform.Rotate(_speed * Time.deltaTime * _axis);
            }
        }

        private void LateUpdate()
        {
            if (active && _useLateUpdate)
            {
                transform.Rotate(_speed * Time.deltaTime * _axis);
            }
        }
    }
}
