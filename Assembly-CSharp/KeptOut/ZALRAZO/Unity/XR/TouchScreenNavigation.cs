/*
 * Moves the user from two touch-screen sticks: the left stick turns the user and pitches the main
 * camera, and the right stick moves along this object's right and forward axes. Movement stops
 * while the navigation is locked or any UIBase is visible, but turning does not. Speeds and the
 * navigation type are saved to and read from a versioned JSON node.
 */
using ZALRAZO.Utils.JSON;
using System;
using UnityEngine;
using UnityEngine.UI;

using GSetting = ZALRAZO.Unity.XR.GlobalXRSettings;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/TouchScreen")]
    public class TouchScreenNavigation : NavigationBase
    {
        [Header("Touch Screen Navigation Settings")]
        public float _translateSpeed = 2.0f;
        public float _rotateSpeed = 40.0f;
        public float smooth = 10.0f;
        public float smoothEpsilon = 0.01f;

        const int JSON_VERSION = 3;

        /// <summary>
        /// Doubles a positive speed while either Shift key is held, so 2 becomes 4; zero or
        /// negative speeds are returned unchanged.
        /// </summary>
        public override float translateSpeed
        {
            get
            {
                float speed = _translateSpeed;
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    if (speed > 0.0f)
                        speed *= 2.0f;
                }
                return speed;
            }
        }
            
       

        public override float rotateSpeed
        {
           get { return _rotateSpeed; }
        }

        public override bool locked
        {
            // Any visible UIBase counts as locked, so opening UI stops movement even when
            // base.locked is false.
            get { return base.locked || UI.UIBase.visibleCount > 0; }
            set { base.locked = value; }
        }

     

        public override void DoUpdate()
        {
            // No input is read in collaborative view.
            if (user == null || user.collaborativeView)
                return;

            base.DoUpdate();

            _horizontal = user.input.right.axisHorizontal;
            _vertical = user.input.right.axisVertical;

            // The left stick's axes are held in these variables and drive rotation only.
            float _rightAxisHorizontal = user.input.left.axisHorizontal; 
            float _rightAxisVertical = user.input.left.axisVertical;

                if(!Mathf.Approximately(_rightAxisHorizontal, 0.0f) || !Mathf.Approximately(_rightAxisVertical, 0.0f))
                {
                    // Yaw turns the user about this object's up axis. Pitch is added to the
                    // camera's local X angle, negated so pushing the stick up lowers the angle.
                    // Example: axis 1, speed 40 and smoothDeltaTime 0.02 give 0.8 degrees per
                    // frame.
                    user.Rotate(transform.up, _rightAxisHorizontal * _rotateSpeed * Time.smoothDeltaTime);
                    user.mainCamera.transform.localEulerAngles += Vector3.right* (-_rightAxisVertical) * _rotateSpeed * Time.smoothDeltaTime;
                }

                if(!locked)
                {
                    user.Translate(gameObject.transform.right, horizontal * Time.deltaTime * translateSpeed, true);
                    user.Translate(gameObject.transform.forward, vertical * Time.deltaTime * translateSpeed, true);
                }
               
        }


        string jsonNodeName { get { return "touchScreenNavigation"; } }

        #region Public Functions

        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                JSONNode node = appNode[jsonNodeName].AsObject;

                // A stored version newer than 3 throws; the catch logs it and nothing in the node
                // is overwritten.
                if (node["version"].AsInt > JSON_VERSION)
                    throw new JSON.VersionException(JSON_VERSION, node["version"].AsInt);
                node["version"].AsInt = JSON_VERSION;

                node["translateSpeed"].AsFloat = _translateSpeed;
                node["rotateSpeed"].AsFloat = _rotateSpeed;
                node["navigationType"] = navigationType.ToString();
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                JSONNode node = appNode[jsonNodeName].AsObject;
                // A missing version reads as 0 and nothing is loaded. Speeds load for versions 2
                // and 3, the navigation type only from version 3. An unknown type name makes
                // Enum.Parse throw, which is logged after the speeds have already been set.
                int version = node["version"].GetInt(0);

                if (version > 0 && version <= JSON_VERSION)
                {
                    if (version >= 2 && version <= 3)
                    {
                        _translateSpeed = node["translateSpeed"].AsFloat ;
                        _rotateSpeed = node["rotateSpeed"].AsFloat ;
                    }

                    if (version >= 3)
                    {
                        navigationType = (Navigation.Type)Enum.Parse(typeof(Navigation.Type), node["navigationType"]);
                    }
                }
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        #endregion
    }
}
