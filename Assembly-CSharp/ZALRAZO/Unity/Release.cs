/*
 * When executed, optionally moves all children up to this object's parent. It then either
 * deactivates the GameObject, optionally removing this component, or destroys it, at once with
 * immediate or at the end of the frame otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Release (Destroy or Disable)")]
    public class Release : ExecuteBehaviour
    {
        public bool moveChildrenToParent = true;
        public bool immediate;
        public bool disableOnly;
        public bool removeThisComponent;
        public override void Execute()
        {
            // Children are first copied to a list because reparenting them changes the set the
            // Transform enumerator walks. SetParent keeps their world pose, and with no parent
            // they become scene roots.
            if (moveChildrenToParent)
            {
                // Create a temporary list to hold the children
                List<Transform> temporaryChildren = new List<Transform>();

                // Populate the temporary list with the children
                foreach (Transform child in transform)
                {
                    temporaryChildren.Add(child);
                }

                // Move the children to the parent
                foreach (Transform child in temporaryChildren)
                {
                    child.transform.SetParent(transform.parent);
                }
            }

            if (disableOnly)
            {
                gameObject.SetActive(false);
                if (removeThisComponent)
                {
                    if (immediate)
                        DestroyImmediate(this);
                    else
                        Destroy(this);
                }
            }
            else
            {
                if (immediate)
                    DestroyImmediate(gameObject);
                else
                    Destroy(gameObject);
            }
        }
    }
}
