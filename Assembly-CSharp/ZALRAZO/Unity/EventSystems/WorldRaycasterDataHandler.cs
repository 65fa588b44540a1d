using System.Collections.Generic;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.EventSystems
{
    /// <summary>
    /// Single scene-wide component that maps each user to its pair of world pointer ids and finds
    /// which hand controller pressed an object. Access goes through the static instance property so
    /// Start runs before any lookup.
    /// </summary>
    public class WorldRaycasterDataHandler : MonoBehaviour
    {
        #region Fields
        /// <summary> WorldRaycasterDataHandler instance </summary>
        private static WorldRaycasterDataHandler _instance;

        /// <summary> WorldInputModule component </summary>
        [SerializeField]
        [Required]
        private WorldInputModule _inputModule;

        /// <summary> "true" if the initialization is done otherwise "false" </summary>
        private bool _initDone;
        #endregion Fields

        /// <summary> property that returns the WorldRaycasterDataHandler instance </summary>
        public static WorldRaycasterDataHandler instance
        {
            get
            {
                if (_instance == null)
                {
                    // When no handler exists yet, one is created on a new GameObject, and Awake
                    // runs during construction and claims the singleton slot.
                    _instance = new GameObject("__DYNAMIC_WorldRaycasterDataHandler",
                        new System.Type [] { typeof(WorldRaycasterDataHandler) }).GetComponent<WorldRaycasterDataHandler>();
                    // Start is called by hand so that worldEventDatas is filled and the message
                    // subscription exists before the getter returns, instead of waiting for the
                    // next frame.
                    _instance.Start();

                    // Fetch existing user info
                    if (NotifyManager.isActiveUserAssigned)
                    {
                        IUser user = NotifyManager.instance.activeUser;
                        // Users assigned before the subscription would never raise a "user_change"
                        // message, so their ids are read here. Each id array holds the left
                        // pointer id first and the right one second.
                        _instance.worldInputIds.Add(user, new int[] { user.input.left.pointerId, user.input.right.pointerId});
                    }
                    if (NotifyManager.isCollaborativeUserAssigned)
                    {
                        IUser user = NotifyManager.instance.collaborativeUser;
                        _instance.worldInputIds.Add(user, new int[] { user.input.left.pointerId, user.input.right.pointerId});
                    }
                    // Remove event subscription
                    if (_instance.worldInputIds.Count == 2)
                    {
                        // With both users recorded there is nothing left to wait for, so the
                        // handler stops listening.
                        NotifyManager.instance.OnMessage -= _instance.OnMessage;
                    }
                }
                return _instance;
            }
        }

        /// <summary> property that returns the WorldInputModule component </summary>
        public WorldInputModule inputModule { get { return _inputModule; } }
        
        /// <summary> collection of WorldEventData objects </summary>
        public Dictionary<int, WorldEventData> worldEventDatas { get; private set; }
        
        #region UnityMethods
        /// <summary> Keeping the singleton behaviour </summary>
        private void Awake()
        {
            // A second handler removes only its own component, not its GameObject, and the first
            // instance stays the singleton.
            if(_instance != null && _instance != this)
            {
                Destroy(this);
                return;
            }
            _instance = this;
        }

        /// <summary> Initializing component </summary>
        public void Start()
        {
            // The instance getter may already have run Start, and Unity calls it again later, so
            // this guard keeps the subscription from being added twice.
            if (!_initDone)
            {
                // Retrieving the WorldInputModule
                if (_inputModule == null)
                {
                    // Falls back to a scene search when the serialized reference is empty. If no
                    // module is found, the next line throws.
                    _inputModule = FindObjectOfType<WorldInputModule>();
                }

                // Initialize WorldEventData
                worldEventDatas = _inputModule.GetWorldEventDatas();

                // Subscribing to the Active User update
                NotifyManager.instance.OnMessage += OnMessage;

                _initDone = true;
            }
        }
        #endregion UnityMethods

        #region Events
        /// <summary> event called for Active User changes </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="parameters"></param>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message != "user_change")
            {
                return;
            }

            // Only messages sent by a user object are handled. The sender's type decides whether
            // the active or the collaborative user is recorded.
            if (sender != null && sender is IUser)
            {
                IUser user = null;
                if (!(sender is CollaborativeUser))
                {
                    if (NotifyManager.isActiveUserAssigned)
                    {
                        user = NotifyManager.instance.activeUser;
                        // The indexer replaces the entry if this user is already a key, for example one
                        // recorded by the instance getter.
                        worldInputIds[user] = new int[] { user.input.left.pointerId, user.input.right.pointerId};
                    }
                }
                else
                {
                    if (NotifyManager.isCollaborativeUserAssigned)
                    {
                        user = NotifyManager.instance.collaborativeUser;
                        worldInputIds[user] = new int[] { user.input.left.pointerId, user.input.right.pointerId };
                    }
                }

                // Remove dynamic event subscription
                if (worldInputIds.Count == 2)
                {
                    NotifyManager.instance.OnMessage -= OnMessage;
                }
            }
        }
        #endregion Events

        #region Getters
        /// <summary> Retrieves the target user device </summary>
        /// <param name="selectedTransform"></param>
        /// <returns></returns>
        public IUserDevice GetUserDevice(Transform selectedTransform)
        {
            IUserDevice userDevice = null;
            
            // Returns the device of the first pointer whose press target is selectedTransform.
            // Returns null when no pointer is pressing it.
            foreach(var kvp in worldEventDatas)
            {
                if (kvp.Value.pointerPress != null && kvp.Value.pointerPress.transform == selectedTransform)
                {
                    // A pointer id that is not the right device's id is treated as the left
                    // device.
                    if(kvp.Value.activeUser.rightDevice.input.pointerId == kvp.Value.pointerId)
                    {
                        userDevice = kvp.Value.activeUser.rightDevice;
                        break;
                    }
                    else
                    {
                        userDevice = kvp.Value.activeUser.leftDevice;
                        break;
                    }
                }
            }
            return userDevice;
        }
        #endregion

        #region Dictionaries
        /// <summary> dictionary of world rays ids by world </summary>
        public Dictionary<IUser, int[]> worldInputIds { get; } = new Dictionary<IUser, int[]>();
        #endregion
    }
}
