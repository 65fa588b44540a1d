using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// The user's VR tools (LauncherOptionsSettings.vrTools). Once per run, the tools linked to the targets of the
    /// installed applications that are not running yet are started, at once when autoStartVRTools is set, else
    /// after the user picks them here.
    /// </summary>
    public class VRToolsPopup : PopupBase
    {
        [SerializeField, Required] Transform _togglesContainer;
        [SerializeField, Required] Toggle _togglePrefab;
        [SerializeField, Required] Button _startButton;

        private readonly Dictionary<Toggle, LauncherVRToolsData> _toggles = new Dictionary<Toggle, LauncherVRToolsData>();

        public bool shownOnce { get; private set; }
        public LauncherVRToolsData[] availableTools { get; private set; }

        protected override IEnumerator InternalInit()
        {
            // Null results from parsing are dropped, so the filters below read linkedTargets
            // without null checks.
            availableTools = LauncherVRToolsData.ParseMultiple(LauncherOptionsSettings.vrTools).Where(t => t != null).ToArray();
            _startButton.onClick.AddListener(OnClickStart);
            yield break;
        }

        public void AddVRToolData()
        {
            availableTools = availableTools.Append(new LauncherVRToolsData() { name = string.Empty, path = string.Empty, linkedTargets = Target.Unknown }).ToArray();
        }

        public bool RemoveVRToolData(LauncherVRToolsData tool)
        {
            int count = availableTools.Length;
            // Removal is by reference and drops every occurrence. The result is false when the
            // tool was not in the array.
            availableTools = availableTools.Where(t => t != tool).ToArray();
            return availableTools.Length != count;
        }

        public void ApplySettings()
        {
            // Add and remove only change the in-memory array; nothing is persisted until this
            // runs.
            LauncherOptionsSettings.vrTools = LauncherVRToolsData.MultipleToolsToSingleString(availableTools);
        }

        internal void TryShow(Target[] targets)
        {
            // Set before filtering, so a call that finds nothing to start still counts as shown.
            shownOnce = true;
            // A tool qualifies when its linkedTargets flags share at least one bit with any
            // requested target and no process named after its executable (file name without
            // extension) is running. An empty targets array selects nothing.
            var tools = availableTools.Where(t => targets.Any(x => (t.linkedTargets & x) != 0) && !LauncherStatic.IsProcessOpen(Path.GetFileNameWithoutExtension(t.path))).ToList();
            if (tools.Count == 0)
            {
                return;
            }

            if (LauncherOptionsSettings.autoStartVRTools)
            {
                tools.ForEach(StartTool);
                return;
            }

            // Toggles from an earlier call are destroyed, so the list holds only the tools found
            // now.
            foreach (var toggle in _toggles.Keys)
            {
                Destroy(toggle.gameObject);
            }

            _toggles.Clear();
            foreach (var tool in tools)
            {
                Toggle toggle = Instantiate(_togglePrefab, _togglesContainer);
                // Every found tool starts checked; OnClickStart starts only those still checked.
                toggle.isOn = true;
                var label = toggle.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
                if (label != null)
                {
                    label.text = tool.name;
                }

                _toggles.Add(toggle, tool);
            }

            Show();
        }

        private void OnClickStart()
        {
            foreach (var kvp in _toggles.Where(k => k.Key.isOn))
            {
                StartTool(kvp.Value);
            }

            Hide(true);
        }

        private static void StartTool(LauncherVRToolsData tool)
        {
            try
            {
                // The working directory is the executable's folder. Exceptions are logged per
                // tool, so one failing start does not stop the others.
                Process.Start(new ProcessStartInfo(tool.path) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(tool.path) });
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}
