/*
 * Clones its own GameObject when executed and removes the clone's CopyTo along with every
 * component named in excludes. It then reparents the clone through the inherited ParentTo logic
 * and may overwrite the clone's position, rotation and scale with the serialized values. Execute
 * runs at the lifecycle point chosen by executeWhen. Removing CopyTo from the clone keeps it from
 * acting again at the clone's later callbacks, such as Start or Update.
 */
using ZALRAZO.Core.Unity.UI;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Copy To")]
    public class CopyTo : ParentTo
    {
        public enum RelativeTo
        {
            None,
            Local,
            World
        }

        public List<MonoBehaviour> excludes;

        public RelativeTo relativeTo = RelativeTo.World;

        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;

        public override void Execute()
        {
            GameObject copy = Instantiate(gameObject);
            copy.name = $"{gameObject.name} (copy)";

            // Instantiate remaps references that point inside the cloned hierarchy, so the clone's
            // excludes list names the clone's own components, not this object's.
            CopyTo copySelf = copy.GetComponent<CopyTo>();
            if (copySelf)
            {
                for (int i = copySelf.excludes.Count - 1; i >= 0; i--)
                {
                    if (copySelf.excludes[i] != null)
                    {
                        DestroyImmediate(copySelf.excludes[i]);
                        copySelf.excludes[i] = null;
                    }
                }
                
                // The clone's CopyTo is destroyed only after its excludes have been read, because
                // the list lives on that component.
                DestroyImmediate(copySelf);
            }
            
            Reparent(copy);

            var rectTransform = copy.GetComponent<RectTransform>();
            // World mode sets world position and rotation, but scale is always local. Each value
            // is written only when its keepLocal flag is false; otherwise the local value kept by
            // Reparent stays. With None, nothing is overwritten.
            if (relativeTo == RelativeTo.World)
            {
                if (rectTransform != null)
                {
                    if (!keepLocalPosition)
                        rectTransform.position = position;
                    if (!keepLocalRotation)
                        rectTransform.eulerAngles = rotation;
                    if (!keepLocalScale)
                        rectTransform.localScale = scale;
                }
                else
                {
                    if (!keepLocalPosition)
                        copy.transform.position = position;
                    if (!keepLocalRotation)
                        copy.transform.eulerAngles = rotation;
                    if (!keepLocalScale)
                        copy.transform.localScale = scale;
                }
            }

            if (relativeTo == RelativeTo.Local)
            {
                if (rectTransform != null)
                {
                    if (!keepLocalPosition)
                        rectTransform.localPosition = position;
                    if (!keepLocalRotation)
                        rectTransform.localEulerAngles = rotation;
                    if (!keepLocalScale)
                        rectTransform.localScale = scale;
                }
                else
                {
                    if (!keepLocalPosition)
                        copy.transform.localPosition = position;
                    if (!keepLocalRotation)
                        copy.transform.localEulerAngles = rotation;
                    if (!keepLocalScale)
                        copy.transform.localScale = scale;
                }
            }
        }
    }
}
