/*
 * Base for objects tracked by the replay system. Awake registers with AsyncInitializerManager;
 * AsyncInit then waits one frame, makes sure a replay ID exists, registers with ReplayManager at
 * orderingLevel when that manager exists, and ends by flagging itself done. OnDestroy undoes both
 * registrations. Saving gathers the ISaveable components on the object, tags each node with its
 * type's full name and wraps them with the ID, name and type; loading uses those type names to
 * route each node back to a matching component.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Utils.JSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace ZALRAZO.Unity.XR
{
    /// <summary>Replayable source for Replays.</summary>
    public abstract class ReplayableBase : MonoBehaviour, IReplayable
    {
        /// <summary>
        /// Serialized so an ID set in the editor by Reset or the context menu persists with the
        /// scene; replayId reads and writes this field.
        /// </summary>
        [SerializeField]
        [Required]
        [ReadOnly]
        protected string _replayId = null;



        [ContextMenu("Generate a new Replay Id")]
        void GenerateANewReplayId()
        {
            GenerateReplayId();
        }

        public virtual void GenerateReplayId()
        {
            // Try to generate replay ID from ICustomReplayID.
            var custom = this.GetComponent<ICustomReplayID>();
            string newReplayID;
            // An ICustomReplayID component on the same GameObject takes priority over
            // ReplayManager's generator.
            if (custom == null)
                newReplayID = ReplayManager.GenerateReplayId();
            else
                newReplayID = custom.GenerateNewReplayID();

            // Apply generated replay ID.
            this.ApplyNewReplayId(newReplayID);
        }
        public void ApplyNewReplayId(string newReplayId)
        {
            _replayId = newReplayId;
        }

        public virtual ReplayManager.OrderingLevel orderingLevel
        {
            get { return ReplayManager.OrderingLevel.Unordered2; }
        }

        public abstract string asyncInitFamily { get; }
        public bool asyncInitDone { get; private set; }

        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this);
        }
        public virtual IEnumerator AsyncInit()
        {
            // Wait for awake of other component (especially Interactable).
            yield return null;

            // Register only when ReplayManager is available.
            if (ReplayManager.isInstantiated)
            {
                // Check replayID is not empty.
                if (string.IsNullOrEmpty(this.replayId))
                {
                    Debug.LogErrorFormat(gameObject, "The replayID of the object {0} is null, please fix this !", name);
                    // A missing ID is logged as an error but then repaired, so registration still
                    // goes ahead.
                    GenerateReplayId();
                }
                ReplayManager.instance.Register(this, orderingLevel);
            }

            // Set whether or not ReplayManager exists, so initialisation completes in both cases.
            asyncInitDone = true;
        }
        public virtual void OnDestroy()
        {
            if (ReplayManager.isInstantiated)
            {
                ReplayManager.instance.Unregister(this);
            }

            AsyncInitializerManager.Unregister(this);
        }
        protected virtual void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, giving each
            // new instance a fresh ID.
            GenerateReplayId();
        }
        /// <summary>
        /// NEVER SHOULD BE CALLED IN ASYNC INIT
        /// Because this function occurs after all async inits
        /// </summary>
        public virtual void ReplayAwake() { }
        public virtual void ReplayPreUpdate() { }
        public virtual void ReplayUpdateRecording() { }
        public virtual void ReplayUpdateReplaying() { }
        public virtual void ReplayUpdate() { }
        public virtual void ReplayPostUpdate() { }
        public virtual void SaveData(long tick, long subtick) { }
        public virtual void LoadData(long tick, long subtick, float ratio) { }

        public virtual JSONNode SaveToJSON()
        {
            // Returns null when there are no ISaveable components or none of them produced a node.
            var saveables = GetComponents<ISaveable>();
            if (saveables != null && saveables.Length > 0)
            {
                var nodes = SaveISaveableObjects();
                if (nodes != null)
                {
                    return CreateDummySaveNode(nodes);
                }
            }
            return null;
        }
        public virtual void LoadFromJSON(JSONNode node)
        {
            // Skips loading when IsDestroyed reports the object as destroyed.
            if (this.IsDestroyed())
            {
                return;
            }
            var saveables = GetComponents<ISaveable>();
            if (saveables != null && saveables.Length > 0)
            {
                var saveablesArray = node["saveables"].AsArray;
                if (saveablesArray != null)
                {
                    for (int i = 0; i < saveablesArray.count; i++)
                    {
                        string typeFullName = saveablesArray[i].AsObject["type"];
                        // Matches on the exact type full name written by SaveISaveableObjects;
                        // with two components of the same type the first receives every matching
                        // entry, and entries with no matching type are ignored.
                        var saveable = saveables.FirstOrDefault(x => x.GetType().FullName == typeFullName);
                        if (saveable != null)
                        {
                            try
                            {
                                // Each load is guarded so one failing component is logged without
                                // stopping the rest.
                                saveable.LoadFromJSON(saveablesArray[i]);
                            }
                            catch (Exception e)
                            {
                                Debug.LogException(e);
                            }
                        }
                    }
                }
            }
        }

        protected JSONNode CreateDummySaveNode(JSONNode[] saveableNodes = null)
        {
            var node = new JSONClass();

            node["replayID"] = replayId;
            node["name"] = name;
            node["type"] = GetType().FullName;

            // Called with no argument, the node gathers the saveables itself.
            if (saveableNodes == null)
            {
                saveableNodes = SaveISaveableObjects();
            }

            if (saveableNodes != null)
            {
                JSONArray saveablesArray = (JSONArray)node["saveables"].AsArray;
                for (int i = 0; i < saveableNodes.Length; i++)
                {
                    // Each node goes in under its index as a string key, e.g. the third one under
                    // "2".
                    saveablesArray[i.ToString()] = saveableNodes[i];
                }
            }

            return node;
        }
        private JSONNode[] SaveISaveableObjects()
        {
            List<JSONNode> nodes = new List<JSONNode>();
            var saveables = GetComponents<ISaveable>();
            if (saveables != null && saveables.Length > 0)
            {
                for (int i = 0; i < saveables.Length; i++)
                {
                    try
                    {
                        JSONNode node = saveables[i].SaveToJSON();
                        if (node != null)
                        {
                            var type = saveables[i].GetType();
                            // This type tag is what LoadFromJSON later matches on.
                            node["type"] = type.FullName;
                            nodes.Add(node);
                        }
                    }
                    catch (Exception e)
                    {
                        // A component whose save throws is logged and left out; the others are
                        // still saved.
                        Debug.LogException(e);
                    }
                }
            }
            if (nodes.Count > 0)
            {
                return nodes.ToArray();
            }
            // Null rather than an empty array, which callers treat as nothing to save.
            return null;
        }

        /// <summary>Store and handle the data needed by this <see cref="IReplayable"/> to execute different task in the Replay System.</summary>
        public virtual IReplayData replayData
        {
            // No replay data by default; the setter discards the value.
            get { return null; }
            set {; }
        }
        /// <summary>Replay ID of the replayable implementation instance.
        /// Used to identify this replayable uniquely.</summary>
        public virtual string replayId
        {
            get { return this._replayId; }
            set { this._replayId = value; }
        }
    }
}
