using UnityEngine;

namespace ZALRAZO.Unity.XR.Stereo
{
    /// <summary>
    /// MultifacerConfigurator is a component that configures multiple display surface projections, such as CAVE-based setups. It has the set of pre-determined configs for multiple CAVE configurations and lets you
    /// configure custom display proportions, which are saved to the MultiFacer data file.
    /// </summary>
    [AddComponentMenu("ZALRAZO/XR/Stereo/MultiFacer (Configurator)")]
    public class MultifacerConfigurator : MonoBehaviour
    {

        public MultiFacer.Type type;
        public MultiFacer.CaveSettings custom;

        /// <summary>
        /// Custom settings are passed only for CaveCustom. For the other types, SaveType receives
        /// null and writes only the type.
        /// </summary>
        public void SaveSettings()
        {
            MultiFacer.CaveSettings customSettings = null;
            if (type == MultiFacer.Type.CaveCustom)
            {
                customSettings = custom;
            }
            MultiFacer.SaveType(type, customSettings);
        }

        private void OnValidate()
        {
            // Skipped while editing a prefab in prefab mode, so the prefab asset's own values are
            // left untouched.
            if (!EditorUtils.prefabStageActive)
            {
                if (this.custom != null) {
                    // Only negative counts are reset to 1, so 0 passes through.
                    if (this.custom.displayCount < 0)
                    {
                        this.custom.displayCount = 1;
                    }

                    // Keeps collaborativePosition within 0 to displayCount, where 0 means no
                    // collaborative screen.
                    if (this.custom.collaborativePosition > this.custom.displayCount)
                    {
                        this.custom.collaborativePosition = this.custom.displayCount;
                    }
                    else if (this.custom.collaborativePosition < 0)
                    {
                        this.custom.collaborativePosition = 0;
                    }
                }
            }
        }
    }
}
