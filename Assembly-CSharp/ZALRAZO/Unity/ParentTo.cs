/*
 * Moves a GameObject under attach when executed. For each keep flag that is set, it restores the
 * local position, rotation and scale the object had before the move, plus anchored position and
 * size for RectTransforms. It then optionally places the object just above or below sibling.
 * Execute moves this GameObject, while CopyTo passes its clone to Reparent instead.
 */
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using Nullable = ZALRAZO.Core.Unity.Validator.OptionalAttribute;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Parent To")]
    public class ParentTo : ExecuteBehaviour
    {
        public bool keepLocalPosition = true;
        public bool keepLocalRotation = true;
        public bool keepLocalScale = true;
        public bool keepAnchoredPosition = true;
        public SiblingMode siblingMode = SiblingMode.below;
        [Required]
        public GameObject attach;
        [Nullable]
        public GameObject sibling;
        public override void Execute() => Reparent(gameObject);
        /// <summary>
        /// The parameter shadows the gameObject property, so only the passed object is moved.
        /// </summary>
        protected virtual void Reparent(GameObject gameObject)
        {
            if (attach == null)
            {
                Debug.LogError("attach is not assigned on " + this);
                return;
            }

            // Values are captured before SetParent because reparenting keeps the world pose and
            // rewrites the local values. For example, local (0,0,0) under a parent at (5,0,0)
            // becomes (5,0,0) under a parent at the origin, and keepLocalPosition restores
            // (0,0,0).
            var rectTransform = gameObject.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                var position = rectTransform.localPosition;
                var rotation = rectTransform.localEulerAngles;
                var scale = rectTransform.localScale;
                var anchoredPosition = rectTransform.anchoredPosition3D;
                var sizeDelta = rectTransform.sizeDelta;
                rectTransform.SetParent(attach.transform);

                if (keepLocalPosition)
                    rectTransform.localPosition = position;

                if (keepLocalRotation)
                    rectTransform.localEulerAngles = rotation;

                if (keepLocalScale)
                    rectTransform.localScale = scale;

                // These are written after localPosition, so the anchored position wins when both
                // flags are set.
                if (keepAnchoredPosition)
                {
                    rectTransform.anchoredPosition3D = anchoredPosition;
                    rectTransform.sizeDelta = sizeDelta;
                }
            }
            else
            {
                var position = gameObject.transform.localPosition;
                var rotation = gameObject.transform.localEulerAngles;
                var scale = gameObject.transform.localScale;

                gameObject.transform.parent = attach.transform;

                if (keepLocalPosition)
                    gameObject.transform.localPosition = position;

                if (keepLocalRotation)
                    gameObject.transform.localEulerAngles = rotation;

                if (keepLocalScale)
                    gameObject.transform.localScale = scale;
            }

            if (sibling)
            {
                var siblingTransform = sibling.GetComponent<Transform>();
                // Reordering happens only if sibling is already a child of attach; above takes
                // sibling's index, and below takes the next one.
                if (siblingTransform && siblingTransform.parent == attach.transform)
                    switch (siblingMode)
                    {
                        case SiblingMode.above:
                            gameObject.transform.SetSiblingIndex(siblingTransform.GetSiblingIndex());
                            break;
                        case SiblingMode.below:
                            gameObject.transform.SetSiblingIndex(siblingTransform.GetSiblingIndex() + 1);
                            break;
                    }
            }
        }
    }
}
