/*
 * Abstract base for scene objects that hold a set of ContainerItem references. On Awake each
 * container joins a static list shared by all containers and registers with the async initializer.
 * OnDestroy reverses both steps. Add and Remove check the allowFilling and allowEmptying flags and
 * reject duplicates or missing items, and each successful change is broadcast through
 * NotifyManager as "added" or "removed". SaveToJSON writes each item's replay id. LoadFromJSON
 * looks those ids up in ReplayManager and passes the results back through Add, so loading follows
 * the same rules as filling at runtime.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Utils.JSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.AsyncInit;

namespace ZALRAZO.Unity
{
    public abstract class Container : TargetBase, IGameObject, IAsyncInitable, ISaveable
    {
        [Header("Container Settings")]
	    public bool allowFilling = true;
	    public bool allowEmptying = true;

        protected List<ContainerItem> items = new List<ContainerItem>();

        /// <summary>
        /// Shared by every container; the first Awake creates it, and each instance adds itself
        /// there and removes itself in OnDestroy.
        /// </summary>
        public static List<Container> activeContainers { get; private set; }

        public virtual void Awake()
        {
            if (activeContainers == null)
            {
                activeContainers = new List<Container>();
            }

            activeContainers.Add(this);

            // Pairs with Unregister in OnDestroy; subclasses that override Awake or OnDestroy must
            // call the base method to keep the list and the registration in step.
            AsyncInitializerManager.Register(this, 1, null);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            activeContainers.Remove(this);
            AsyncInitializerManager.Unregister(this);
        }
        
        //-----------------------
        // ASYNC INIT

        public string asyncInitFamily => "102_GENERAL_CONTAINERS";        
        public bool asyncInitDone { get; protected set; }
        public abstract IEnumerator AsyncInit();
        
        // ------------------
        // METHODS

        public virtual bool Add(ContainerItem item)
	    {
		    // Returns true only when the item was stored; a null item returns false without a
		    // warning, while disallowed filling and duplicates log one.
		    bool processed = false;
		    if (item != null)
		    {
			    if (this.allowFilling == true)
			    {
				    if (this.items.Contains(item) == false)
				    {
					    this.items.Add(item);
					    NotifyManager.SendMessage(this, "added", item);
					    processed = true;
				    }
				    else
				    {
					    Debug.LogWarningFormat("{0} Item already stored in container.", ReplayManager.prefix);
				    }
			    }
			    else
			    {
				    Debug.LogWarningFormat("{0} Container does not allow filling.", ReplayManager.prefix);
			    }
		    }

		    return processed; 
	    }

	    public virtual bool Remove(ContainerItem item)
	    {
		    bool processed = false;

		    // Both failure causes, emptying disabled or item not held, share one warning, so the
		    // log does not say which one applied.
		    if (this.allowEmptying == true && this.items.Contains(item) == true)
		    {
			    this.items.Remove(item);
			    NotifyManager.SendMessage(this, "removed", item);
			    processed = true;
		    }
		    else
		    {
			    Debug.LogWarningFormat("{0} Container does not allow emptying or item not stored in container.", ReplayManager.prefix);
		    }

		    return processed;
	    }

        // ------------------
        // SAVE & LOAD

        public virtual void LoadFromJSON(JSONNode node)
        {
            // Expects the "items" array shape written by SaveToJSON; entries are handled in order
            // and a bad entry is logged and skipped without stopping the loop.
            JSONArray itemsArray = node["items"].AsArray;

            for (int i = 0; i < itemsArray.count; i++)
            {
                JSONClass itemObject = itemsArray[i].AsObject;
                string replayID = itemObject["replayID"];

                if (!string.IsNullOrEmpty(replayID))
                {
                    GameObject rObject = ReplayManager.instance.GetReplayComponent(replayID)?.gameObject;
                    if (rObject != null)
                    {
                        // Add can still refuse here, for example when the object has no
                        // ContainerItem or allowFilling is false, and loading then leaves that
                        // item out.
                        Add(rObject.GetComponent<ContainerItem>());
                    }
                    else
                    {
                        Debug.LogErrorFormat(gameObject, "Unable to find the replayable {0} with replayID= {1}", itemObject["name"], replayID);
                    }
                }
                else
                {
                    Debug.LogErrorFormat(gameObject, "The replayID of object {0} is empty", itemObject["name"]);
                }
            }
        }

        public virtual JSONNode SaveToJSON()
        {
            // An empty container saves as null rather than an empty object, so callers must handle
            // a null node.
            JSONNode jsonNode = null;

            if (items.Count > 0)
            {
                jsonNode = new JSONClass();

                JSONArray itemsArray = jsonNode["items"].AsArray;

                for (int i = 0; i < items.Count; i++)
                {
                    // Items with no IReplayable are logged and left out, since the replay id is
                    // the only key LoadFromJSON uses to find them again.
                    IReplayable replayable = items[i].GetComponent<IReplayable>();
                    if (replayable != null)
                    {
                        JSONClass jsonObject = itemsArray["item"].AsObject;

                        jsonObject["name"] = items[i].name;
                        jsonObject["replayID"] = replayable.replayId;
                        // The type name is written for reference; LoadFromJSON reads only
                        // replayID, and name only for its error messages.
                        jsonObject["type"] = items[i].GetType().Name;
                    }
                    else
                    {
                        Debug.LogErrorFormat(items[i].gameObject, "Cannot get an IReplayable from the object {0}", items[i].name);
                    }
                }
            }

            return jsonNode;
        }
    }
}
