/*
 * Forwards target behavior from this object to a component of type T found on interactiveTarget.
 * AsyncInit resolves that target once, unless it is already set, and then runs the base
 * initialization. The active property, OnPointer, OnInteract and DoInteract all delegate to the
 * resolved target. Pointer enter and exit also switch highlights on the target, the proxy or both,
 * according to highlightMode. DoInteract reaches the target's DoInteract by reflection, by method
 * name.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using System.Collections;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class TargetBaseProxy<T> : TargetBase where T : ITargetInteractive
    {
        public GameObject interactiveTarget;

        public T target { get; set; }

        public override IEnumerator AsyncInit()
        {
            yield return null;

            // Resolution is skipped when target was assigned before init or when no
            // interactiveTarget is set.
            if (interactiveTarget && target == null)
            {
                int _activesCount = 0;

                T[] _targets = interactiveTarget.GetComponents<T>();

                // A lone component is chosen whether or not it is active.
                if (_targets.Length == 1)
                {
                    target = _targets[0];
                }

                // With several components, the first active one wins. Example: [inactive A, active
                // B, active C] resolves to B.
                foreach (T _target in _targets)
                {
                    if (_target.active)
                    {
                        _activesCount++;

                        if (target == null)
                        {
                            target = _target;
                        }
                    }
                }

                // The error is logged, but base initialization still runs, and calls on the proxy
                // then find no target.
                if (target == null)
                {
                    Debug.LogErrorFormat(this,"No {0} target found for specified target {1}", typeof(T).Name, interactiveTarget.name);
                }
            }

            yield return base.AsyncInit();
        }

        public override bool active
        {
            get
            {
                var result = false;
                // A null or destroyed target reads as inactive instead of throwing.
                if (!target.IsDestroyed())
                {
                    result = target.active;
                }
                return result;
            }
            set
            {
                if (!target.IsDestroyed())
                {
                    // T is not constrained to a class, so a property of a property result cannot
                    // be assigned directly. The local copy makes the assignment legal, but for a
                    // struct T the change would reach only the copy.
                    T _target = target;
                    _target.active = value;
                }
            }
        }

        public HighlightMode highlightMode = HighlightMode.HighlightTarget;
        public bool highlightChildren = true;

        public enum HighlightMode { NoHighlight, HighlightTarget, HighlightProxy, HighlightBoth}
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            var result = false;
            if (target != null)
            {
                result = target.OnPointer(pointer, userDevice);
                // Highlighting follows only when the target reports that it handled the pointer
                // event.
                if (result)
                {
                    switch (pointer)
                    {
                        case PointerEvent.PointerEnter:
                            // NoHighlight has no case here, so it leaves highlights untouched.
                            switch (highlightMode)
                            {
                                case HighlightMode.HighlightTarget:
                                    NotifyManager.highlight.On(target.gameObject,userDevice.highlightColor, highlightChildren, true, OutlineMode.OutlineAll);
                                    break;
                                case HighlightMode.HighlightProxy:
                                    NotifyManager.highlight.On(gameObject, userDevice.highlightColor, highlightChildren, true, OutlineMode.OutlineAll);
                                    break;
                                case HighlightMode.HighlightBoth:
                                    NotifyManager.highlight.On(target.gameObject, userDevice.highlightColor, highlightChildren, true, OutlineMode.OutlineAll);
                                    NotifyManager.highlight.On(gameObject, userDevice.highlightColor, highlightChildren, true, OutlineMode.OutlineAll);
                                    break;
                            }
                            break;
                        case PointerEvent.PointerExit:
                            switch (highlightMode)
                            {
                                case HighlightMode.HighlightTarget:
                                    NotifyManager.highlight.Off(target.gameObject);
                                    break;
                                case HighlightMode.HighlightProxy:
                                    NotifyManager.highlight.Off(gameObject);
                                    break;
                                case HighlightMode.HighlightBoth:
                                    NotifyManager.highlight.Off(target.gameObject);
                                    NotifyManager.highlight.Off(gameObject);
                                    break;
                            }
                            break;
                    }
                }
            }
            return result;
        }
        public override bool OnInteract(IUserDevice userDevice)
        {
            var result = false;
            if (target != null)
            {
                // Calls the target's public OnInteract directly. The base class flow for this
                // proxy is not used.
                result = target.OnInteract(userDevice);
            }
            return result;
        }

        protected override bool DoInteract(IUserDevice userDevice)
        {
            var result = false;
            if (target != null)
            {
                // Looks up an instance method named DoInteract on the target's runtime type,
                // whether public or non-public.
                System.Reflection.MethodInfo _method = target.GetType().GetMethod("DoInteract", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (_method != null)
                {
                    // The result is cast to bool, so the method found must take a single
                    // userDevice argument and return bool.
                    result = (bool)_method.Invoke(target, new object[] { userDevice });
                }
                else
                {
                    // Reports success when the target has no DoInteract of its own.
                    result = true;
                }
            }
            // False when no target was resolved.
            return result;
        }
    }
}
