/*
 * Abstract base component for XR user navigation. It keeps the navigation type, the horizontal and
 * vertical input values, the lock state and one teleporter per hand. Init must run before
 * DoUpdate: after one frame it finds the IUser, builds the right and left teleporters from the
 * prefab pool, and subscribes to their activation events so the user's rays can be hidden while a
 * teleporter is active. Teleport callbacks from GetOnTeleported lock navigation for the length of
 * a teleport and tell the targeted object about each phase. Subclasses supply the speeds and how
 * settings are saved to and read from JSON.
 */
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.XR.Events;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Conditional = System.Diagnostics.ConditionalAttribute;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Subclasses provide the translate and rotate speeds and the settings read/write; shared
    /// teleporter handling lives here.
    /// </summary>
    public abstract class NavigationBase : MonoBehaviour, IUserNavigation
    {
        #region Properties

        [SerializeField]
        protected Navigation.Type _navigationType = Navigation.Type.Forward;
        public Navigation.Type navigationType { get { return _navigationType; } set { _navigationType = value; } }

        /// <summary>
        /// Vitesse de translation
        /// </summary>
        public abstract float translateSpeed { get; }
        /// <summary>
        /// Vitesse de rotation
        /// </summary>
        public abstract float rotateSpeed { get; }
        /// <summary>
        /// Durée de téléportation
        /// </summary>
        [Range(0.1f, 10f)]
        public float teleportDuration = 0.2f;

        protected float _horizontal = 0;
        public float horizontal { get { return _horizontal; } }
        protected float _vertical = 0;
        public float vertical { get { return _vertical; } }

        protected IUser _user = null;
        public IUser user { get { return _user; } }

        protected bool _locked = false;
        /// <summary>
        /// The setter acts only on a real change, and then clears both live teleporters. During a
        /// teleport the OnBegin phase sets it true and the OnEnd phase sets it false.
        /// </summary>
        public virtual bool locked
        {
            get { return _locked; }
            set
            {
                if (_locked != value)
                {
                    _locked = value;
                    if (!IGameObjectHelper.IsDestroyed(leftTeleporter))
                    {
                        leftTeleporter.Clear();
                    }
                    if (!IGameObjectHelper.IsDestroyed(rightTeleporter))
                    {
                        rightTeleporter.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// These stay null until Init runs, and stay null for good when the pool or prefab is
        /// missing. That is why callers check IsDestroyed before using them.
        /// </summary>
        [Header("Teleportation Navigation Settings")]
        private Teleporter _rightTeleporter = null;
        public ITeleporter rightTeleporter { get { return _rightTeleporter; } }
        protected bool rightTeleporterLocked = false;
        private Teleporter _leftTeleporter = null;
        public ITeleporter leftTeleporter { get { return _leftTeleporter; } }
        protected bool leftTeleporterLocked = false;
        public bool rotationAllowed = true;

        /// <summary>
        /// Each flag records whether that hand's ray was visible when its teleporter became active.
        /// Only then is the ray hidden, and later shown again.
        /// </summary>
        private bool _editRayVisibility_left = false;
        private bool _editRayVisibility_right = false;
        /// <summary>
        /// Set at OnBegin and kept through OnStart so every phase notifies the same target, even if
        /// the teleporter's target changes. It is cleared at OnEnd.
        /// </summary>
        private IUserTeleportation teleporterTarget = null;
        /// <summary>
        /// Display labels for each forward direction, one entry for each of the four values.
        /// </summary>
        public static Dictionary<Navigation.ForwardDirection, string> navigationTypeLabels { get; private set; } = new Dictionary<Navigation.ForwardDirection, string>()
        {
            {Navigation.ForwardDirection.Head , "Tête" },
            {Navigation.ForwardDirection.RightHand , "Main droite" },
            {Navigation.ForwardDirection.LeftHand , "Main gauche" },
            {Navigation.ForwardDirection.BothHands , "Deux mains" }
        };
        #endregion
        #region Initialization

        /// <summary>
        /// Waits one frame before anything else. _user must be set before CreateTeleporter, because
        /// creation parents each teleporter under that user's ray-direction transform.
        /// </summary>
        public virtual IEnumerator Init()
        {
            yield return null;
            _user = GetComponent<IUser>();
            _rightTeleporter = CreateTeleporter(Side.Right);
            if (!IGameObjectHelper.IsDestroyed(rightTeleporter))
                _rightTeleporter.OnActiveStateChange += TeleporterActiveStateChange;
            _leftTeleporter = CreateTeleporter(Side.Left);
            if (!IGameObjectHelper.IsDestroyed(leftTeleporter))
                _leftTeleporter.OnActiveStateChange += TeleporterActiveStateChange;
        }

        /// <summary>
        /// Returns null when there is no pool or no "Teleporter" prefab. Init then skips that
        /// side's event subscription.
        /// </summary>
        Teleporter CreateTeleporter(Side side)
        {
            Teleporter teleporter = null;
            if (Resources.pool)
            {
                GameObject prfbTeleporter = Pool<GameObject>.Get("Teleporter", typeof(PrefabPool));
                if (prfbTeleporter)
                {
                    // For a prefab named "Teleporter" on the right side this gives
                    // "Teleporter.Right".
                    string name = string.Format("{0}.{1}", prfbTeleporter.name, side.ToString());
                    teleporter = prfbTeleporter.InstantiateTo(_user.GetRayDirection(side).transform, name).GetComponent<Teleporter>();
                }
            }
            return teleporter;
        }
        /// <summary>
        /// Example: a left teleporter turns on while the left ray is visible, so the flag becomes
        /// true and the ray is hidden. When it turns off, the flag is still true and the ray is
        /// shown again. If the ray was already hidden at activation, neither edge changes it.
        /// Senders other than the two teleporters are ignored.
        /// </summary>
        void TeleporterActiveStateChange(object sender, bool activeState)
        {
            Side? side = null;
            if (sender == rightTeleporter)
                side = Side.Right;
            else if (sender == leftTeleporter)
                side = Side.Left;

            if (side.HasValue)
            {
                if (activeState)
                {
                    if (side.Value == Side.Left)
                        _editRayVisibility_left = user.GetRayVisible(side.Value);
                    else
                        _editRayVisibility_right = user.GetRayVisible(side.Value);
                }
                if (side.Value == Side.Left)
                {
                    if (_editRayVisibility_left)
                        user.SetRayVisible(side.Value, !activeState);
                }
                else
                {
                    if (_editRayVisibility_right)
                        user.SetRayVisible(side.Value, !activeState);
                }
            }
        }

        /// <summary>
        /// The delegate captures the given teleporter. Its target and targetPosition are read again
        /// at each phase, while the notified target is the one fixed at OnBegin.
        /// </summary>
        protected Teleport.OnTeleportDelegate GetOnTeleported(ITeleporter teleporter)
        {
            return new Teleport.OnTeleportDelegate((Teleport.State state) => {
                switch (state)
                {
                    case Teleport.State.OnBegin:
                        teleporterTarget = teleporter.target;
                        if (teleporterTarget != null)
                            teleporterTarget.ManageTeleportation(state, user, teleporter.targetPosition);
                        PlayTeleportationSound();
                        // Through the locked setter, this also clears both teleporters.
                        locked = true;
                        break;
                    case Teleport.State.OnStart:
                        // Both hands are turned off at OnStart, not just the one that triggered
                        // the teleport.
                        rightTeleporter.active = false;
                        leftTeleporter.active = false;
                        if (teleporterTarget != null)
                            teleporterTarget.ManageTeleportation(state, user, teleporter.targetPosition);
                        break;
                    case Teleport.State.OnEnd:
                        locked = false;
                        if (teleporterTarget != null)
                        {
                            teleporterTarget.ManageTeleportation(state, user, teleporter.targetPosition);
                            teleporterTarget = null;
                        }
                        break;
                }
            });
        }

        #endregion

        #region Utils

        /// <summary>
        /// Returns true when the list is empty, when every entry is destroyed, or when the first
        /// live target that allows it has an active pass-through or an ITeleporterAllowed that
        /// permits activation. Example: with one destroyed entry and one live target that has
        /// neither component, the result is false.
        /// </summary>
        protected bool DoesTeleporterCanBeActive(List<ITargetInteractive> activeTargets)
        {
            bool ret = false;
            if (activeTargets.Count == 0)
            {
                ret = true;
            }
            else
            {
                // Stays true only if no entry in the list is alive.
                bool tmp = true;
                for (int i = 0; i < activeTargets.Count; i++)
                {
                    if (!IGameObjectHelper.IsDestroyed(activeTargets[i]) && !IGameObjectHelper.IsComponentDestroyed(activeTargets[i].gameObject))
                    {
                        tmp = false;
                        ITeleporterPassThrough passThrough = activeTargets[i].gameObject.GetComponent<ITeleporterPassThrough>();
                        if (!IGameObjectHelper.IsDestroyed(passThrough) && passThrough.passThroughActive)
                        {
                            ret = true;
                            break;
                        }

                        ITeleporterAllowed allowed = activeTargets[i].gameObject.GetComponent<ITeleporterAllowed>();
                        if (!IGameObjectHelper.IsDestroyed(allowed) && allowed.canActivateTeleporterWhenTargeted)
                        {
                            ret = true;
                            break;
                        }

                    }
                }
                if (tmp) //if all activeTargets are destroyed
                    ret = true;
            }
            return ret;
        }

        #endregion

        #region Updates

        /// <summary>
        /// Unity does not call this on its own, unlike Update. The owner must call it each frame
        /// after Init for the teleporters to update.
        /// </summary>
        public virtual void DoUpdate()
        {
            if (!IGameObjectHelper.IsDestroyed(rightTeleporter))
                _rightTeleporter.DoUpdate();
            if (!IGameObjectHelper.IsDestroyed(leftTeleporter))
                _leftTeleporter.DoUpdate();
        }

        #endregion

        #region Triggers

        void PlayTeleportationSound()
        {
            // Plays the "tp" clip at this object's position on the SFX group. One argument is a
            // fresh random value between 0 and 3 on each call.
            AudioManager.GetOrCreateInstance().PlayOneShot("tp", transform.position, AudioManager.AudioGroup.SFX, .75f, UnityEngine.Random.Range(0f, 3f), 1f, 20f, true);
        }

        #endregion

        #region Settings save

        /// <summary>
        /// Subclasses write their navigation settings into the given settings and app JSON nodes.
        /// ReadSettings restores them from the same kind of nodes.
        /// </summary>
        public abstract void WriteSettings(ZALRAZO.Utils.JSON.JSONNode settingsNode, ZALRAZO.Utils.JSON.JSONNode appNode);
        public abstract void ReadSettings(ZALRAZO.Utils.JSON.JSONNode settingsNode, ZALRAZO.Utils.JSON.JSONNode appNode);

        #endregion

        #region Logs

        static ZALRAZO.Utils.Log.ILogger _logger;
        /// <summary>
        /// Resolved lazily on first access. If no ILogging implementation is registered, it stays
        /// null and the lookup runs again on the next access.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                    _logger = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>()?.Get("UnityLogger", "NAVIGATION");
                return _logger;
            }
        }
        /// <summary>
        /// Calls to these methods, with their argument evaluation, are dropped unless
        /// DEBUG_NAVIGATION is defined where they are called.
        /// </summary>
        [Conditional("DEBUG_NAVIGATION")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Conditional("DEBUG_NAVIGATION")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [Conditional("DEBUG_NAVIGATION")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion
    }
}
