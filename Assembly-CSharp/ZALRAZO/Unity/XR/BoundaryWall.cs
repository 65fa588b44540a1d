using ZALRAZO.Core.Unity.Validator;
using DG.Tweening;
using System.Collections;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// <para>A boundary wall is an object that contain a IUserWall interface implementation.</para>
    /// <para>When the active user or the collaborative user is inside the detection area, the boundary fades in and out once.</para>
    /// <para></para>
    /// <para>This class implements IAsyncinit, it's useful in the spawn of the instances way.</para>
    /// <para>The initialization of the instance will wait until <see cref="NotifyManager"/> Awake method has been done. It happen because of the ZALRAZO.Unity.AsyncInitializerManager.</para>
    /// </summary>
    [AddComponentMenu("ZALRAZO/Environment/BoundaryWall [IUserWall]")]
    public class BoundaryWall : MonoBehaviour, IUserWall, IGameObject, IActivable, ISequence, IAsyncInitable
    {
        public bool visible { get; set; }
        /// <summary>
        /// Only hidden lets Update start a new flash; shown blocks it until the sequence completes.
        /// </summary>
        private enum State
        {
            shown,
            hidden,
        }

        /// <summary>
        /// <para>Get or set the friction modifier.</para>
        /// </summary>
        public float friction { get { return _friction; } set { _friction = value; } }
        [SerializeField]
        [Range(0,10)]
        private float _friction = 1f;

        [SerializeField]
        [Required]
        private Transform _boundary;

        /// <summary>
        /// <para>Dectects if the collider of the component is active. The default value is true.</para>
        /// <para>Set the desired state. The collider of the object is enabled or disabled with it.</para>
        /// </summary>
        public bool active
        {
            get
            {
                return _active;
            }

            set
            {
                if (_active != value)
                {
                    _active = value;
                    // The collider is looked up on first use because this setter can run before
                    // AsyncInit caches it.
                    if (_collider == null)
                        _collider = GetComponent<Collider>();
                    if (_collider != null)
                        _collider.enabled = value;
                }
            }
        }
        private Collider _collider;

        [SerializeField]
        private bool _active = true;
        private State _currentState = State.hidden;
        private Material _boundaryMaterial;
        private Sequence _currentSequence;

        [SerializeField]
        private CubicArea _detectionArea;
        /// <summary> When any user enter in this area the boundary will show iself.</summary>
        public CubicArea detectionArea { get { return _detectionArea; } }

        private IUser _activeUser;
        private IUser _collaborativeUser;

        #region Awake
        /// <summary>
        /// <para>ZALRAZO.Unity.AsyncInitializerManager.Register this initializer.</para>
        /// </summary>
        public void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }
        #endregion

        #region AsyncInit
        public string asyncInitFamily
        {
            get
            {
                // Family name used by AsyncInitializerManager to group this initializer with the
                // others of the same family.
                return "103_GENERAL_BEHAVIOURS";
            }
        }

        public bool asyncInitDone { get; private set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        /// <summary>
        /// Is invocke by the AsyncInitializerManager, the manager is waiting for the initialization of this object.
        /// Ensure that the initialization is done.
        /// <para>If <see cref="NotifyManager"/> has not been initialized, the object register the OnMessage to manage the user asignment after initialization,</para>
        /// <para>if <see cref="NotifyManager"/> has been initialized, the properties of <see cref="_collaborativeUser"/> and <see cref="_activeUser"/> will be assigned immediately.</para>
        /// </summary>
        /// <returns></returns>
        public IEnumerator AsyncInit()
        {
            // Waits one frame before touching NotifyManager and the boundary renderer.
            yield return null;
            if (_boundary != null)
            {
                // Users not yet assigned are filled in later through "user_change" messages.
                if (NotifyManager.isActiveUserAssigned == false)
                    NotifyManager.instance.OnMessage += OnMessage;
                else
                {
                    _collaborativeUser = NotifyManager.instance.collaborativeUser;
                    _activeUser = NotifyManager.instance.activeUser;
                }
                // Reading .material creates a copy for this renderer, so fading affects only this
                // wall. A missing MeshRenderer throws here, and asyncInitDone is then never set.
                _boundaryMaterial = _boundary.GetComponent<MeshRenderer>().material;
                // Starts fully transparent so the wall is invisible until a user comes near.
                _boundaryMaterial.color = _boundaryMaterial.color.Alpha(0f);
            }

            _collider = GetComponent<Collider>();
            // The collider is switched off after initialisation; Update shows nothing until
            // something sets active back to true.
            active = false;

            asyncInitDone = true;
        }
        #endregion

        #region Messages
        /// <summary>
        /// Users are sorted by type: a CollaborativeUser fills the collaborative slot, and any
        /// other IUser becomes the active user.
        /// </summary>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch(message)
            {
                case "user_change":
                    if (sender is IUser)
                    {
                        IUser user = sender as IUser;
                        if (sender is CollaborativeUser)
                        {
                            _collaborativeUser = user;
                        }
                        else
                        {
                            _activeUser = user;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region MonoBehaviour

        private void Update()
        {
            // Show the boundary if any user is inside the "detectionArea" and the boundary is not already shown.
            if (active && _currentState == State.hidden)
            {
                if ((IGameObjectHelper.IsDestroyed(_activeUser) == false && _detectionArea.isInside(_activeUser.footPosition)) || (_collaborativeUser != null && _detectionArea.isInside(_collaborativeUser.footPosition)))
                {
                    Show();
                }
            }
        }

        #endregion

        /// <summary>
        /// <para>Method invocked when a user is collision with this boundary.</para>
        /// </summary>
        /// <param name="user">The user who collision.</param>
        /// <param name="hit">Collision information, it's not used in this case.</param>
        /// <returns> Implicitly returns true.</returns>
        public bool OnCollision(IUser user, RaycastHit hit)
        {
            return true;
        }
        
        /// <summary>
        /// One flash lasts 1.5 s: 0.5 s fade in, 0.25 s hold, 0.5 s fade out and 0.25 s pause
        /// before the wall can flash again.
        /// </summary>
        private void Show()
        {
            // Kill also clears _currentSequence, so only one flash runs at a time.
            Kill();
            Sequence sequence = DOTween.Sequence();
            // Set before the tweens run so Update does not start a second flash on the next frame.
            _currentState = State.shown;
            sequence.Append(_boundaryMaterial.DOFade(1f, 0.5f));
            sequence.AppendInterval(0.25f);
            sequence.Append(_boundaryMaterial.DOFade(0f, 0.5f));
            sequence.AppendInterval(0.25f);
            sequence.OnComplete(() => 
            { 
                _currentState = State.hidden; 
                _currentSequence = null; 
            });
            // Clears the reference when the sequence is killed from outside, for example by
            // DOTween itself, so Kill and Complete never touch a dead sequence.
            sequence.OnKill(() => 
            {
                _currentSequence = null;
            });
            _currentSequence = sequence;
        }

        /// <summary>
        /// Killing without completing leaves _currentState at shown, so the wall does not flash
        /// again until Show runs once more.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if(_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
            }
        }

        /// <summary>
        /// With callbacks, OnComplete resets the state to hidden; passing false leaves it shown and
        /// Update will not flash again.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if(_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
                _currentSequence = null;
            }
        }

        #region IGameObject implements

        Transform IGameObject.transform
        {
            get
            {
                return transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        #endregion
    }
}
