/*
 * Shared base for replayable components. It holds the replay id and registers with ReplayManager
 * during async init when a manager exists, then unregisters on destroy. It also serializes sibling
 * ISaveable components into a "saveables" array, stamping each entry with its type's full name.
 * Subclasses extend the node from SaveToJSON or CreateDummySaveNode and call base.LoadFromJSON
 * before reading their own keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.SaveSystem;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public abstract class ReplayableBase : SimpleAsyncInitable, IReplayable
	{
		protected const int __BASE_SAVE_VERSION = 1;

		[SerializeField][Required][ReadOnly] protected string _replayId;
		
		[ContextMenu("Generate a new Replay Id")]
		void GenerateANewReplayId()
		{
			GenerateReplayId();
		}
		
		public virtual void GenerateReplayId()
		{
			// A component that also implements ICustomReplayID supplies its own id; if it returns
			// null, or the interface is absent, ReplayManager generates one.
			string newReplayId = (this as ICustomReplayID)?.GenerateNewReplayID() ?? ReplayManager.GenerateReplayId();
			ApplyNewReplayId(newReplayId);
		}

		public void ApplyNewReplayId(string newReplayId)
		{
			this._replayId = newReplayId;
		}

		public virtual OrderingLevel orderingLevel => OrderingLevel.NORMAL;
		public override System.Collections.IEnumerator AsyncInit()
		{
			yield return null;
		
			if (ReplayManager.isInstantiated)
			{
				// A missing id is logged as an error and replaced before registration.
				if (string.IsNullOrEmpty(replayId))
				{
					Debug.LogErrorFormat(gameObject, "The replayID of the object {0} is null, please fix this !", this.GetFullName());
					GenerateReplayId();
				}
				ReplayManager.instance.Register(this);
			}
			asyncInitDone = true;
		}

		public override void OnDestroy ()
		{
			if (ReplayManager.isInstantiated)
			{
				ReplayManager.instance.Unregister(this);
			}

			base.OnDestroy ();
		}

		protected virtual void Reset()
		{
			GenerateReplayId();
		}
		
		public virtual void ReplayPreUpdate()
		{ }
		public virtual void ReplayUpdate()
		{ }
		public virtual void ReplayPostUpdate()
		{ }

		/// <summary>
		/// Returns null when no sibling ISaveable exists or none of them produced a node; otherwise
		/// returns a full base node that holds those saveable nodes.
		/// </summary>
		public virtual JSONNode SaveToJSON()
		{
			ISaveable[] allSaveables = GetComponents<ISaveable>();
			if (allSaveables != null && allSaveables.Length > 0)
			{
				JSONNode[] saveablesNodes = SaveISaveableObjects();
				if (saveablesNodes != null)
					return CreateDummySaveNode(saveablesNodes);
			}

			return null;
		}
		
		public virtual void LoadFromJSON(JSONNode node)
		{
			if (!this.IsDestroyed())
			{
				ISaveable[] allSaveables = GetComponents<ISaveable>();
				if (allSaveables != null && allSaveables.Length > 0)
				{
					JSONNode saveables = node["saveables"].AsArray;
					if (saveables != null)
					{
						// Entries are matched by the type full name stamped at save time, and
						// entries with no matching sibling are skipped. When two siblings share a
						// type, the first one receives every entry of that type.
						for (int i = 0; i < saveables.count; i++)
						{
							string typeFullName = saveables[i].AsObject["type"];
							ISaveable saveableTypeMatch = allSaveables.FirstOrDefault(x => x.GetType().FullName == typeFullName);
							if (saveableTypeMatch != null)
							{
								// A failing saveable is logged, and the loop moves on to the next
								// entry.
								try
								{
									saveableTypeMatch.LoadFromJSON(saveables[i]);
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
		}
		
		/// <summary>
		/// Passing in nodes that were already collected avoids saving every ISaveable twice; when
		/// none are passed, they are collected here.
		/// </summary>
		protected JSONNode CreateDummySaveNode(JSONNode[] saveableNodes = null)
		{
			JSONNode node = new JSONClass();
			VersionsSaveFile.GetAllVersionConsts(GetType());
			
			node["replayID"] = replayId;
			node["active"].AsBool = active;
			node["name"] = name;
			node["type"] = GetType().FullName;
			if (saveableNodes == null)
			{
				saveableNodes = SaveISaveableObjects();
			}
			if (saveableNodes != null)
			{
				JSONNode saveables = node["saveables"].AsArray;
				for (int i = 0; i < saveableNodes.Length; i++)
				{
					saveables[i.ToString()] = saveableNodes[i];
				}
			}
	
			return node;
		}

		/// <summary>
		/// Saves each sibling ISaveable in GetComponents order. Null results are dropped, and
		/// exceptions are logged so one failure does not stop the rest. An empty result becomes
		/// null, which callers treat as having no saveables.
		/// </summary>
		JSONNode[] SaveISaveableObjects()
		{
			List<JSONNode> nodes = new List<JSONNode>();
			ISaveable[] allSaveables = GetComponents<ISaveable>();
			if (allSaveables != null && allSaveables.Length > 0)
			{
				for (int j = 0; j < allSaveables.Length; j++)
				{
					try
					{
						VersionsSaveFile.GetAllVersionConsts(allSaveables[j].GetType());
						JSONNode saveableNode = allSaveables[j].SaveToJSON();
						if (saveableNode != null)
						{
							Type compType = allSaveables[j].GetType();
							saveableNode["type"] = compType.FullName;
							nodes.Add(saveableNode);
						}
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}

			if (nodes.Count <= 0)
				return null;
			
			return nodes.ToArray();
		}
		
		public virtual string replayId
		{
			get => _replayId;
			set => _replayId = value;
		}
	}
}
