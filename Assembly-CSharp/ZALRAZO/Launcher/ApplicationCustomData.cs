/*
 * Turns the launcher's catalogue JSON into application entries and shared resource items, then
 * runs the slow follow-up work on them as Unity coroutines. FromJSON reads the result object and
 * builds each Entry through Entry.FromJSON. Entry.FromJSON keeps one highest release per target,
 * normalises references and builds tags. After parsing, LoadImages and LoadSecondaryImages fetch
 * pictures one item at a time. CheckLinks tests each release download URL and records the outcome
 * on the Release objects through UrlValidated. LoadDataFromManifest and SetupDownloadURLs add
 * per-target data from installed manifests to the entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZALRAZO.Core;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;
using static ZALRAZO.Unity.XR.Manifest;
using UnityEngine;
using Network = ZALRAZO.Core.Utils.Network.Network;

namespace ZALRAZO.Launcher {
	/// <summary>
	/// The application custom data read from the JSON content
	/// </summary>
	public class ApplicationCustomData {
		#region Public Members

		public const int __VERSION = 1;

		public int version { get; private set; }
		public List<Entry> applications { get; private set; }

		public List<ResourceItem> resources { get; private set; }

		#endregion

		#region Entry

		/// <summary>
		/// Catalogue application plus the data merged from its local manifests; latestVersions,
		/// tags, type and the image loaders are inherited.
		/// </summary>
		public class Entry : ApplicationEntryBase {
			public string applicationDescription { get; set; }
			public string applicationWebsite { get; set; }
			public bool needLicense { get; private set; }

			public string shopLink { get; set; }

			public List<string> resources { get; private set; }

			public Dictionary<Target, string> installedVersions { get; private set; }
			public bool wait { get; private set; }
			public Dictionary<Target, string> manifestFiles { get; private set; }

			public string executeBefore { get; private set; }
			public string executeAfter { get; private set; }

			public string applicationPath { get; private set; }
			public string applicationParams { get; private set; }
			public string mainWindowName { get; private set; }

			public int windowHeight { get; private set; }
			public int windowWidth { get; private set; }
			public int windowX { get; private set; }
			public int windowY { get; private set; }


			public string imagePath { get; private set; }

			/// <summary>
			/// Capacity 5 is only an initial size, and the dictionaries grow if more targets are
			/// added. type starts as Application and is overwritten by FromJSON or by a manifest.
			/// </summary>
			public Entry() {
				resources = new List<string>();
				reference = string.Empty;
				shopLink = string.Empty;
				type = Data.Type.Application;

				latestVersions = new Dictionary<Target, Release>(5);
				installedVersions = new Dictionary<Target, string>(5);
				manifestFiles = new Dictionary<Target, string>(5);
			}
			/// <summary>
			/// Merges one installed manifest for target. installedVersions and manifestFiles are
			/// inserted or replaced under that target only. wait, launch paths, window geometry,
			/// image and type are overwritten for the whole entry, so with several targets the last
			/// manifest loaded wins.
			/// </summary>
			public void LoadDataFromManifest(Data manifest, Target target) {
				wait = manifest.wait;

				if (installedVersions.ContainsKey(target)) installedVersions[target] = manifest.applicationVersion;
				else installedVersions.Add(target, manifest.applicationVersion);

				executeAfter = manifest.executeAfter;
				executeBefore = manifest.executeBefore;

				if (manifestFiles.ContainsKey(target)) manifestFiles[target] = manifest.manifestFile;
				else manifestFiles.Add(target, manifest.manifestFile);

				type = manifest.type;
				applicationPath = manifest.applicationPath;
				applicationParams = manifest.applicationParams;
				mainWindowName = manifest.mainWindowName;
				windowHeight = manifest.windowHeight;
				windowWidth = manifest.windowWidth;
				windowX = manifest.windowX;
				windowY = manifest.windowY;
				imagePath = manifest.imagePath;
			}
			/// <summary>
			/// Ensures a release exists for target, adding a placeholder Release with a warning
			/// when the catalogue had none. The placeholder carries only versionToForce and the
			/// target. An existing release is left unchanged and versionToForce is then ignored.
			/// </summary>
			public void SetupDownloadURLs(Target target, string versionToForce) {
				if (!latestVersions.ContainsKey(target)) {
					Debug.LogWarningFormat("Unable to find a release for {0}", reference);

					latestVersions.Add(target, new Release());
					latestVersions[target].version = versionToForce;
					latestVersions[target].target = target;
				}
			}

			public static Entry FromJSON(JSONNode parent) {
				Entry entry = new Entry() {
					applicationID = parent["identifier"].AsInt,
					name = parent["productName"],
					applicationDescription = parent["productDescription"],
					applicationWebsite = parent["website"],
					type = (Data.Type)parent["type"].AsInt,
					isSoon = parent["isSoon"].AsBool,
					isFree = parent["isFree"].AsBool,
					reference = parent["name"].value,
					shopLink = parent["shopLink"],
					needLicense = parent["needLicense"].AsBool
				};
				entry.LoadImagesFromJSON(parent);

				// Runs before the bracket split below. A "false" productName first takes the raw
				// name value, e.g. "demo[Demo App]", and is then replaced by the bracket part
				// "Demo App".
				if (entry.name.ToLower() == "false") entry.name = entry.reference;// unreleased app
				if (entry.applicationDescription.ToLower() == "false") entry.applicationDescription = string.Empty;

				// if the key has a [] then it indicates a name
				Match match = Regex.Match(entry.reference, @"(?<ref>.*)\[(?<name>.*)\]");

				// Example: name "myapp[My App]" gives reference "myapp" and display name "My App".
				// Without brackets the whole value is only lower-cased and productName stays the
				// display name.
				if (match.Success) {
					entry.reference = match.Groups["ref"].Value.ToLower();
					entry.name = match.Groups["name"].Value;
				} else entry.reference = entry.reference.ToLower();

				JSONNode releases = parent["releases"].AsArray;
				bool hasOpenXRVersion = false;

				for (int releasesCount = 0; releasesCount < releases.count; releasesCount++) {
					Release release = Release.FromJSON(releases[releasesCount].AsObject);
					if (release.target == Target.OpenXR) {
						hasOpenXRVersion = true;
					}

					// take only the release with the biggest version for this target
					if (entry.latestVersions.ContainsKey(release.target)) {
						// Replaces the stored release only when CompareVersions returns -1 for
						// (stored, candidate). On any other result, the release seen first for
						// that target is kept.
						if (LauncherStatic.CompareVersions(entry.latestVersions[release.target].version, release.version) == -1)
							entry.latestVersions[release.target] = release;
					} else {
						entry.latestVersions.Add(release.target, release);
					}
				}

				// remove vive & rift versions if openxr is available
				if (hasOpenXRVersion) {
					entry.latestVersions.Remove(Target.Vive);
					entry.latestVersions.Remove(Target.Rift);
				}

				// get resources
				JSONNode resources = parent["resources"].AsArray;
				for (int resourceCount = 0; resourceCount < resources.count; resourceCount++) {
					// Unlike the entry reference, a resource name without brackets keeps its
					// original case.
					string ressource = resources[resourceCount].AsObject["name"];
					match = Regex.Match(ressource, @"(?<ref>.*)\[(?<name>.*)\]");
					if (match.Success) ressource = match.Groups["ref"].Value.ToLower();

					entry.resources.Add(ressource);
				}

				// add a tag for each "tags" in json
				JSONNode tags = parent["tags"].AsArray;
				// One slot more than the JSON tags, because the last slot always holds a secondary
				// tag made from the entry name, so an entry with no tags still has one.
				entry.tags = new Tag[tags.count + 1];
				for (int tagsCount = 0; tagsCount < tags.count; tagsCount++) {
					JSONClass parentTag = tags[tagsCount].AsObject;
					string tagString = parentTag["tag"].value.ToString();
					bool isSecondaryTag = parentTag["isSecondary"].AsBool;

					entry.tags[tagsCount] = new Tag(tagString, null, null, isSecondaryTag);

					// A tag "outil" in any case forces the type to Tool, overriding the type read
					// from JSON; no later tag sets it back.
					if (tagString.ToLower() == "outil")
						entry.type = Data.Type.Tool;
				}
				entry.tags[entry.tags.Length - 1] = new Tag(entry.name, null, null, true);

				return entry;
			}
		}

		#endregion

		public ApplicationCustomData() {
			applications = new List<Entry>();
			resources = new List<ResourceItem>();
		}
		#region JSON

		/// <summary>
		/// Expects the payload under result, with version, applications and resources. Both lists
		/// keep the JSON array order, which LoadImages follows when it reports progress.
		/// </summary>
		public static ApplicationCustomData FromJSON(JSONNode rootNode) {
			ApplicationCustomData instance = new ApplicationCustomData();

			JSONNode result = rootNode["result"].AsObject;

			instance.version = result["version"].AsInt;

			JSONNode jsonApplications = result["applications"].AsArray;
			for (int applicationCount = 0; applicationCount < jsonApplications.count; applicationCount++) {
				instance.applications.Add(Entry.FromJSON(jsonApplications[applicationCount].AsObject));
			}

			JSONNode jsonResources = result["resources"].AsArray;
			for (int resourceCount = 0; resourceCount < jsonResources.count; resourceCount++) {
				instance.resources.Add(ResourceItem.FromJSON(jsonResources[resourceCount].AsObject));
			}
			return instance;
		}
		// this can take a long time so the coroutine need to return at each image
		public IEnumerator LoadImages(StringEvent invokeStepEvent) {
			// Yields on each image load, so Unity resumes the coroutine after each picture.
			// Progress counts are 1-based: three applications report 1/3, 2/3 and 3/3, and
			// resources are then counted separately.
			System.DateTime before = System.DateTime.Now;

			invokeStepEvent.Invoke("Création du cache...Chargement des images");
			for (int applicationCount = 0; applicationCount < applications.Count; applicationCount++) {
				invokeStepEvent.Invoke($"Création du cache...Chargement des images des applications {applicationCount + 1}/{applications.Count}");
				yield return applications[applicationCount].LoadMainImage();
			}

			for (int resourceCount = 0; resourceCount < resources.Count; resourceCount++) {
				invokeStepEvent.Invoke($"Création du cache...Chargement des images des ressources {resourceCount + 1}/{resources.Count}");
				yield return resources[resourceCount].LoadMainImage();
			}

			System.DateTime after = System.DateTime.Now;

			// Wall-clock time from before the first load to after the last, including the frames
			// spent waiting between yields.
			UnityEngine.Debug.LogFormat("Main images loaded in {0} seconds", (after - before).TotalSeconds);
		}

		/// <summary>
		/// Same order as LoadImages, applications then resources, with one yield per item but no
		/// progress reports.
		/// </summary>
		internal IEnumerator LoadSecondaryImages() {
			for (int applicationCount = 0; applicationCount < applications.Count; applicationCount++) {
				yield return applications[applicationCount].LoadSecondaryImages();
			}

			for (int resourceCount = 0; resourceCount < resources.Count; resourceCount++) {
				yield return resources[resourceCount].LoadSecondaryImages();
			}
		}
		/// <summary>
		/// Each release with a download URL starts as unreachable and pending. It is tested only
		/// when the support server is reachable and loading checks are not skipped; otherwise it is
		/// marked done and unreachable at once. Releases without a URL are not touched.
		/// </summary>
		internal IEnumerator CheckLinks() {
			List<Network.URLData> linksToCheck = new List<Network.URLData>();

			for (int app = 0; app < applications.Count; app++) {
				foreach (var latestVersion in applications[app].latestVersions) {
					if (string.IsNullOrEmpty(latestVersion.Value.downloadURL) == false) {
						Release selectedRelease = latestVersion.Value;
						selectedRelease.downloadURLReachable = false;
						selectedRelease.downloadURLCheckPending = true;

						if (LauncherStatic.isZALRAZOSupportReachable && LauncherStatic.skipInternetCheckWhenLoading == false) {
							Network.URLData data = new Network.URLData(latestVersion.Value.downloadURL);
							// selectedRelease is declared inside the loop, so each callback
							// updates its own release.
							data.OnURLValidated += isReachable => UrlValidated(selectedRelease, isReachable);
							Network.CheckForInternetConnectionTaskAsync(data);
							linksToCheck.Add(data);
						} else {
							selectedRelease.downloadURLReachable = false;
							selectedRelease.downloadURLCheckPending = false;
						}
					}
				}
			}

			// Polls once per frame until every started check reports urlValidated; when no check
			// was started, the coroutine ends at once.
			if (linksToCheck.Count > 0) {
				do {
					yield return null;
				} while (linksToCheck.Any(x => x.urlValidated == false));
			}
		}

		/// <summary>
		/// Pending is cleared last, so code that sees downloadURLCheckPending false also sees the
		/// final reachability.
		/// </summary>
		private void UrlValidated(Release release, bool isReachable) {
			release.downloadURLReachable = isReachable;
			if (isReachable == false) {
				Debug.LogErrorFormat("Cannot reach the release {0}", release.downloadURL);
			}
			release.downloadURLCheckPending = false;
		}
		#endregion
	}
}
