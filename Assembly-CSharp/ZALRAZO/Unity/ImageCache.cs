/*
 * Immutable record of a saved image: its file, size, the names of objects seen in it and, when
 * built from a camera, that camera's position, orientation and frustum planes captured at
 * construction time.
 */
#nullable enable
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class ImageCache
    {
        public string file { get; private set; }
        public Vector2 imageSize { get; private set; }
        public List<string> visibleObjects { get; private set; }
        public Vector3 cameraPosition { get; private set; }
        public Vector3 cameraForward { get; private set; }
        public Quaternion cameraRotation { get; private set; }
        public Plane[] cameraPlanes { get; private set; }

        public ImageCache(string file, Camera camera, Vector2 imageSize)
        {
            this.file = file;
            this.imageSize = imageSize;
            // Values are copied from the camera's transform at this moment; later camera moves do
            // not update them.
            cameraPosition = camera.transform.position;
            cameraForward = camera.transform.forward;
            cameraRotation = camera.transform.rotation;
            cameraPlanes = GeometryUtility.CalculateFrustumPlanes(camera);
            visibleObjects = new List<string>(10);
        }

        /// <summary>
        /// This constructor sets no camera data, so the camera vectors and rotation keep their
        /// default values and cameraPlanes is null. The list passed in is stored as given.
        /// </summary>
        public ImageCache(string file, Vector2 imageSize, List<string> visibleObjects)
        {
            this.file = file;
            this.imageSize = imageSize;
            this.visibleObjects = visibleObjects;
        }
    }
}
