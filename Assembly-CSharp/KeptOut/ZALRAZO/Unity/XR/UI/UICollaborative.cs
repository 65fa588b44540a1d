/*
 * Settings panel for a CollaborativeUser: two speed sliders feeding the FPS part of its
 * CollaborativeNavigation, plus toggles for ghost mode and the camera position and rotation
 * filters. Awake wires every control. Nothing is written until OnLoadSettings stores a
 * CollaborativeUser, and the loading flag keeps the values pushed in during a load from being
 * written back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ZALRAZO.XR;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.XR.UI
{
    public class UICollaborative : UISettings
    {
        [Header("Navigation")]
        public UnityEngine.UI.Slider translateSpeedSlider;
        public UnityEngine.UI.Slider rotateSpeedSlider;
        public UnityEngine.UI.Toggle ghostMode;
        public UnityEngine.UI.Toggle positionFilter;
        public UnityEngine.UI.Toggle rotationFilter;

        CollaborativeUser user;

        /// <summary>
        /// Null unless the active navigation is a CollaborativeNavigation; only the two sliders
        /// depend on it, while the toggles need just the user.
        /// </summary>
        CollaborativeNavigation navigation
        {
            get
            {
                if (user != null && user.activeNavigation != null && user.activeNavigation is CollaborativeNavigation)
                    return user.activeNavigation as CollaborativeNavigation;
                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            translateSpeedSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null && navigation != null)
                {
                    navigation.FPS._translateSpeed = value;
                }
            });
            rotateSpeedSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null && navigation != null)
                {
                    navigation.FPS._rotateSpeed = value;
                }
            });
            ghostMode.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null)
                {
                    user.ghost = value;
                }
            });
            positionFilter.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null)
                {
                    user.cameraPositionFilter.active = value;
                }
            });
            rotationFilter.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null)
                {
                    user.cameraRotationFilter.active = value;
                }
            });
        }
        public override bool OnLoadSettings(object sender)
        {
            bool handled = false;
            if (sender is CollaborativeUser)
            {
                handled = true;

                loading = true;

                user = sender as CollaborativeUser;

                gameObject.SetActive(true);
                // The ghost and filter toggles are filled only when a CollaborativeNavigation is
                // active, even though their handlers do not need one.
                if (navigation)
                {
                    translateSpeedSlider.SetValue(navigation.FPS._translateSpeed);
                    rotateSpeedSlider.SetValue(navigation.FPS._rotateSpeed);
                    ghostMode.isOn = user.ghost;
                    positionFilter.isOn = user.cameraPositionFilter.active;
                    rotationFilter.isOn = user.cameraRotationFilter.active;
                }
                loading = false;
            }
            return handled;
        }
        public override void OnClickReset()
        {
            // Defaults are translate 2, rotate 40 and both filters on. Setting Toggle.isOn raises
            // onValueChanged, so with a loaded user and loading false the filters are switched on
            // in the user too. Ghost mode is left unchanged.
            translateSpeedSlider.SetValue(2);
            rotateSpeedSlider.SetValue(40);
            positionFilter.isOn = true;
            rotationFilter.isOn = true;
        }
    }
}
