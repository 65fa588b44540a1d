/*
 * Holds a user's per-application progress, stored as nested JSON inside the user manifest.
 * UserManifest.Data.GetOrCreateApplication finds or adds a UserApplication. GetOrCreateActivity
 * then finds or adds the activity, and AddCompletion and FinalizeCompletion record attempts at it.
 * Saving and loading go down the same chain, application to activity to completion. Completions
 * whose session folder no longer exists on disk are dropped on both save and load, so the session
 * folders decide which history survives.
 */
namespace ZALRAZO.Unity.XR
{
    using Core.Utils;
    using Core.Utils.IO;
    using Core.Utils.JSON;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Serializable record of one application and its activities; instances live in
    /// UserManifest.Data.applications.
    /// </summary>
    [Serializable]
    public class UserApplication
    {
        public const int VERSION = 1;

        public string name;
        public string path;
        public string manifestFile;
        public List<UserActivity> activities;
        /// <summary>
        /// Stored as DateTime ticks and set only when the record is built from an application
        /// manifest.
        /// </summary>
        public long lastUsage;

        public UserApplication()
        {

        }

        public UserApplication(Manifest.Data applicationManifest, string manifestFile)
        {
            this.name = applicationManifest.applicationName;
            this.path = applicationManifest.applicationPath;
            this.manifestFile = PathEx.Normalize(manifestFile);
            this.lastUsage = DateTime.Now.Ticks;
            this.activities = new List<UserActivity>(5);
        }


        /// <summary>
        /// Looks up an activity by name and ID; sessionName is not part of the key, and an existing
        /// match keeps its old sessionName. Creates the list if it is null, so records built with
        /// the empty constructor are also handled.
        /// </summary>
        public UserActivity GetOrCreateActivity(string name, string sessionName, int ID)
        {
            UserActivity activity = null;

            if (this.activities == null || this.activities.Count == 0)
            {
                if (this.activities == null)
                {
                    this.activities = new List<UserActivity>(5);
                }

                activity = new UserActivity(name, sessionName, ID);
                this.activities.Add(activity);
            }
            else
            {
                for (int i = 0; i < this.activities.Count; i++)
                {
                    if (this.activities[i].name == name && this.activities[i].ID == ID)
                    {
                        activity = this.activities[i];
                        break;
                    }
                }

                if (activity == null)
                {
                    activity = new UserActivity(name, sessionName, ID);
                    this.activities.Add(activity);
                }
            }

            return activity;
        }

        /// <summary>
        /// Writes into the node it is given. activities must be non-null, because its Count is read
        /// without a check. isDefault is passed down to each activity to pick its completion
        /// policy.
        /// </summary>
        public void SaveToJSON(JSONNode parentNode, bool isDefault)
        {
            JSONNode node = parentNode["application"].AsObject;
            node["name"] = name;
            node["path"] = path;
            node["manifestFile"] = manifestFile;
            node["lastUsage"].AsLong = lastUsage;

            JSONNode activitiesNode = node["activities"].AsArray;
            for (int i = 0; i < this.activities.Count; i++)
            {
                activities[i].SaveToJSON(activitiesNode["activity"].AsObject, isDefault);
            }
        }

        /// <summary>
        /// Reads the fields written by SaveToJSON. activities is always a fresh list sized from the
        /// stored array.
        /// </summary>
        public static UserApplication LoadFromJSON(JSONNode applicationNode)
        {
            UserApplication newApplication = new UserApplication
            {
                name = applicationNode["name"],
                path = applicationNode["path"],
                lastUsage = applicationNode["lastUsage"].AsLong,
                manifestFile = applicationNode["manifestFile"],
            };

            JSONNode activitiesAsset = applicationNode["activities"].AsArray;
            newApplication.activities = new List<UserActivity>(activitiesAsset.count);
            for (int y = 0; y < activitiesAsset.count; y++)
            {
                newApplication.activities.Add(UserActivity.LoadFromJSON(activitiesAsset[y].AsObject));
            }

            return newApplication;
        }
    }

    /// <summary>
    /// One activity within an application, identified by name and ID, with its history of attempts.
    /// </summary>
    [Serializable]
    public class UserActivity
    {
        public const int VERSION = 1;

        public string name;
        public string sessionName;
        public int ID;
        public long lastUsage;

        /// <summary>
        /// Left null by the parameterless constructor; the other constructor and LoadFromJSON set
        /// it, and AddCompletion and SaveToJSON need it non-null.
        /// </summary>
        public List<UserActivityCompletion> activityCompletions;

