/*
 * Runs the XR part of an asynchronous scene load on top of AsyncSceneLoaderBase. Awake prepares
 * the optional loading screen. SetupUsersReferences locks the active user's navigation, moves the
 * user's parent to the start slot, saves and switches off the collaborative navigation filters,
 * and parents the loading screen to the XR view. FinalizeSceneLoading relies on the references
 * stored there: with a loading screen it moves the user to a spawn and destroys the loading
 * objects, in both branches it passes the saved filter flags to CollaborativeCameraPos, and it
 * unlocks navigation unless an ActivityManager exists. UpdateLoadingTexts writes progress text to
 * the XR and world labels.
 */
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Unity.XR
{
    public abstract class AsyncSceneLoader : AsyncSceneLoaderBase
    {
        /// <summary>
        /// Set by SetupUsersReferences and read in FinalizeSceneLoading, which is the only place
        /// that releases the navigation lock taken on it.
        /// </summary>
        protected IUser _activeUser;
        /// <summary>
        /// Holds the collaborative user only when the argument passed to SetupUsersReferences is a
        /// CollaborativeUser, because the as-cast leaves it null otherwise.
        /// </summary>
        protected CollaborativeUser _collaborativeUser;

        [SerializeField]
        [Optional]
        private LoadingScreen _loadingScreen;
        public LoadingScreen loadingScreen { get { return _loadingScreen; } }

        [SerializeField]
        [Optional]
        private GameObject _loadingAnimation;

        /// <summary>
        /// Canvas returned by LoadingScreen.ParentToXR and its stretch component. They are cached
        /// so UpdateLoadingScreenSize can restack and resize the canvas and FinalizeSceneLoading
        /// can destroy it.
        /// </summary>
        private RectTransform _parentToXRLoadingScreen;
        private IUIStretch _parentToXRLoadingScreenStretch;
        /// <summary>
        /// Filter states of the collaborative navigation, saved before the filters are switched off
        /// so the same values can be passed back in FinalizeSceneLoading.
        /// </summary>
        private bool _collabFilterPos;
        private bool _collabFilterRot;

        [SerializeField]
        [Required]
        private Transform _slotStart;
        /// <summary>
        /// Fallback pose used in FinalizeSceneLoading when no gender spawn is found; its GameObject
        /// is destroyed after that single use.
        /// </summary>
        [SerializeField]
        private Transform _slotStartGhost;

        protected override void Awake()
        {
            base.Awake();

            InitLoadingScreens();
        }

        public void InitLoadingScreens()
        {
            if (_loadingAnimation != null)
            {
                loadingScreen.loadingImagePrefab = _loadingAnimation;
            }

            if (!_loadingScreen.IsDestroyed())
            {
                _loadingScreen.Init();
            }
        }

        public void SetupUsersReferences(IUser activeUser, IUser collaborativeUser)
        {
            _activeUser = activeUser;
            if (!_activeUser.IsDestroyed())
            {
                _activeUser.activeNavigation.locked = true;
                // The parent is moved rather than the user transform itself, so the user's local
                // offset inside it is kept.
                _activeUser.transform.parent.SetPositionAndRotation(_slotStart.position, _slotStart.rotation);
                Destroy(_slotStart.gameObject);
            }

            _collaborativeUser = collaborativeUser as CollaborativeUser;
            if (!_collaborativeUser.IsDestroyed())
            {
                CollaborativeNavigation cNav = _collaborativeUser.activeNavigation as CollaborativeNavigation;
                _collabFilterPos = cNav.positionFilter.active;
                _collabFilterRot = cNav.rotationFilter.active;
                cNav.positionFilter.active = false;
                cNav.rotationFilter.active = false;
            }

            // This runs even when the users are destroyed, but only when a loading screen is
            // assigned.
            if (!loadingScreen.IsDestroyed())
            {
                _parentToXRLoadingScreen = loadingScreen.ParentToXR(activeUser, GetCanvasParentMethod());
                _parentToXRLoadingScreenStretch = _parentToXRLoadingScreen.GetComponent<IUIStretch>();
            }
        }

        protected override void FinalizeSceneLoading()
        {
            if (loadingScreen != null)
            {
                UserManifest.Data userManifest = null;

                if (!_activeUser.IsDestroyed())
                {
                    userManifest = (_activeUser as UserBase).manifestData;
                    UserGenderSpawn userGenderSpawn = null;

                    if (userManifest != null)
                    {
                        userGenderSpawn = UserGenderSpawn.GetGenderSpawn(userManifest.gender);
                    }

                    if (userGenderSpawn != null)
                    {
                        // A spawn for the manifest's gender wins over the ghost slot, and with
                        // neither the user stays at the start-slot pose. Both paths send the same
                        // two messages after moving the user's parent.
                        _activeUser.transform.parent.SetPositionAndRotation(userGenderSpawn.transform.position,userGenderSpawn.transform.rotation);
                        NotifyManager.SendMessage(this, Message.REQUEST_MOVE_ACTIVITY_LAUNCHER);
                        NotifyManager.SendMessage(this, Message.USER_GENDER_CHANGED);
                    }
                    else if (_slotStartGhost != null)
                    {
                        _activeUser.transform.parent.SetPositionAndRotation(_slotStartGhost.position, _slotStartGhost.rotation);
                        NotifyManager.SendMessage(this, Message.REQUEST_MOVE_ACTIVITY_LAUNCHER);
                        NotifyManager.SendMessage(this, Message.USER_GENDER_CHANGED);
                        Destroy(_slotStartGhost.gameObject);
                    }
                }

                if (!loadingScreen.IsDestroyed())
                {
                    Destroy(loadingScreen.gameObject);
                }

                if (!_parentToXRLoadingScreen.IsComponentDestroyed())
                {
                    Destroy(_parentToXRLoadingScreen.gameObject);
                }

                if (!_collaborativeUser.IsDestroyed())
                {
                    _collaborativeUser.CollaborativeCameraPos(_collabFilterPos, _collabFilterRot);
                }
            }
            else
            {
                // Without a loading screen, only the collaborative camera filters are restored;
                // the user is not moved to any spawn.
                if (!_collaborativeUser.IsDestroyed())
                {
                    _collaborativeUser.CollaborativeCameraPos(_collabFilterPos, _collabFilterRot);
                }
            }

            if (!_activeUser.IsDestroyed())
            {
                // Don't unlock active user navigation is an activity doesn't require lock, if not
                // all presets from ActivityManager won't be able to move
                ReplayableBase[] array = FindObjectsOfType<ReplayableBase>();
                bool foundAtm = false;
                for (int i = 0; i < array.Length; i++)
                {
                    // Matched by the runtime type's simple name, so a type with any other name,
                    // even a subclass, does not keep navigation locked.
                    if (array[i] != null && array[i].GetType().Name == "ActivityManager")
                    {
                        foundAtm = true;
                        break;
                    }
                }

                if (!foundAtm)
                {
                    _activeUser.activeNavigation.locked = false;
                }
            }
        }

        public override void UpdateLoadingTexts(string newText)
        {
            if (loadingScreen.IsDestroyed())
            {
                return;
            }

            if (!loadingScreen.XR_loadingText.IsDestroyed())
            {
                UpdateLoadingScreenSize();

                // Example: newText "Loading assets" becomes "Loading assets..." on both labels.
                loadingScreen.XR_loadingText.text = string.Format("{0}...", newText);
            }

            if (!loadingScreen.WORLD_loadingText.IsDestroyed())
            {
                loadingScreen.WORLD_loadingText.text = string.Format("{0}...", newText);
            }
        }

        public override void UpdateLoadingScreenSize()
        {
            if (!_parentToXRLoadingScreen.IsComponentDestroyed())
            {
                // As last sibling it draws after, and so above, the other children of its parent
                // before being stretched again.
                _parentToXRLoadingScreen.SetAsLastSibling();
                _parentToXRLoadingScreenStretch.Stretch();
            }
        }
    }
}
