using ZALRAZO.Core.Unity;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// Idea is that once this pass-through is activated the most recently touched "teleport zone" will be disabled and anything triggered will be passed through.
    /// 
    /// Main use case would be to trigger a later teleport without messing with physics bodies.
    /// </summary>
    [ZALRAZOCustomEditor]
    [ColliderCheck]
    public class TeleporterPassThrough : CoreMonoBehaviour, ITeleporterPassThrough {
        public bool passThroughActive {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// active is an alias for passThroughActive, so disabling the component through active
        /// turns off the pass-through too.
        /// </summary>
        public override bool active {
            get { return passThroughActive; }
            set { passThroughActive = value; }
        }

    }
}
