/*
 * Keeps a reusable set of HUD arrows that point toward tracked scene transforms while those
 * transforms are out of the camera's view. SetupIndicator assigns a target to an existing
 * indicator or instantiates a new one from the prefab under this panel, and DisableIndicator
 * deactivates one without destroying it. UpdateHUD recomputes the camera frustum planes only when
 * at least one indicator is active, then asks each indicator to hide itself if its target is in
 * view or to rotate toward it otherwise. Init must run first, because it sets the user and the
 * plane buffer that UpdateHUD and new indicators depend on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Display Direction Indicators to follow objects in scene.
    /// </summary>
    public class DirectionIndicators : UserHUDPanel
    {
        #region Private Fields

        /// <summary>
        /// Only grows; indicators are never removed, so deactivated ones are reused by
        /// SetupIndicator.
        /// </summary>
        private readonly List<Indicator> _cachedIndicators = new List<Indicator>();

        private IUser _user;

        [SerializeField] private GameObject _indicatorPrefab;

        /// <summary>
        /// Six-plane buffer allocated once in Init and refilled by CalculateFrustumPlanes on each
        /// update.
        /// </summary>
        private Plane[] _frustrumPlanes;

        #endregion

        #region API

        /// <summary>
        /// Initialize the active user and the frustum planes buffer
        /// </summary>
        public override IEnumerator Init()
        {
            // The user is captured once here. UpdateHUD still reads the camera from the current
            // active user but takes the forward vector from this cached user.
            _user = NotifyManager.instance.activeUser;
            _frustrumPlanes = new Plane[6];
            yield return null;
        }

        /// <summary>
        /// Update all indicator in scene
        /// </summary>
        public override void UpdateHUD()
        {
            // This first pass only checks whether anything is shown, so the frustum is not
            // computed when every indicator is inactive.
            bool _hasActiveObject = false;
            for (int i = 0; i < _cachedIndicators.Count; i++)
            {
                if (_cachedIndicators[i].active)
                {
                    _hasActiveObject = true;
                }
            }
            if (_hasActiveObject)
            {
                GeometryUtility.CalculateFrustumPlanes(NotifyManager.instance.activeUser.mainCamera, _frustrumPlanes);
                for (int i = 0; i < _cachedIndicators.Count; i++)
                {
                    // Inactive indicators are also passed to Move, which only deactivates those
                    // whose target was destroyed and otherwise leaves them alone.
                    _cachedIndicators[i].Move(_user.head.transform.forward, _frustrumPlanes);
                }
            }
        }

        /// <summary>
        /// Set an indicator to follow given transform
        /// </summary>
        /// <param name="transformToTrack">Transform Target to track</param>
        public bool SetupIndicator(Transform transformToTrack, Color color, Sprite picto = null)
        {
            // Remembers the first inactive indicator but keeps checking later ones, so a target
            // already tracked further down reuses its own indicator.
            bool _alreadyFollowingObject = false;
            Indicator _cachedIndicator = null;
            for (int i = 0; i < _cachedIndicators.Count; i++)
            {
                if (!_cachedIndicators[i].active)
                {
                    if (_cachedIndicator == null) _cachedIndicator = _cachedIndicators[i];
                    continue;
                }
                // Only active indicators reach this check. For example, with [inactive A, active B
                // tracking T], SetupIndicator(T) first picks A, then switches to B, breaks, and
                // returns true.
                if (_cachedIndicators[i].transformToTrack != null && _cachedIndicators[i].transformToTrack == transformToTrack)
                {
                    _alreadyFollowingObject = true;
                    _cachedIndicator = _cachedIndicators[i];
                    break;
                }
            }

            if (_cachedIndicator == null)
            {
                // No free indicator was found, so a new one is appended to the cache.
                _cachedIndicator = CreateNewIndicator();
            }
            _cachedIndicator.active = true;
            // The name uses the total indicator count, not this indicator's index. With three
            // cached indicators, a reused one is therefore named "Indicator3->" followed by the
            // target name.
            _cachedIndicator.name = $"Indicator{_cachedIndicators.Count}->{transformToTrack.name}";
            _cachedIndicator.UpdateData(transformToTrack, color, picto);
            // Runs an update right away so the new arrow is placed or hidden without waiting for
            // the next UpdateHUD.
            UpdateHUD();
            // True only when an active indicator was already tracking this transform.
            return _alreadyFollowingObject;
        }

        /// <summary>
        /// Disable the indicator following given transform
        /// </summary>
        /// <param name="transformToTrack">Transform Target to track</param>
        public void DisableIndicator(Transform transformToTrack)
        {
            for (int i = 0; i < _cachedIndicators.Count; i++)
            {
                // Inactive indicators keep their last target, so they are matched too. The loop
                // returns at the first match.
                if (_cachedIndicators[i].transformToTrack == transformToTrack)
                {
                    _cachedIndicators[i].active = false;
                    return;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates Indicator from prefab and caches it.
        /// </summary>
        private Indicator CreateNewIndicator()
        {
            Indicator _newIndicator;
            // The indicator is created as a child of this panel and starts inactive, so setting
            // active to true in SetupIndicator is what first shows it.
            _newIndicator = new Indicator(Instantiate(_indicatorPrefab, transform).transform, _user);
            _cachedIndicators.Add(_newIndicator);
            return _newIndicator;
        }

        #endregion

        #region Inner class

        class Indicator : ZALRAZO.Core.Unity.Interfaces.IActivable
        {

            public Transform transformToTrack
            {
                get;
                private set;
            }

            private readonly Transform _transform;
            private readonly IUser _user;

            private readonly Image _image;
            private readonly Image _picto;
            /// <summary>
            /// Plane helper reused on every Move to project the target onto a plane that faces the
            /// reference forward vector.
            /// </summary>
            private readonly Utils.Plane _plane = new Utils.Plane();

            /// <summary>
            /// A 0.2-unit cube around the target, recentred on each Move and tested against the
            /// frustum to decide visibility.
            /// </summary>
            private Bounds _currentObjectBounds;

            public string name
            {
                get
                {
                    return _transform.name;
                }

                set
                {
                    _transform.name = value;
                }
            }

            private bool _active;
            public bool active
            {
                get
                {
                    return _active;
                }

                set
                {
                    // SetVisibleState runs only on a real change, so repeated assignments of the
                    // same value cost nothing.
                    if (_active != value)
                    {
                        _active = value;
                        SetVisibleState(value);
                    }
                }
            }

            public Indicator(Transform transform, IUser user)
            {
                _user = user;
                _transform = transform;

                _image = _transform.GetChild(0).GetComponent<Image>();
                // Random.Range with ints excludes the upper bound, so the arrow image sits between
                // 312 and 351 units up. This offset differs per indicator.
                _image.transform.localPosition = (332 + Random.Range(-20, 20)) * Vector3.up;
                _picto = _image.transform.GetChild(0).GetComponent<Image>();
            }

            internal void UpdateData(Transform transformToTrack, Color color, Sprite picto = null)
            {
                this.transformToTrack = transformToTrack;
                _image.color = color;
                _picto.sprite = picto;
                _picto.color = color;
                // This shows the pictogram only if a sprite was given; SetVisibleState can
                // override it later.
                _picto.gameObject.SetActive(picto != null);

                _currentObjectBounds = new Bounds(transformToTrack.position, Vector3.one * 0.2f);
            }

            private void SetVisibleState(bool state)
            {
                _image.gameObject.SetActive(state);
                // The pictogram is shown only while the indicator is visible and has a sprite.
                _picto.gameObject.SetActive(state && _picto.sprite != null);
            }

            internal void Move(Vector3 referenceForward, Plane[] frustrumPlanes)
            {
                // If the tracked object is gone, the indicator deactivates itself instead of
                // pointing at a stale position.
                if (transformToTrack.IsComponentDestroyed())
                {
                    active = false;
                    return;
                }

                if (active)
                {
                    // For Attendee users the direction is measured from the head and converted
                    // into head-local space. Other users measure it from the panel's parent in
                    // world space.
                    if (_user.userType == UserType.Attendee)
                    {
                        _plane.planeNormal = referenceForward;
                        _plane.planePoint = _user.head.transform.position;

                        Vector3 _newPosition = _plane.ProjectPointOnPlane(transformToTrack.position);
                        Vector3 _direction;
                        _currentObjectBounds.center = transformToTrack.position;

                        // If the target's bounds intersect the frustum, it is in view and the
                        // arrow is hidden. Otherwise the arrow is shown and rotated.
                        bool _isOutsideStare = !GeometryUtility.TestPlanesAABB(frustrumPlanes, _currentObjectBounds);
                        SetVisibleState(_isOutsideStare);

                        if (_isOutsideStare)
                        {
                            // For example, a target directly to the right of the head gives a
                            // local direction of (1,0,0). LookRotation(forward, that direction)
                            // then rolls the arrow so its up axis points right.
                            _direction = _user.head.transform.InverseTransformPoint(_newPosition).normalized;
                            _transform.rotation = Quaternion.LookRotation(Vector3.forward, _direction);
                            _picto.transform.rotation = Quaternion.LookRotation(Vector3.forward, _direction);
                        }
                    }
                    else
                    {
                        _plane.planeNormal = referenceForward;
                        _plane.planePoint = _transform.parent.position;

                        // The projected point minus the parent position gives the in-plane offset
                        // from the panel toward the target.
                        Vector3 _projectedDirection = _plane.ProjectPointOnPlane(transformToTrack.position) - _transform.parent.position;
                        _currentObjectBounds.center = transformToTrack.position;

                        bool _isOutsideStare = !GeometryUtility.TestPlanesAABB(frustrumPlanes, _currentObjectBounds);
                        SetVisibleState(_isOutsideStare);

                        if (_isOutsideStare)
                        {
                            _projectedDirection.Normalize();
                            _transform.rotation = Quaternion.LookRotation(referenceForward, _projectedDirection);
                            // Unlike the arrow, the pictogram keeps world up so it stays upright
                            // while the arrow rolls.
                            _picto.transform.rotation = Quaternion.LookRotation(referenceForward, Vector3.up);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
