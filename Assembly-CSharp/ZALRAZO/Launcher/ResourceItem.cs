/*
 * Builds a resource catalogue entry from a JSON node: the base fields, the encoded images, the
 * tags and the newest release per target. A resource type, reference and system are then derived
 * from the last stored build label and the bracketed name. A null node yields an empty item with
 * no tags or versions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using static ZALRAZO.Unity.XR.Manifest;

namespace ZALRAZO.Launcher
{
    public class ResourceItem : ApplicationEntryBase
    {
        public Target system { get; private set; }
        public ResourceType resourceType { get; private set; }

        public static ResourceItem FromJSON(JSONNode parent)
        {
            if (parent == null)
            {
                return new ResourceItem();
            }

            ResourceItem resourceItem = new ResourceItem()
            {
                name = parent["name"],
                type = Data.Type.Resource,
                latestVersions = new Dictionary<Target, Release>(5),
                isSoon = parent["isSoon"].AsBool,
                isFree = parent["isFree"].AsBool
            };

            resourceItem.LoadImagesFromJSON(parent);

            // Tags created here have no game object and no product reference; only the text and
            // the secondary flag come from JSON.
            JSONNode tagsArrayNode = parent["tags"].AsArray;
            resourceItem.tags = new Tag[tagsArrayNode.count];
            for (int i = 0; i < tagsArrayNode.count; i++)
            {
                JSONClass entryNode = tagsArrayNode[i].AsObject;
                string tag = entryNode["tag"].value.ToString();
                var secondary = entryNode["isSecondary"].AsBool;
                resourceItem.tags[i] = new Tag(tag, null, null, secondary);
            }

            JSONNode releasesArrayNode = parent["releases"].AsArray;
            Release lastRelease = null;
            for (int i = 0; i < releasesArrayNode.count; i++)
            {
                var release = Release.FromJSON(releasesArrayNode[i].AsObject);

                // A release replaces the stored one only when CompareVersions(stored, new) returns
                // -1, so among equal versions the first one seen stays.
                if (resourceItem.latestVersions.ContainsKey(release.target))
                {
                    if (LauncherStatic.CompareVersions(resourceItem.latestVersions[release.target].version, release.version) == -1)
                    {
                        resourceItem.latestVersions[release.target] = release;
                        // lastRelease is the release stored most recently in loop order, which
                        // need not be the newest one across all targets.
                        lastRelease = release;
                    }
                }
                else
                {
                    resourceItem.latestVersions.Add(release.target, release);

                    lastRelease = release;
                }
            }

            if (lastRelease != null)
            {
                // The build label of that release is tried as a ResourceType name, ignoring case;
                // on failure resourceType keeps its default.
                if (Enum.TryParse(lastRelease.build, true, out ResourceType type))
                {
                    resourceItem.resourceType = type;
                }
            }

            // Splits a name of the form reference[display]. For example "Tool{Foo}[Demo]" gives
            // reference "tool{foo}" and name "Demo"; because both groups are greedy, the last '['
            // and the last ']' are the ones used.
            var m = Regex.Match(resourceItem.name, @"(?<ref>.*)\[(?<name>.*)\]");

            if (m.Success)
            {
                resourceItem.reference = m.Groups["ref"].Value.ToLower();
                resourceItem.name = m.Groups["name"].Value;
            }

            // Takes the first brace group of non-digit characters in the lowercased reference and
            // uses it as the system when it names a Target, ignoring case; a group that contains
            // digits does not match.
            m = Regex.Match(resourceItem.reference, @"\{(?<val>\D*)\}");
            if (m.Success && Enum.TryParse(m.Groups["val"].Value, true, out Target t))
            {
                resourceItem.system = t;
            }

            return resourceItem;
        }
    }
}
