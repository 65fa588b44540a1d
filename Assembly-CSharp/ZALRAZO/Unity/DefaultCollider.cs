/*
 * Gives the object a collider on its first enable by adding a BoxCollider when none exists, then
 * raises each box dimension to at least minSize.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Default Collider")]
    public class DefaultCollider : MonoBehaviour
    {
        public float minSize = 0.05f; 

        /// <summary>
        /// Limits the work to the first OnEnable, so a collider removed later is not added again.
        /// </summary>
        private bool executed;

        private void OnEnable()
        {
            if(!executed)
            {
                //Add BoxCollider by default if needed
				if(gameObject.GetComponent<Collider>() == null)
                {
					BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
                    Vector3 boxColliderSize = boxCollider.size;

					for (int i = 0; i < 3; i++)
					{
						// Abs runs before Max: a size of -0.02 becomes 0.05 with the default
						// minSize.
						boxColliderSize[i] = Mathf.Max(minSize, Mathf.Abs(boxColliderSize[i]));
					}

					boxCollider.size = boxColliderSize;
                }

                executed = true;
            }
        }
    }
}
