/*
 * When executed, instantiates reference as a child of this GameObject through the InstantiateTo
 * extension. It renames the instance when instanceName holds non-blank text, places it just above
 * or below sibling, and activates it.
 */
using ZALRAZO.Core.Unity.Extensions;
using UnityEngine;
using Nullable = ZALRAZO.Core.Unity.Validator.OptionalAttribute;

namespace ZALRAZO.Unity
{
    public class Instantiate : ExecuteBehaviour
    {
        public SiblingMode siblingMode = SiblingMode.below;
        public GameObject reference;
        public string instanceName;
        [Nullable]
        public GameObject sibling;

        public override void Execute()
        {
            if (reference == null)
                Debug.LogErrorFormat("Missing reference for script {1}", gameObject, gameObject.Path());

            GameObject instance = reference.InstantiateTo(gameObject, initActive: true, localTransform: true);

            if (!string.IsNullOrEmpty(instanceName.Trim()))
                instance.name = instanceName;

            if (sibling && sibling.transform)
            {
                switch (siblingMode)
                {
                    case SiblingMode.above:
                        // The index applies within the instance's own parent; e.g. sibling at
                        // index 2 gives 2 for above, pushing sibling to 3, and 3 for below.
                        instance.transform.SetSiblingIndex(sibling.transform.GetSiblingIndex());
                        break;
                    case SiblingMode.below:
                        instance.transform.SetSiblingIndex(sibling.transform.GetSiblingIndex() + 1);
                        break;
                }
            }
            instance.SetActive(true);
        }
    }
}
