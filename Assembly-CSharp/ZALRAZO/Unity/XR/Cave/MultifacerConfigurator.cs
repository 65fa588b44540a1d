/*
 * Stores a chosen layout type and custom settings on a component and writes them to the multifacer
 * file through MultiFacer.SaveType.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Cave
{
    public class MultifacerConfigurator : CoreMonoBehaviour
    {
        public MultiFacerType type;
        public MultiFacer.CaveSettings custom;

        public void SaveSettings()
        {
            // Custom settings are passed only for Custom, so other types save just version and
            // type.
            MultiFacer.CaveSettings settings = null;
            if (type == MultiFacerType.Custom)
            {
                settings = custom;
            }

            MultiFacer.SaveType(type, settings);
        }

        private void OnValidate()
        {
            // Clamps edits outside the prefab stage: a negative displayCount becomes 1 (0 stays
            // 0), and collaborativePosition is held within 0 to displayCount, so 7 with 5 displays
            // becomes 5.
            if (!ZALRAZO.Unity.EditorUtils.prefabStageActive && custom != null)
            {
                if (custom.displayCount < 0)
                {
                    custom.displayCount = 1;
                }

                if (custom.collaborativePosition > custom.displayCount)
                {
                    custom.collaborativePosition = custom.displayCount;
                }
                else if (custom.collaborativePosition < 0)
                {
                    custom.collaborativePosition = 0;
                }
            }
        }
    }
}
