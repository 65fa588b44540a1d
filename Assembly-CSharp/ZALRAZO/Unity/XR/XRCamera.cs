/*
 * Keeps a shared list of enabled XR cameras and tells listeners whenever it changes. Each
 * component adds itself on enable and removes itself on disable, and raises OnChange with a
 * read-only view of the list after each change. On Start it logs its eye target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Camera (XRCamera)")]
    public class XRCamera : CoreMonoBehaviour
    {
        public enum Type
        {
            // Rendered on VR device 
            Device,
            // For an extra side view (helper that will be displayed on an additional screen)		
            Assist,
        }
        
        public XRCamera.Type renderTo = XRCamera.Type.Device;

        /// <summary>
        /// Get the camera this script is attached to
        /// </summary>
        [System.NonSerialized] private Camera _camera;
        /// <summary>
        /// Cached after the first successful lookup; if no Camera is attached, it stays null and is
        /// looked up again on each access.
        /// </summary>
        public Camera camera
        {
            get
            {
                if (_camera == null)
                {
                    _camera = gameObject.GetComponent<Camera>();
                }
                return _camera;
            }
        }

        public delegate void XRCameraListEvent(ReadOnlyCollection<XRCamera> list);
        public static event XRCameraListEvent OnChange;
        /// <summary>
        /// Shared by every XRCamera; the read-only view passed to OnChange wraps this list, so it
        /// reflects later changes.
        /// </summary>
        private static readonly List<XRCamera> _instances = new List<XRCamera>();

        private void OnEnable()
        {
            _instances.Add(this);
            try
            {
                // Invoked after adding, so listeners see this camera in the list; an exception
                // from a listener is logged and does not stop the enable.
                OnChange?.Invoke(_instances.AsReadOnly());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void OnDisable()
        {
            _instances.Remove(this);
            try
            {
                // Invoked after removal, so listeners no longer see this camera.
                OnChange?.Invoke(_instances.AsReadOnly());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void Start()
        {
            XRLogger.Log("Camera [{0}] eyeMask is set to {1}", gameObject.Path(" ▶ "), camera.stereoTargetEye);
        }
    }
}
