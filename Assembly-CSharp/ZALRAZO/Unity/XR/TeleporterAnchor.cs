/*
 * A teleport destination anchor that accepts landings within a set distance of its position and
 * can show a halo while the user's teleporters are active. It registers with the async initializer
 * on Awake. AsyncInit waits one frame, creates a hidden halo under the anchor, subscribes to the
 * state changes of every Teleporter under the active user, and then marks itself done. OnDestroy
 * unregisters and removes those subscriptions when an active user is still assigned.
 */
using System.Collections;
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Environment/TeleporterAnchor [ITeleportationAnchorTarget]")]
    public class TeleporterAnchor : MonoBehaviour, ITeleportationAnchorTarget, IAsyncInitable
    {
        [SerializeField]
        private bool _active = true;

        [SerializeField]
        private float _maxDistance = 2.0f;

        [SerializeField]
        private bool _useHalo = true;

        [SerializeField]
        private FloorTypes _floorType;

        private Halo _halo;

        public float maxDistance
        {
            get { return _maxDistance; }
        }

        public bool active
        {
            get { return _active; }
            set { _active = value; }
        }

        public bool isWalkable
        {
            // Walkability follows the active flag directly.
            get { return active; }
        }

        public FloorTypes floorType
        {
            get { return _floorType; }
        }

        public string asyncInitFamily
        {
            get { return "005_XR_COMPONENTS"; }
        }

        public bool asyncInitDone { get; private set; }
        public event AsyncInitDoneEvent OnAsyncInitDone;

        public void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public IEnumerator AsyncInit()
        {
            // Yields once, so the halo and the subscriptions are set up no earlier than the next
            // frame.
            yield return null;
            if (_useHalo)
            {
                _halo = Halo.CreateHalo(transform.position, Color.cyan, 0.5f, 0.3f, 0.8f);
                // The halo starts hidden and is shown only when a teleporter reports an active
                // state.
                _halo.active = false;
                _halo.transform.SetParent(transform);
                // The true argument includes teleporters on inactive children, so teleporters
                // enabled later still drive the halo.
                var teleporters = NotifyManager.instance.activeUser.transform.GetComponentsInChildren<Teleporter>(true);
                foreach (var teleporter in teleporters)
                {
                    teleporter.OnActiveStateChange += OnTeleporterStateChanged;
                }
            }
            asyncInitDone = true;
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
            // Unsubscribing mirrors AsyncInit and only happens with a halo and an assigned active
            // user; the lookup again includes inactive children so the same teleporters are found.
            if (_useHalo && NotifyManager.isActiveUserAssigned)
            {
                var teleporters = NotifyManager.instance.activeUser.transform.GetComponentsInChildren<Teleporter>(true);
                foreach (var teleporter in teleporters)
                {
                    teleporter.OnActiveStateChange -= OnTeleporterStateChanged;
                }
            }
        }

        public virtual bool AllowTeleportation(IUser user, ref RaycastHit hit, float maximumSlopeAngle)
        {
            // With maxDistance 2, a hit 1.5 m from the anchor gives true and a hit 2.5 m away
            // gives false.
            var withinRange = Vector3.Distance(hit.point, transform.position) <= maxDistance;
            hit.normal = transform.up; // override the teleport surface normal with the anchor's up
            return withinRange;
        }

        public virtual void ManageTeleportation(Teleport.State state, IUser user, Vector3 position)
        {
        }

        private void OnTeleporterStateChanged(object sender, bool value)
        {
            // The latest report from any subscribed teleporter wins, so with two teleporters, one
            // turning off hides the halo even while the other is on.
            _halo.active = value;
        }
    }
}
