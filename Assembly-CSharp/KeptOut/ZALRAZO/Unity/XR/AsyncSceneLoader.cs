/*
 * Shows and removes the loading screen around a scene load for an active user and a collaborative
 * user. SetupUsersReferences stores both users and locks the active user's navigation. It also
 * saves and switches off the collaborative camera filters and moves the XR part of the loading
 * screen under the user's UI screen or a canvas parent. FinalizeSceneLoading places the user at a
 * spawn pose, destroys the loading objects, restores the camera and saved filter flags, and
 * unlocks navigation unless an ActivityManager exists. SetupUsersReferences has to run first for
 * that state to exist.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using UnityEngine;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Unity.XR
{
    public abstract class AsyncSceneLoader : AsyncSceneLoaderBase
    {
        /// <summary>
        /// Optional; when null the setup stops before any reparenting, finalization only restores
        /// the collaborative camera, and text updates are ignored.
        /// </summary>
        [SerializeField] [Optional] private LoadingScreen _loadingScreen;
        public LoadingScreen loadingScreen => _loadingScreen;

        /// <summary>
        /// When set, it replaces the loading screen's image prefab in Awake, before the screen is
        /// initialised.
        /// </summary>
        [SerializeField] [Optional] private GameObject _loadingAnimation;
        
        /// <summary>
        /// Written by SetupUsersReferences and read again when loading finishes.
        /// </summary>
        protected IUser _activeUser;
        
        /// <summary>
        /// Null when the user passed to SetupUsersReferences is not a CollaborativeUser, because of
        /// the "as" cast.
        /// </summary>
        protected CollaborativeUser _collaborativeUser;

        /// <summary>
        /// First child of the loading screen's InteractiveCanvas; it can be moved out of the
        /// loading screen hierarchy, so it is destroyed on its own at the end.
        /// </summary>
        private GameObject _parentToXRLoadingScreen;

        /// <summary>
        /// Filter states captured before the load switches them off, written back in
        /// FinalizeSceneLoading.
        /// </summary>
        private bool _collabFilterPos;
        private bool _collabFilterRot;

        [SerializeField]
        [Required]
        private Transform _slotStart;
        /// <summary>
        /// Fallback spawn pose used when the user's manifest yields no gender spawn.
        /// </summary>
        [SerializeField]
        private Transform _slotStartGhost;

        protected override void Awake()
        {
            // Base setup runs first; the animation prefab is assigned before Init is called on the
            // screen.
            base.Awake();
            if (_loadingAnimation != null)
            {
                loadingScreen.loadingImagePrefab = _loadingAnimation;
            }
            if(_loadingScreen != null)
            {
                _loadingScreen.Init();
            }
        }

        /// <summary>
        /// Call before FinalizeSceneLoading, which relies on the users and filter flags stored
        /// here.
        /// </summary>
        public void SetupUsersReferences(IUser activeUser, IUser collaborativeUser)
        {
            _activeUser = activeUser;

            if(!(_activeUser as IGameObject).IsDestroyed())
            {
                // Locked for the duration of the load; FinalizeSceneLoading is the only place here
                // that can unlock it.
                _activeUser.activeNavigation.locked = true;
            }
            
            _collaborativeUser = collaborativeUser as CollaborativeUser;

            if (!(_collaborativeUser as IGameObject).IsDestroyed())
            {
                // Saved before disabling so the exact previous states, not simply true, come back
                // at the end.
                _collabFilterPos = _collaborativeUser.cameraPositionFilter.active;
                _collabFilterRot = _collaborativeUser.cameraRotationFilter.active;

                _collaborativeUser.cameraPositionFilter.active = false;
                _collaborativeUser.cameraRotationFilter.active = false;

                // Only an active user that is a ClassicUser is switched to collaborative view.
                if (_activeUser is ClassicUser)
                {
                    _activeUser.collaborativeView = true;
                }
            }
                
            /*
             _loadingScreen => <LoadingScreenRoot> => <XRLoadingScreen> => Canvas
             * We have the loadingScreen under our ClassicUser in the hierachy, but if we move the ClassicUser (I.E StartingSlot)
             * then we need to move the XRLoadingScreen as well
             */

            if (loadingScreen == null)
                return;

            // Passing true also finds the canvas while it is inactive.
            InteractiveCanvas interactiveCanvas = loadingScreen.GetComponentInChildren<InteractiveCanvas>(true);

            // XRLoadingScreen is the child of the 1st child of interactiveCanvas
            _parentToXRLoadingScreen = interactiveCanvas.transform.GetChild(0).gameObject;

            if (_parentToXRLoadingScreen != null)
            {
                if (!(_activeUser as IGameObject).IsDestroyed())
                {
                    // The UIScreen is searched under the active user's grandparent transform,
                    // including inactive children; when none is found the XR screen stays where it
                    // is.
                    UIScreen uiScreen = (_activeUser as IGameObject).transform.parent.parent.gameObject.GetComponentInChildren<UIScreen>(true);

                    if (uiScreen != null)
                    {
                        _parentToXRLoadingScreen.transform.SetParentResetLocals(uiScreen.transform);
                    }
                }
                else
                {
                    // Without a live active user, the base class's getCanvasParent delegate
                    // supplies the parent; a null delegate or a non-Transform result leaves the
                    // screen in place, and exceptions are only logged so the stretching below
                    // still runs.
                    try
                    {
                        Transform parent = (getCanvasParent?.Invoke()) as Transform;
                        if (parent != null)
                        {
                            _parentToXRLoadingScreen.transform.SetParentResetLocals(parent);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                // After reparenting, both hierarchies are stretched to fit their current parents.
                UIStretchToParent.PropagateToChildren(_parentToXRLoadingScreen.transform);
                UIStretchToParent.PropagateToChildren(loadingScreen.transform);
            }
        }

        /// <summary>
        /// Both branches restore the collaborative camera the same way; with a loading screen the
        /// user is first moved to a spawn pose and the screen objects are destroyed.
        /// </summary>
        protected override void FinalizeSceneLoading()
        {
            if (loadingScreen != null)
            {
                if (!(_activeUser as IGameObject).IsDestroyed())
                { 
                    // The gender spawn from the user's manifest data wins, then _slotStartGhost;
                    // with neither the user stays put. The user's parent transform is moved, not
                    // the user object itself.
                    UserManifest.Data data = (_activeUser as UserBase).manifestData;
                    ZALRAZO.Unity.UserGenderSpawn genderSpawn = null;

                    if (data != null)
                    {
                        genderSpawn = UserGenderSpawn.GetGenderSpawn(data.gender);
                    }

                    if (genderSpawn != null)
                    {
                        (_activeUser as IGameObject).transform.parent.SetPositionAndRotation(genderSpawn.transform.position, genderSpawn.transform.rotation);
                        // Sent only when the user was actually moved.
                        NotifyManager.SendMessage(this, "request_move_activity_launcher");
                    }
                    else if(_slotStartGhost != null)
                    {
                        (_activeUser as IGameObject).transform.parent.SetPositionAndRotation(_slotStartGhost.position, _slotStartGhost.rotation);
                        NotifyManager.SendMessage(this, "request_move_activity_launcher");
                    }  
                }

                // Destroyed separately because it may have been reparented out of the loading
                // screen.
                Destroy(loadingScreen.gameObject);
                Destroy(_parentToXRLoadingScreen);

                if (!(_collaborativeUser as IGameObject).IsDestroyed())
                { 
                    // The camera is repositioned and both filters reset before their saved active
                    // states are put back.
                    _collaborativeUser.CollaborativeCameraPos();
                    _collaborativeUser.cameraPositionFilter.Reset();
                    _collaborativeUser.cameraRotationFilter.Reset();

                    _collaborativeUser.cameraPositionFilter.active = _collabFilterPos;
                    _collaborativeUser.cameraRotationFilter.active = _collabFilterRot;
                }
            }
            else
            {
                if (!(_collaborativeUser as IGameObject).IsDestroyed())
                {
                    _collaborativeUser.CollaborativeCameraPos();
                    _collaborativeUser.cameraPositionFilter.Reset();
                    _collaborativeUser.cameraRotationFilter.Reset();

                    _collaborativeUser.cameraPositionFilter.active = _collabFilterPos;
                    _collaborativeUser.cameraRotationFilter.active = _collabFilterRot;
                }
            }

            // The current position becomes the last valid position, then navigation is unlocked
            // unless a matching ActivityManager is found.
            if (!(_activeUser as IGameObject).IsDestroyed())
            {
                (_activeUser as UserBase).translation.lastValidPosition = (_activeUser as IGameObject).transform.position;
                // Unlock navigation for users except if an ActivityManager requires the lock
                MonoBehaviour[] objects = FindObjectsOfType<MonoBehaviour>();
                bool check = false;

                for (int i = 0; i < objects.Length; i++)
                {
                    // Matches by exact runtime type name, so a subclass with another name is not
                    // counted; the first hit ends the search.
                    if (objects[i] is IAsyncInitable && objects[i].GetType().Name == "ActivityManager")
                    {
                        check = true;
                        break;
                    }
                }

                // With a match, navigation stays locked from SetupUsersReferences.
                if (!check)
                    _activeUser.activeNavigation.locked = false;
            }
        }

        /// <summary>
        /// Each label is checked on its own and gets "..." appended, so "Loading" is shown as
        /// "Loading...".
        /// </summary>
        public override void UpdateLoadingTexts(string newText)
        {
            if (loadingScreen == null)
                return;

            if(!loadingScreen.XR_loadingText.IsDestroyed())
            { 
                if (!_parentToXRLoadingScreen.IsComponentDestroyed())
                {
                    // Moving it to the last sibling makes it draw above its siblings on the
                    // canvas.
                    _parentToXRLoadingScreen.transform.SetAsLastSibling();
                }
                loadingScreen.XR_loadingText.text = newText + "...";
            }

            if (!loadingScreen.WORLD_loadingText.IsDestroyed())
            {
                loadingScreen.WORLD_loadingText.text = newText + "...";
            }
        }
    }
}
