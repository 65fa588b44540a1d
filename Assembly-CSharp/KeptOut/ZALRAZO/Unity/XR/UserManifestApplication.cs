/*
 * Models the per-user history saved inside a user manifest as a tree: an application holds
 * activities, and each activity holds completions tied to session folders. Each level has
 * SaveToJSON, which writes its fields and calls the level below for every child, and a static
 * LoadFromJSON, which rebuilds it from a node. Timestamps are DateTime ticks. Completions whose
 * session folder no longer exists on disk are dropped both when saving and when loading, and
 * default users keep only their ten most recent completions per activity.
 */
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using ZALRAZO.XR.LMS.Recorder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZALRAZO.Unity.XR
{

    [Serializable]
    public class UserApplication
    {
        public const int VERSION = 1;

        public string name;
        public string path;

        public string manifestFile;

        public List<UserActivity> activities;
        public long lastUsage;

        public UserApplication() { }

        /// <summary>
        /// Creates an entry for the given application manifest with an empty activity list and the
        /// current time as last use.
        /// </summary>
        public UserApplication(Manifest.Data applicationManifest, string manifestFile)
        {
            name = applicationManifest.applicationName;
            path = applicationManifest.applicationPath;
            this.manifestFile = PathEx.Normalize(manifestFile);
            lastUsage = DateTime.Now.Ticks;
            activities = new List<UserActivity>(5);
        }

        /// <summary>
        /// Matches on name and ID only; sessionName is used only when a new activity is created. A
        /// null list is created, and an empty one just receives the new activity.
        /// </summary>
        public UserActivity GetOrCreateActivity(string name, string sessionName, int ID)
        {
            UserActivity userActivity = null;

            if (activities == null || activities.Count == 0)
            {
                if (activities == null)
                    activities = new List<UserActivity>();

                userActivity = new UserActivity(name, sessionName, ID);
                activities.Add(userActivity);
            }
            else
            {
                for (int i = 0; i < activities.Count; i++)
                {
                    if (activities[i].name == name && activities[i].ID == ID)
                    {
                        userActivity = activities[i];
                        break;
                    }
                }

                // Create a new user activity
                if (userActivity == null)
                {
                    userActivity = new UserActivity(name, sessionName, ID);
                    activities.Add(userActivity);
                }
            }

            return userActivity;
        }

        public void SaveToJSON(JSONNode parentNode, bool isDefault)
        {
            JSONClass applicationNodeClass = parentNode["application"].AsObject;

            applicationNodeClass["name"] = name;
            applicationNodeClass["path"] = path;
            applicationNodeClass["manifestFile"] = manifestFile;
            applicationNodeClass["lastUsage"].AsLong = lastUsage;

            JSONNode activitiessArrayNode = applicationNodeClass["activities"].AsArray;
            // activities must be non-null here; instances built by the manifest constructor or
            // LoadFromJSON always have a list.
            for (int i = 0; i < activities.Count; i++)
            {
                activities[i].SaveToJSON(activitiessArrayNode["activity"].AsObject, isDefault);
            }
        }

        public static UserApplication LoadFromJSON(JSONNode applicationNode)
        {
            var userApplication = new UserApplication
            {
                name = applicationNode["name"],
                path = applicationNode["path"],
                lastUsage = applicationNode["lastUsage"].AsLong,
                manifestFile = applicationNode["manifestFile"]
            };

            JSONNode activitiessArrayNode = applicationNode["activities"].AsArray;
            // Capacity is preset to the array count, and each element is read by index as an
            // object.
            userApplication.activities = new List<UserActivity>(activitiessArrayNode.count);
            for (int i = 0; i < activitiessArrayNode.count; i++)
            {
                userApplication.activities.Add(UserActivity.LoadFromJSON(activitiessArrayNode[i].AsObject));
            }

            return userApplication;
        }
    }

    [Serializable]
    public class UserActivity
    {
        public const int VERSION = 1;

        public string name;
        public string sessionName;
        public int ID;

        public List<UserActivityCompletion> activityCompletions;
        public long lastUsage;

        public UserActivity() { }

        public UserActivity(string name, string sessionName, int ID)
        {
            this.name = name;
            this.sessionName = sessionName;
            this.ID = ID;
            activityCompletions = new List<UserActivityCompletion>();
            lastUsage = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Starts a completion in the inProgress state, stamped with the current time; an existing
        /// completion for the same folder is not checked for.
        /// </summary>
        public void AddCompletion(string sessionFolder)
        {
            UserActivityCompletion completion = new UserActivityCompletion
            {
                sessionFolder = sessionFolder,
                completionState = UserEnums.Completion.inProgress,
                date = DateTime.Now.Ticks
            };

            activityCompletions.Add(completion);
        }

        public void FinalizeCompletion(UserEnums.Completion newCompletion, string sessionFolder)
        {
            // Only the first completion with the matching folder changes, and with none the call
            // does nothing. The entry is replaced through ChangeCompletion because the list
            // indexer returns a copy of the struct.
            for (int i = 0; i < activityCompletions.Count; i++)
            {
                if (activityCompletions[i].sessionFolder == sessionFolder)
                {
                    activityCompletions[i] = activityCompletions[i].ChangeCompletion(newCompletion);
                    return;
                }
            }
        }

        public void SaveToJSON(JSONNode activityNode, bool isDefault)
        {
            activityNode["name"] = name;
            activityNode["sessionName"] = sessionName;
            activityNode["ID"].AsInt = ID;
            activityNode["lastUsage"].AsLong = lastUsage;

            JSONNode completionsArrayNode = activityNode["completions"].AsArray;

            // Non-default users keep every completion whose folder still exists.
            if (!isDefault)
            {
                // Store all completions data
                for (int i = 0; i < activityCompletions.Count; i++)
                {
                    if (Directory.Exists(activityCompletions[i].sessionFolder))
                        activityCompletions[i].SaveToJSON(completionsArrayNode["completion"].AsObject);
                }
            }
            else
            {
                // Store the last 10 completions only
                foreach (UserActivityCompletion completion in activityCompletions.OrderByDescending(c => c.date).Take(10).OrderBy(h => h.date))
                {
                    if (Directory.Exists(completion.sessionFolder))
                        completion.SaveToJSON(completionsArrayNode["completion"].AsObject);
                }
            }
        }

        public static UserActivity LoadFromJSON(JSONNode activityNode)
        {
            var userActivity = new UserActivity
            {
                name = activityNode["name"],
                sessionName = activityNode["sessionName"],
                ID = activityNode["ID"].AsInt,
                lastUsage = activityNode["lastUsage"].AsLong

            };

            JSONNode completionsArrayNode = activityNode["completions"].AsArray;
            userActivity.activityCompletions = new List<UserActivityCompletion>(completionsArrayNode.count);

            for (int i = 0; i < completionsArrayNode.count; i++)
            {
                // Completions pointing at a missing session folder are dropped, so a load followed
                // by a save can shrink the list.
                if (Directory.Exists(completionsArrayNode[i].AsObject["sessionFolder"]))
                    userActivity.activityCompletions.Add(UserActivityCompletion.LoadFromJSON(completionsArrayNode[i].AsObject));
            }

            return userActivity;
        }
    }

    /// <summary>
    /// Value type: changing a stored completion means replacing it, as FinalizeCompletion does.
    /// </summary>
    [Serializable]
    public struct UserActivityCompletion
    {
        public UserEnums.Completion completionState;
        public string sessionFolder;
        public long date;

        /// <summary>
        /// Copies folder and date, changing only the state.
        /// </summary>
        public UserActivityCompletion ChangeCompletion(UserEnums.Completion newCompletionState)
        {
            return new UserActivityCompletion
            {
                completionState = newCompletionState,
                sessionFolder = sessionFolder,
                date = date,
            };
        }

        public void SaveToJSON(JSONNode completionNode)
        {
            // The state is stored as its integer value, and LoadFromJSON casts it back.
            completionNode["completionState"].AsInt = (int)completionState;
            completionNode["sessionFolder"] = sessionFolder;
            completionNode["date"].AsLong = date;
        }

        public static UserActivityCompletion LoadFromJSON(JSONNode completionNode)
        {
            return new UserActivityCompletion
            {
                completionState = (UserEnums.Completion)completionNode["completionState"].AsInt,
                sessionFolder = completionNode["sessionFolder"],
                date = completionNode["date"].AsLong,
            };
        }
    }
}
