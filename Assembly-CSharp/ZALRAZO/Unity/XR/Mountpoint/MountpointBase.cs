/*
 * Tracks which single transform is attached to a scene mountpoint and reacts to each attach or
 * detach with a notification message, an optional sound and a UnityEvent, keeping the active flag
 * as the inverse of occupancy. Every instance joins a shared static list in AsyncInit and leaves
 * it in OnDestroy, so GetAssociatedMountpoint only finds mountpoints whose init has run. Saving
 * writes the attached object's replay ID, and loading resolves that ID back to an IMountable and
 * asks it to place itself here. Debug logging goes through a lazily fetched logger and is compiled
 * in only under DEBUG_MOUNTPOINT.
 */
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.Mountpoint
{
    [Serializable]
    public abstract class MountpointBase : ReplayableBase, IMountpoint, ISaveable
    {
        /// <summary>
        /// Holds the occupant; writes should go through attachedTransform, since assigning this
        /// field directly skips the messages, sounds and events.
        /// </summary>
        [SerializeField]
        [Optional]
        protected Transform _attachedTransform;

        public delegate void TransformEvent(Transform attachedTransform);

        /// <summary>
        /// True while the mountpoint is free: the attachedTransform setter overwrites it on every
        /// change, while the active property can set it freely in between.
        /// </summary>
        [Header("Mountpoint Base Settings")]
        [SerializeField]
        protected bool _active = true;
        [Optional]
        public AudioClip placedClip;
        [Optional]
        public AudioClip removedClip;

        /// <summary>
        /// Invoked after the notification message and sound; listener exceptions are caught and
        /// logged so they cannot abort the setter.
        /// </summary>
        public UnityEvent OnPlacedOnMountpoint;
        public UnityEvent OnRemoveFromMountpoint;

        public bool drawGizmo = true;
        /// <summary>
        /// Radius of the magenta gizmo sphere in world units.
        /// </summary>
        public float gizmoSize = 0.01f;
        private static ILogger _logger;

        /// <summary>
        /// Registry shared by all subclasses, filled in AsyncInit and emptied in OnDestroy.
        /// </summary>
        static List<MountpointBase> _mountpoints = new List<MountpointBase>();

        protected virtual void OnDrawGizmos()
        {
            if (drawGizmo)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawSphere(transform.position, gizmoSize);
            }
        }

        public override IEnumerator AsyncInit()
        {
            // Registering before the base init makes the mountpoint findable while the base
            // coroutine is still running.
            _mountpoints.Add(this);
            yield return base.AsyncInit();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _mountpoints.Remove(this);
        }

        public static MountpointBase GetAssociatedMountpoint(UnityEngine.Transform attachedTransform)
        {
            // Returns the first registered mountpoint holding this transform, or null if none;
            // passing null matches the first empty mountpoint, because Unity's == treats an
            // unassigned field as equal to null.
            return _mountpoints.Find(x => x._attachedTransform == attachedTransform);
        }

        public override JSONNode SaveToJSON()
        {
            // Stays null when nothing is attached, so an empty mountpoint contributes no save
            // data.
            JSONNode result = null;
            if (attachedTransform != null)
            {
                result = new JSONClass();
                result["name"] = name;
                // Reads the replay ID from an IReplayable on this GameObject, so one is expected
                // to be present.
                result["replayID"] = GetComponent<IReplayable>().replayId;
                if (attachedTransform.TryGetComponent(out IReplayable componentReplayable))
                {
                    result["attachedTransformID"] = componentReplayable.replayId;
                }
                else
                {
                    // The entry is still returned, only without attachedTransformID, so loading it
                    // later leaves the mountpoint empty.
                    Debug.LogErrorFormat(gameObject, "No replayable found on attached tranform {0}.", attachedTransform.name);
                }
            }
            return result;
        }

        public override void LoadFromJSON(JSONNode node)
        {
            // A node without replayID is rejected with an error, while one without
            // attachedTransformID was saved empty and nothing is done.
            if (!string.IsNullOrEmpty(node["replayID"]))
            {
                var attachmentID = node["attachedTransformID"];
                if (!string.IsNullOrEmpty(attachmentID))
                {
                    var replayableThatNeedMount = ReplayManager.instance.GetReplayObjectComponent<IMountable>(attachmentID);
                    if (replayableThatNeedMount == null)
                    {
                        Debug.LogErrorFormat(gameObject, "No IMountable found on replayable: {0}", attachmentID);
                        return;
                    }

                    // Attachment is requested from the mountable rather than made by assigning
                    // attachedTransform here.
                    replayableThatNeedMount.PlaceOnMountpoint(this);
                }
                else
                {
                    // no attachment to reload
                }
            }
            else
            {
                Debug.LogErrorFormat(gameObject, "The replayID of object {0} is empty.", node["name"]);
            }
        }

        public virtual Transform attachedTransform
        {
            get
            {
                return this._attachedTransform;
            }
            set
            {
                // Assigning the current value does nothing, so repeated sets fire no duplicate
                // events.
                if (value != _attachedTransform)
                {
                    Transform oldTransform = _attachedTransform;
                    _attachedTransform = value;
                    // Unity's implicit bool on Transform makes the mountpoint active exactly when
                    // it becomes empty: attaching sets _active to false, clearing sets it to true.
                    _active = !_attachedTransform;

                    if (value)
                    {
                        NotifyManager.SendMessage(this, "placed_on_mountpoint", new object[] { _attachedTransform });
                        if (placedClip)
                        {
                            AudioManager.instance.PlayOneShot(placedClip, transform, AudioManager.AudioGroup.SFX);
                        }

                        try
                        {
                            OnPlacedOnMountpoint?.Invoke();
                        }
                        catch(Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }

                    // Detach effects need both a previous occupant and a null new value; swapping
                    // A directly for B runs only the placed branch, so no removed message is sent
                    // for A.
                    if (oldTransform && !value)
                    {
                        NotifyManager.SendMessage(this, "removed_from_mountpoint", new object[] { oldTransform });
                        if (removedClip)
                        {
                            AudioManager.instance.PlayOneShot(removedClip, transform, AudioManager.AudioGroup.SFX);
                        }

                        try
                        {
                            OnRemoveFromMountpoint?.Invoke();
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
        }

        public bool active
        {
            get
            {
                return this._active;
            }
            set
            {
                this._active = value;
            }
        }

        public static ILogger logger
        {
            get
            {
                // Cached once found; if no ILogging implementation is available, null is returned
                // and the lookup is retried on the next call.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "MOUNTPOINT");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// The Conditional attribute drops calls to these methods, along with evaluation of their
        /// arguments, unless DEBUG_MOUNTPOINT is defined where they are called.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_MOUNTPOINT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_MOUNTPOINT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_MOUNTPOINT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