        public UserActivity()
        {

        }

        public UserActivity(string name, string sessionName, int ID)
        {
            this.name = name;
            this.sessionName = sessionName;
            this.ID = ID;
            this.activityCompletions = new List<UserActivityCompletion>();
            this.lastUsage = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Opens a new attempt in the inProgress state, stamped with the current ticks;
        /// FinalizeCompletion later finds it by the same sessionFolder.
        /// </summary>
        public void AddCompletion(string sessionFolder)
        {
            UserActivityCompletion completion = new UserActivityCompletion
            {
                sessionFolder = sessionFolder,
                completionState = UserEnums.Completion.inProgress,
                date = DateTime.Now.Ticks
            };

            this.activityCompletions.Add(completion);
        }

        /// <summary>
        /// Updates only the first completion with a matching sessionFolder, and does nothing if
        /// none matches.
        /// </summary>
        public void FinalizeCompletion(UserEnums.Completion newCompletion, string sessionFolder)
        {
            for (int i = 0; i < this.activityCompletions.Count; i++)
            {
                if (this.activityCompletions[i].sessionFolder == sessionFolder)
                {
                    // UserActivityCompletion is a struct, so the list slot has to be overwritten;
                    // changing a copy would leave the stored entry as it was.
                    this.activityCompletions[i] = this.activityCompletions[i].ChangeCompletion(newCompletion);
                    break;
                }
            }
        }

        public void SaveToJSON(JSONNode activityNode, bool isDefault)
        {
            activityNode["name"] = name;
            activityNode["sessionName"] = sessionName;
            activityNode["ID"].AsInt = ID;
            activityNode["lastUsage"].AsLong = lastUsage;

            JSONNode completionsNode = activityNode["completions"].AsArray;
            // Non-default users keep every completion whose session folder still exists.
            if (!isDefault)
            {
                for (int i = 0; i < activityCompletions.Count; i++)
                {
                    if (System.IO.Directory.Exists(activityCompletions[i].sessionFolder))
                    {
                        activityCompletions[i].SaveToJSON(completionsNode["completion"].AsObject);
                    }
                }
            }
            else
            {
                // The default user keeps only the ten most recent completions, written oldest
                // first. For example, with 15 completions the 5 oldest are dropped. The folder
                // check runs after Take, so fewer than ten may be written.
                foreach (UserActivityCompletion completion in activityCompletions.OrderByDescending(c => c.date).Take(10).OrderBy(h => h.date))
                {
                    if (System.IO.Directory.Exists(completion.sessionFolder))
                    {
                        completion.SaveToJSON(completionsNode["completion"].AsObject);
                    }
                }
            }
        }

        public static UserActivity LoadFromJSON(JSONNode activityNode)
        {
            UserActivity newActivity = new UserActivity
            {
                name = activityNode["name"],
                sessionName = activityNode["sessionName"],
                ID = activityNode["ID"].AsInt,
                lastUsage = activityNode["lastUsage"].AsLong,
            };

            JSONNode completionsAsset = activityNode["completions"].AsArray;
            newActivity.activityCompletions = new List<UserActivityCompletion>(completionsAsset.count);
            for (int y = 0; y < completionsAsset.count; y++)
            {
                // Completions whose session folder has been deleted are skipped, so they disappear
                // from the history on the next save.
                if (System.IO.Directory.Exists(completionsAsset[y].AsObject["sessionFolder"]))
                {
                    newActivity.activityCompletions.Add(UserActivityCompletion.LoadFromJSON(completionsAsset[y].AsObject));
                }
            }

            return newActivity;
        }
    }

    /// <summary>
    /// Value type, so copies taken from a list are independent; see FinalizeCompletion.
    /// </summary>
    [Serializable]
    public struct UserActivityCompletion
    {
        public UserEnums.Completion completionState;
        public string sessionFolder;
        public long date;

        /// <summary>
        /// Returns a copy with only the state changed; sessionFolder and date, the creation ticks,
        /// are kept.
        /// </summary>
        public UserActivityCompletion ChangeCompletion(UserEnums.Completion newCompletionState)
        {
            return new UserActivityCompletion
            {
                completionState = newCompletionState,
                sessionFolder = this.sessionFolder,
                date = date,
            };
        }

        public void SaveToJSON(JSONNode completionNode)
        {
            completionNode["completionState"].AsInt = (int)this.completionState;
            completionNode["sessionFolder"] = this.sessionFolder;
            completionNode["date"].AsLong = this.date;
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
