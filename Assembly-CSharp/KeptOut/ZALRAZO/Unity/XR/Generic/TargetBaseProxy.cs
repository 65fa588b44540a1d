/*
 * Forwards interaction to an assignable target of type T and holds highlight settings (mode and
 * whether children are included) plus an interactive target object.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Generic
{
    public class TargetBaseProxy<T> : TargetBase where T : IUserTarget
    {
        public enum HighlightMode { NoHighlight, HighlightTarget, HighlightProxy, HighlightBoth };
        public HighlightMode highlightMode = HighlightMode.HighlightTarget;
        public bool highlightChildren = true;

        public GameObject interactiveTarget;

        private T _target;
        public T target { get { return _target; } set { _target = value; } }

        public override void OnInteract(IUserDevice userDevice)
        {
            // With no target assigned, the interaction is ignored.
            if(target != null)
            {
                target.OnInteract(userDevice);
            }
        }
    }
}
