/*
 * Keeps a static registry of settings components: Awake registers each one and deactivates its
 * GameObject the first time it is added, and OnDestroy removes it. Subclasses supply the
 * OnClickReset action.
 */
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using static ZALRAZO.Core.Unity.PlayMode;

namespace ZALRAZO.Unity.UI
{
    [ZALRAZOCustomEditor]
    public abstract class UISettings : SimpleAsyncInitable
    {
        public static List<UISettings> instances = new List<UISettings>();
        public bool loading { get; protected set; }
        
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        public abstract void OnClickReset();

        private static void AddToInstances(UISettings settings)
        {
            // In the editor, prefab assets are skipped, while in builds every instance registers;
            // duplicates are ignored, so SetActive(false) runs only on first registration.
            if (!settings.gameObject.IsPrefab() || !isEditor)
            {
                if (!instances.Contains(settings))
                {
                    instances.Add(settings);
                    settings.gameObject.SetActive(false);
                }
            }
        }

        public override void Awake()
        {
            base.Awake();
            AddToInstances(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            instances.Remove(this);
        }
    }
}
