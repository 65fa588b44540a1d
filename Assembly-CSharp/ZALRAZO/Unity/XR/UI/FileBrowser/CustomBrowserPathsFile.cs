/*
 * Loads and saves a versioned JSON list of folder shortcuts for a file browser. Load is a Unity
 * coroutine: it resets the list, parses the file and walks its entries one per frame. For an entry
 * whose path is an IP address, it pings the host and waits until a callback changes the shared
 * _waitForPingResult flag. Entries whose path exists as a directory become CustomShortcutElement
 * values. Save writes the elements back, defaulting to the file last given to Load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
    [Serializable]
    class CustomBrowserPathsFile
    {
        const int JSON_VERSION = 1;

	    private string currentFile;
	    /// <summary>
	    /// Ping state shared with the callbacks: 1 while waiting, 2 after success, and 0 when idle
	    /// or after failure.
	    /// </summary>
	    private int _waitForPingResult = 0;

        [NonSerialized]
	    public List<GameObject> uiElements = new List<GameObject>();
	    public List<CustomShortcutElement> elements = new List<CustomShortcutElement>();
	    public List<CustomShortcutElement> persistentShortcuts = new List<CustomShortcutElement>(); 

        public IEnumerator Load(string file)
        {
            // Yields one frame before any work, so the load starts on the next frame.
            yield return null;

            // Runs before the file checks, so a missing or unreadable file leaves an empty list.
            // currentFile is set either way, so a later Save targets this file.
            elements.Clear();
            currentFile = PathEx.Normalize(file);

	        if (File.Exists(file))
            {
                JSONNode node = null;
                try
                {
                    // A parse exception is logged and leaves node null, so the load ends without
                    // adding entries.
                    node = JSONNode.Parse(File.ReadAllText(file));
                }
                catch (Exception exc)
                {
                    Debug.LogException(exc);
                }

                if (node != null)
                {
                    int version = node["version"].GetInt();
                    // Only versions 1 up to JSON_VERSION are accepted. A version of 0 or below, or
                    // one above 1, gets the same "too low" error.
                    if (version <= JSON_VERSION && version > 0)
                    {
                        JSONNode arr = node["elements"].AsArray;
                        int len = arr.count;
                        for (int i = 0; i < len; i++)
                        {
                            bool validPath = true;
                            var cNode = arr[i].AsObject;
                            var path = (string)cNode["path"];
                            if (path.IsValidIPAddress())
                            {
                                _waitForPingResult = 1;
                                ZALRAZO.Core.Utils.Network.Network.PingRemote(path, PingSuccess, PingFailure);
                                // Both callbacks move the flag away from 1 and end the wait. Only
                                // success sets 2, so a failed ping marks the path invalid.
                                yield return new WaitUntil(() => _waitForPingResult != 1);
                                if (_waitForPingResult != 2)
                                {
                                    validPath = false;
                                }
                                _waitForPingResult = 0;
                            }

                            if (validPath)
                            {
                                // A path that answered the ping must still exist as a directory to
                                // be added.
                                if (Directory.Exists(path))
                                {
                                    elements.Add(new CustomShortcutElement(
                                        (string) cNode["name"],
                                        path,
                                        (CustomFolderAddType) cNode["type"].GetInt())
                                    );
                                }
                                else
                                {
                                    Debug.LogWarningFormat("Unable to load the shortcut named {0} at path {1}",
                                        cNode["name"].AsString, path);
                                }
                            }

                            // Yields once per entry, spreading a long list over several frames.
                            yield return null;
                        }
                    }
                    else
                    {
                        Debug.LogError("Shortcut json data version is too low");
                    }
                }
            }
            else
            {
                Debug.LogWarningFormat("Unable to load the shortcuts file {0}", currentFile);
            }
        }

	    private void PingSuccess()
	    {
		    _waitForPingResult = 2;
		}

	    private void PingFailure()
	    {
		    _waitForPingResult = 0;
		}

        public void Save(string file = null)
        {
            // A null argument falls back to the file last given to Load. An empty result, such as
            // when Load never ran, returns without writing.
            if (file == null)
                file = currentFile;

            if (String.IsNullOrEmpty(file))
                return;

            JSONNode node = new JSONClass();
            node["version"].AsInt = JSON_VERSION;
            var arr = node["elements"].AsArray;
            for (int i = 0; i < elements.Count; i++)
            {
                var cNode = arr["element"].AsObject;
                cNode["name"] = elements[i].name;
                cNode["path"] = PathEx.Normalize(elements[i].path);
                // The enum is stored as its integer, matching the cast back to CustomFolderAddType
                // in Load.
                cNode["type"].AsInt = (int) elements[i].type;
            }
            File.WriteAllText(file, node.ToString(JSONFormat.prettyPrint));
        }
    }

    /// <summary>
    /// Properties are settable only inside the struct. The constructor normalizes the path, so it
    /// matches the normalized form that Save writes.
    /// </summary>
    [Serializable]
    struct CustomShortcutElement
    {
        public string name { get; private set; }
        public string path { get; private set; }

        public CustomFolderAddType type { get; private set; }

        public CustomShortcutElement(string name, string path, CustomFolderAddType type)
	    {
            this.name = name;
            this.path = PathEx.Normalize(path);
            this.type = type;
	    }
    }
}
