/*
 * Loads and saves a JSON list of folder shortcuts. Load is a coroutine: it reads the file, checks
 * its version, and keeps only entries whose directory exists. For paths that hold a dotted numeric
 * host, it first pings that host and waits across frames for the callback. PingSuccess and
 * PingFailure share the _waitForPingResult flag with Load. Save writes the current elements back
 * to the file that Load remembered, unless another file is given.
 */
namespace ZALRAZO.Unity.XR.UI.FileBrowser
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text.RegularExpressions;
	using ZALRAZO.Utils.Network;
	using UnityEngine;
    using ZALRAZO.Utils.IO;
    using ZALRAZO.Utils.JSON;

    [Serializable]
	class CustomBrowserPathsFile
	{
		/// <summary>
		/// Load accepts only versions from 1 to this value, and Save always stamps this value.
		/// </summary>
		private const int JSON_VERSION = 1;
		/// <summary>
		/// Matches four word-bounded groups of one to three digits anywhere in a path. It does not
		/// check that each group is at most 255.
		/// </summary>
		internal const String __IP_REGEX = "\\b\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\b";


		// NOTE Not saved, but for runtime use.
		[NonSerialized]
		public List<GameObject> uiElements = new List<GameObject>();

		/// <summary>
		/// The only list that Load fills and Save writes.
		/// </summary>
		public List<CustomShortcutElement> elements = new List<CustomShortcutElement>();

		/// <summary>
		/// Neither Load nor Save in this class touches this list.
		/// </summary>
		public List<CustomShortcutElement> persistentShortcuts = new List<CustomShortcutElement>();

		string currentFile;
		/// <summary>
		/// Ping handshake: 1 means waiting, 2 means success, and 0 means failure or idle.
		/// </summary>
		int _waitForPingResult;

        /// <summary>
        /// Must be driven as a coroutine. It yields a frame before starting and one after each
        /// entry. Entries are appended to elements, which is cleared first, and the path is
        /// remembered for Save.
        /// </summary>
        public IEnumerator Load(String file)
		{
			yield return null;
			elements.Clear();
			currentFile = PathEx.Normalize(file);
			bool validPath = true;

			if (File.Exists(file))
			{
				JSONNode n = null;
				try
				{
					n = JSONNode.Parse(File.ReadAllText(file));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				if (n != null)
				{
					// A missing version reads as 0 and so falls outside the accepted range.
					int version = n["version"].GetInt(0);

					// Any version outside 1 to JSON_VERSION, lower or higher, reaches the error
					// branch below.
					if (version > 0 && version <= JSON_VERSION)
					{
						JSONNode elementsNode = n["elements"].AsArray;
						for (int i = 0, ilen = elementsNode.count; i < ilen; i++)
						{
							validPath = true;
							JSONNode element = elementsNode[i].AsObject;

							String path = element["path"];
							Match ip = Regex.Match(path, __IP_REGEX);

							if (ip.Success)
							{
								// NOTE Only issue here is that it is possible to load
								// InterLAN paths when there isn't a valid interlan to connect to. So
								// we add some code to check if we can contact the item first, and, if not
								// we don't add it on load.

								// start the test
								_waitForPingResult = 1;

								// Both callbacks move the flag off 1, which ends the WaitUntil
								// below. Only PingSuccess leaves it at 2.
								Network.PingRemote(ip.Value, new Action(PingSuccess), new Action(PingFailure));
								// wait until complete
								yield return new WaitUntil( () => _waitForPingResult != 1 );
								// set up response flags
								if (_waitForPingResult != 2)
								{
									validPath = false;
								}
								// zero out callback
								_waitForPingResult = 0;
							}
							// check to make sure the directory exists
							if (validPath)
							{
								// Even with a reachable host, an entry is dropped with a warning
								// if its directory is absent.
								if (Directory.Exists(path))
								{
									elements.Add(new CustomShortcutElement(element["name"],
																			path,
																			(CustomFolderAddType)element["type"].GetInt(0)));
								}
								else
								{
									Debug.LogWarningFormat(
										"Unable to load the shortcut named {0} at path {1}",
										element["name"].AsString,
										path);
								}
							}
							// Yields one frame per entry, whether kept or skipped.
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

		void PingSuccess()
		{
			_waitForPingResult = 2;
		}
		void PingFailure()
		{
			_waitForPingResult = 0;
		}

		/// <summary>
		/// With no argument it uses the path from the last Load. If that is still null or empty,
		/// nothing is written.
		/// </summary>
		public void Save(String file = null)
		{
			if (file == null)
			{
				file = currentFile;
			}
			if (!string.IsNullOrEmpty(file))
			{
				JSONNode root = new JSONClass();

				root["version"].AsInt = JSON_VERSION;
				JSONNode elementsNode = root["elements"].AsArray;
				for (int i = 0, ilen = elements.Count; i < ilen; i++)
				{
					JSONClass element = elementsNode["element"].AsObject;
					element["name"] = elements[i].name;
					// Paths are normalized both here and in the CustomShortcutElement constructor.
					element["path"] = PathEx.Normalize(elements[i].path);
					element["type"].AsInt = (int)elements[i].type;
				}

				File.WriteAllText(file, root.ToString(JSONFormat.PrettyPrint));
			}
		}

	}

	/// <summary>
	/// The setters are private, so after construction an element changes only by being replaced.
	/// The path is normalized on creation.
	/// </summary>
	[Serializable]
	struct CustomShortcutElement
	{
		public String name { get; private set; }
		public String path { get; private set; }
		public CustomFolderAddType type { get; private set; }

		public CustomShortcutElement(String name, String path, CustomFolderAddType type)
		{
			this.name = name;
			this.path = PathEx.Normalize(path);
			this.type = type;
		}
	}
}
