/*
 * Runs the asynchronous initialization of registered IAsyncInitable objects in family order, with
 * a limit on how many inits of one family run at once. Awake builds a SortedDictionary keyed by
 * FamilyData and sorted by family ID, from the Families table plus the families that
 * AsyncInitFamiliesData classes declare. Register appends an object to its family's list and sets
 * needInit. While unlocked, Update walks the families in order and starts pending inits through
 * StartInit, which runs DoInit as a coroutine. DoInit steps the init, then removes the object from
 * its list, frees its family slot and clears _wait so that Update schedules again; Unregister
 * stops a running init and does the same bookkeeping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Core.Unity.AsyncInit
{
	public sealed class AsyncInitializerManager : MonoBehaviour
	{
		/*
		The property actual number should be added at the start on the number for each elements to keep the initialization order coherent
		*/

		#region Nested Classes
		// ReSharper disable InconsistentNaming
		public static class Families
		{
			/// <summary>
			/// The table sorts these IDs as strings, so the leading digits set the run order, and
			/// the W_ and Z_ IDs come after all the numbered ones.
			/// </summary>
			public	const	        string      __CULTURE_CORE          	                = "00000_CULTURE_CORE";
			public	const	        string      __CULTURE_LOADING                           = "00001_CULTURE_LOADING";
			
			public	const	        string      __XR_PLAYER                                 = "000_XR_PLAYER";
			public	const	        string      __XR_CORE                          	        = "001_XR_CORE";
			public	const	        string      __XR_UI_WINDOW                          	= "002_XR_UI_WINDOW";
			public	const	        string      __XR_UI                          	        = "003_XR_UI";
			public	const	        string      __XR_DEVICES                          	    = "004_XR_DEVICES";
			public	const	        string      __XR_COMPONENTS                             = "005_XR_COMPONENTS";
			public	const	        string      __XR_REPLAY                                 = "006_XR_REPLAY";
			
			public	const	        string      __SNAPPING_CORE                           	= "010_SNAPPING_CORE";
			public	const	        string      __SNAPPING_SURFACES                       	= "011_SNAPPING_SURFACES";
			public	const	        string      __SNAPPING_SETTINGS                     	= "012_SNAPPING_SETTINGS";
			public	const	        string      __SNAPPING_DISTRIBUTORS                     = "013_SNAPPING_DISTRIBUTORS";
			public	const	        string      __SNAPPING_PROXYS                           = "014_SNAPPING_PROXYS";
			public	const	        string      __SNAPPING_OTHERS                           = "015_SNAPPING_OTHERS";
			public	const	        string      __SNAPPING_CACHE                       	    = "016_SNAPPING_CACHE";
			public	const	        string      __SNAPPING_FINISHED                       	= "019_SNAPPING_FIRST_FINISH";
			
			public	const	        string      __TRAFFIC_CORE                          	= "020_TRAFFIC_CORE";
			public	const	        string      __TRAFFIC_AGENTS                          	= "021_TRAFFIC_AGENTS";
			public	const	        string      __TRAFFIC_BEHAVIOURS                       	= "022_TRAFFIC_BEHAVIOURS";
			public	const	        string      __NPC_CORE                          	    = "023_NPC_CORE";
			public	const	        string      __NPC_AGENTS                          	    = "024_NPC_AGENTS";
			public	const	        string      __NPC_BEHAVIOURS                          	= "025_NPC_BEHAVIOURS";
			public	const	        string      __TRAFFIC_SIGNS                       	    = "026_TRAFFIC_SIGNS";
		
			public	const	        string      __TABLET_CORE                          	    = "030_TABLET_CORE";
			public	const	        string      __TABLET_CORE_COMPONENTS                    = "031_TABLET_COMPONENTS";
			public	const	        string      __TABLET_UI_BEHAVIOURS                      = "032_TABLET_UI_BEHAVIOURS";
			public	const	        string      __TABLET_DEVICES                         	= "033_TABLET_DEVICES";
			
			public	const	        string      __ACTIVITY_CORE                             = "040_ACTIVITY_CORE";
			public	const	        string      __ACTIVITY_UI                               = "041_ACTIVITY_UI";
			public	const	        string      __ACTIVITY_BEHAVIOURS                    	= "042_ACTIVITY_BEHAVIOURS";
			public	const	        string      __ACTIVITY_TRACKER                    	    = "043_ACTIVITY_TRACKER";
			
			public	const	        string      __DIALOG_COMPONENTS                        	= "050_DIALOG_COMPONENTS";
			public	const	        string      __DIALOG_CONTROLLERS                       	= "051_DIALOG_CONTROLLERS";
			
			public	const	        string      __ELECTRICAL_CORE                        	= "060_ELECTRICAL_CORE";
			public	const	        string      __ELECTRICAL_COMPONENTS                     = "061_ELECTRICAL_COMPONENTS";
			
			public	const	        string      __GENERAL_MANAGERS                        	= "100_GENERAL_MANAGERS";
			public	const	        string      __GENERAL_DEVICES                        	= "101_GENERAL_DEVICES";
			public	const	        string      __GENERAL_CONTAINERS                        = "102_GENERAL_CONTAINERS";
			public	const	        string      __GENERAL_BEHAVIOURS                    	= "103_GENERAL_BEHAVIOURS";
			/// <summary>
			/// This shares the 103 prefix with __GENERAL_BEHAVIOURS, so the rest of the string
			/// decides the order, and BEHAVIOURS sorts before UIS.
			/// </summary>
			public	const	        string      __GENERAL_UIS                            	= "103_GENERAL_UIS";
			public	const	        string      __TOOL_N_STUFF                              = "110_TOOL_N_STUFF";
			/// <summary>
			/// Awake does not predeclare this family, so unless an AsyncInitFamiliesData class
			/// declares it, the first Register call for it creates the entry with that call's limit
			/// and text.
			/// </summary>
			public	const	        string      __MOUNTPOINTS                               = "111_MOUNTPOINTS";
			
			public	const	        string      __CULTURE_FINALIZE                          = "W_CULTURE_SETUP_ALL_TEXTS";
			
			public	const	        string      __FINISH_FIRST_PASS                         = "Z_FINISH";
		}
		
		
		/// <summary>
		/// This is the table key for a family. Its ID drives the sorting and the lookups, and the
		/// key stored in the table also carries the parallel limit, the count of running inits and
		/// the loading text. A lookup builds a throwaway key that holds only the ID, and
		/// SortedDictionary matches it through CompareTo, so the throwaway key's own counters are
		/// never the ones in use.
		/// </summary>
		private class FamilyData: IComparable, IEquatable<string>, IEquatable<int>
		{
			public		    string		ID                    { get; private set; } = string.Empty;
			public		    string		loadingText                    { get; private set; } = string.Empty;
			/// <summary>
			/// Update raises the loading text only while this is 0 and then increments it, so each
			/// family's text is announced once.
			/// </summary>
			public          int         loadingTextDisplayTimes        { get; set; }
			public		    int			maxSynchronousInits    { get; private set; } = 1;
			public		    int			initsInProgress    { get; private set; }

			/// <summary>
			/// Called with only an ID, the limit is 1 and the text is null, which overrides the
			/// empty-string default; probe keys are built this way.
			/// </summary>
			public FamilyData(string ID, int maxSynchronousInits = 1, string loadingText = null)
			{
				this.ID = ID;
				this.loadingText = loadingText;
				this.maxSynchronousInits = maxSynchronousInits;
				this.initsInProgress = 0;
			}

			public void SetLoadingText(string text)
			{
				this.loadingText = text;
			}

			/// <summary>
			/// A limit of 0 or less never allows Update to start an init in the family.
			/// </summary>
			public	bool	IsNewInitAllowed()
			{
				return initsInProgress < maxSynchronousInits;
			}

			public	void	StartNewProcess()
			{
				initsInProgress++;
			}

			public	void	EndProcess()
			{
				initsInProgress--;
			}

			/// <summary>
			/// Equals(object) keeps reference equality while == compares IDs, so two keys with the
			/// same ID are == but not Equals; the table itself uses only CompareTo.
			/// </summary>
			public override bool Equals(object obj)
			{
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return HashFunctions.ComputeGenericHash(ID);
			}

			public static bool operator == (FamilyData k1, FamilyData k2)
			{
				if (ReferenceEquals(k1, k2))
					return true;

				if (((object) k1 == null) || ((object) k2 == null))
					return false;

				return (k1.ID == k2.ID);
			}

			public static bool operator != (FamilyData k1, FamilyData k2)
			{
				return !(k1 == k2);
			}

			/// <summary>
			/// Compares IDs with string.CompareTo, which is culture-sensitive; the argument is
			/// expected to be a FamilyData.
			/// </summary>
			public int CompareTo(object obj)
			{
				FamilyData	key2 = obj as FamilyData;
				return ID.CompareTo(key2.ID);
			}
 
			/// <summary>
			/// A null left operand counts as the smallest value: null &lt; x is true for any
			/// non-null x, and null &lt;= anything is true.
			/// </summary>
			public static bool operator <(FamilyData left, FamilyData right)
			{
				return left != null ? left.CompareTo(right) < 0 : right != null;
			}
 
			public static bool operator <=(FamilyData left, FamilyData right)
			{
				return (left == null) || (left.CompareTo(right) <= 0);
			}
 
			public static bool operator >(FamilyData left, FamilyData right)
			{
				return (left != null) && (left.CompareTo(right) > 0);
			}
 
			public static bool operator >=(FamilyData left, FamilyData right)
			{
				return left != null ? left.CompareTo(right) >= 0 : right == null;
			}

			public	bool	Equals(string other)
			{
				return ID == other;
			}

			/// <summary>
			/// Matches an int against the hash of the ID, which is the same value GetHashCode
			/// returns.
			/// </summary>
			public	bool	Equals(int other)
			{
				return HashFunctions.ComputeGenericHash(ID) == other;
			}
		}
		#endregion

		#region Singleton

		/// <summary>
		/// Awake sets this and OnDestroy clears it; the static Register and Unregister calls do
		/// nothing while it is null.
		/// </summary>
		[field: NonSerialized]
		public	static	AsyncInitializerManager		instance	    { get; private set; }

		#endregion
		
		#region Unity Events

		/// <param name="eventMessage">Message of the event or name of the async event to need execution</param>
		public	StringEvent			OnNewProcessStarted;
		
		#endregion
		
		#region Property
		
		/// <summary>
		/// Every Register sets this, and Update clears it once a walk goes through all families
		/// without stopping early.
		/// </summary>
		public	bool	needInit		{ get; private set; }
		/// <summary>
		/// Awake sets this to true, so Update starts nothing until other code clears it;
		/// registrations are still accepted in the meantime.
		/// </summary>
		public	bool	locked			{ get; set; }
		
		#endregion
		
		#region Init

		/// <summary>
		/// Because the keys sort by ID, a foreach over this table visits the families in run order.
		/// An object leaves its list when its DoInit ends.
		/// </summary>
		private SortedDictionary<FamilyData, List<IAsyncInitable>>    _initables;
		/// <summary>
		/// DoInit sets this when it starts, and it is cleared when any DoInit ends or a running
		/// init is unregistered; while it is set, Update schedules nothing. All running inits share
		/// this one flag, so the first of them to end reopens scheduling.
		/// </summary>
		private	bool								_wait;

		#endregion

		#region Unity Messages Handling
		
		// ReSharper disable once UnusedMember.Local
		private void Awake()
		{
			instance	= this;
			locked		= true;

			// The second FamilyData argument is the parallel limit, while the List argument is
			// only an initial capacity. For example, up to 20 __XR_REPLAY inits may run at once,
			// while __XR_PLAYER runs one at a time.
			_initables	= new SortedDictionary<FamilyData, List<IAsyncInitable>>
			{
				{new FamilyData(Families.__CULTURE_CORE, 1, "Chargement de la langue"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__CULTURE_LOADING, 1, "Chargement de la langue"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_PLAYER, 1, "Chargement de l'utilisateur"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_CORE, 1, "Chargement de l'utilisateur"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_UI_WINDOW, 5, "Chargement des interfaces utilisateur"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_UI, 5, "Chargement des interfaces utilisateur"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_DEVICES, 5, "Chargement des outils utilisateur"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_COMPONENTS, 5, "Chargement des composants utilisateur"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__XR_REPLAY, 20, "Chargement du replay"), new List<IAsyncInitable>(20)},
				
				{new FamilyData(Families.__SNAPPING_CORE, 1, "Activation du déplacement d'objets"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__SNAPPING_SURFACES, 20, "Activation des surfaces de déplacement"), new List<IAsyncInitable>(20)},
				{new FamilyData(Families.__SNAPPING_SETTINGS, 10, "Activation des objets déplaçables"), new List<IAsyncInitable>(20)},
				{new FamilyData(Families.__SNAPPING_DISTRIBUTORS, 10, "Activation des objets déplaçables"), new List<IAsyncInitable>(20)},
				{new FamilyData(Families.__SNAPPING_PROXYS, 15, "Activation des objets déplaçables"), new List<IAsyncInitable>(20)},
				{new FamilyData(Families.__SNAPPING_OTHERS, 15, "Activation des objets déplaçables"), new List<IAsyncInitable>(20)},
				{new FamilyData(Families.__SNAPPING_CACHE, 1, "Mise en cache des éléments déplaçables"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__SNAPPING_FINISHED, 1, "Activation du déplacement d'objets terminé"), new List<IAsyncInitable>(1)},
				
				{new FamilyData(Families.__TRAFFIC_CORE, 1, "Activation du traffic"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__TRAFFIC_AGENTS, 5, "Activation des véhicules du traffic"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__TRAFFIC_BEHAVIOURS, 5, "Activation des véhicules du traffic"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__NPC_CORE, 1, "Activation des avatars"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__NPC_AGENTS, 5, "Activation des avatars"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__NPC_BEHAVIOURS, 5, "Activation des avatars"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__TRAFFIC_SIGNS, 15, "Activation du balisage"), new List<IAsyncInitable>(10)},

				{new FamilyData(Families.__TABLET_CORE, 1, "Activation de la tablette virtuelle"), new List<IAsyncInitable>(2)},
				{new FamilyData(Families.__TABLET_CORE_COMPONENTS, 3, "Activation de l'interface de la tablette virtuelle"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__TABLET_UI_BEHAVIOURS, 3, "Activation des composants de la tablette virtuelle"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__TABLET_DEVICES, 2, "Activation des outils de la tablette virtuelle"), new List<IAsyncInitable>(10)},
				
				{new FamilyData(Families.__ACTIVITY_CORE, 1, "Activation des activités"), new List<IAsyncInitable>(2)},
				{new FamilyData(Families.__ACTIVITY_UI, 1, "Activation des interfaces d'activité"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__ACTIVITY_BEHAVIOURS, 5, "Activation des composants d'activité"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__ACTIVITY_TRACKER, 5, "Activation du module de guidance"), new List<IAsyncInitable>(10)},

				{new FamilyData(Families.__DIALOG_COMPONENTS, 10, "Chargement des dialogues"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__DIALOG_CONTROLLERS, 5, "Chargement des dialogues"), new List<IAsyncInitable>(5)},
				
				{new FamilyData(Families.__ELECTRICAL_CORE, 1, "Chargement du système électrique"), new List<IAsyncInitable>(1)},
				{new FamilyData(Families.__ELECTRICAL_COMPONENTS, 1, "Chargement du système électrique"), new List<IAsyncInitable>(10)},

				{new FamilyData(Families.__GENERAL_MANAGERS, 1, "Chargement des managers"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__GENERAL_DEVICES, 5, "Chargement des outils"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__GENERAL_CONTAINERS, 5, "Chargement des conteneurs"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__GENERAL_BEHAVIOURS, 10, "Chargement des autres composants"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__GENERAL_UIS, 10, "Chargement des autres interfaces"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__TOOL_N_STUFF, 5, "Chargement des outils"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__CULTURE_FINALIZE, 30, "Chargement de la langue"), new List<IAsyncInitable>(10)},
				{new FamilyData(Families.__FINISH_FIRST_PASS, 1), new List<IAsyncInitable>(1)},
			};

			// The families of every AsyncInitFamiliesData class join the table; predeclared IDs keep their values.
			foreach (Type type in TypeCache.types)
			{
				if (type.IsAbstract || !typeof(AsyncInitFamiliesData).IsAssignableFrom(type))
					continue;
				try
				{
					// Activator needs a public parameterless constructor. If construction or
					// enumeration throws, the exception is logged, the families added before the
					// throw stay, and the rest of that class's families are skipped. When two
					// classes declare the same ID, whichever is met first keeps its values.
					foreach (AsyncInitFamilyData family in ((AsyncInitFamiliesData)Activator.CreateInstance(type)).GetAsyncInitFamilies())
						if (!_initables.ContainsKey(new FamilyData(family.id)))
							_initables.Add(new FamilyData(family.id, family.maxSynchronousInits, family.loadingText), new List<IAsyncInitable>());
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
		
		private void OnDestroy()
		{
			instance	= null;
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// While no instance exists, objects that register are never initialized.
		/// maxSynchronousInits and loadingText only matter when the object's family is not yet in
		/// the table.
		/// </summary>
		public static void Register(IAsyncInitable initableElement, int maxSynchronousInits = 1, string loadingText = null)
		{
			if (instance != null)
			{
				instance.Register_Internal(initableElement, maxSynchronousInits, loadingText);
			}
		}
		
		private void Register_Internal(IAsyncInitable initableElement, int maxSynchronousInits, string loadingText)
		{
			if (_initables == null)
				_initables = new SortedDictionary<FamilyData, List<IAsyncInitable>>();
			
			// A new family takes the caller's limit and text; an existing family keeps its own and
			// just has the object appended, so registering the same object twice lists it twice.
			if (!_initables.TryGetValue(new FamilyData(initableElement.asyncInitFamily), out List<IAsyncInitable> initById))
			{
				initById = new List<IAsyncInitable> { initableElement };
				_initables.Add(new FamilyData(initableElement.asyncInitFamily, maxSynchronousInits, loadingText), initById);
			}
			else
				initById.Add(initableElement);

			// This makes Update walk the families again on its next run.
			needInit = true;
		}

		public static void Unregister(IAsyncInitable initableElement)
		{
			if (instance!=null)
				instance.Unregister_Internal(initableElement);
		}
		
		private void Unregister_Internal(IAsyncInitable initableElement)
		{
			if (_initables != null)
			{
				// For an object that was never registered, or whose family is not in the table,
				// nothing changes.
				FamilyData	probeKey = new FamilyData(initableElement.asyncInitFamily);
				if (_initables.ContainsKey(probeKey))
				{
					// A stopped coroutine never reaches DoInit's own cleanup, so the same steps
					// are done here. The slot is given back on the table's own key, found by
					// GetFamily because probeKey has separate counters, and _wait is cleared so
					// that Update can schedule again.
					if (_initCoroutines.TryGetValue(initableElement, out Coroutine initCoroutine))
					{
						StopCoroutine(initCoroutine);
						_initCoroutines.Remove(initableElement);
						GetFamily(probeKey.ID).EndProcess();
						_initsInProgress.Remove(initableElement);
						_wait = false;
					}
					
					// List.Remove takes out only the first occurrence of the object.
					_initables[probeKey].Remove(initableElement);
				}
			}
		}

		#endregion
		
		#region Update Methods
		
		private void Update()
		{
			// wait 1 loop else skip
			if (_initables != null && needInit && !_wait && !locked)
			{
				// This stays true only if the walk below goes through every family without
				// stopping; in that case needInit is cleared, even if inits started in this walk
				// are still running.
				bool	firstInitDone	    = true;
				// Holds the ID of the last family in which this walk started an init, and stays
				// empty while none has started.
				string	parallelFamilyName	= string.Empty;
				
				foreach (KeyValuePair<FamilyData, List<IAsyncInitable>> keyVal in _initables)
					keyVal.Value.RemoveAll(item => item == null);

				/* Repeat every inits until everything is init:
						Get all inits used by the sequencer, Check if it's done, if not start a new one if it's in the parallelism limit*/
				foreach (KeyValuePair<FamilyData, List<IAsyncInitable>> keyVal in _initables)
				{
					for (int i = 0; i < keyVal.Value.Count; i++)
					{
						// Objects that already report done are skipped without any check of the
						// family's slots.
						if (keyVal.Value[i].asyncInitDone) 
							continue;

						// An object found in _initsInProgress is already running, so it is not
						// started a second time.
						if (keyVal.Key.IsNewInitAllowed() && !_initsInProgress.Contains(keyVal.Value[i]))
						{
							parallelFamilyName	= keyVal.Key.ID;
							
							IAsyncInitable	initable	= keyVal.Value[i];
							
							keyVal.Key.StartNewProcess();
							// Only the first init a family starts raises the loading text, and an
							// exception from a listener is logged so that scheduling carries on.
							if (!string.IsNullOrEmpty(keyVal.Key.loadingText) && keyVal.Key.loadingTextDisplayTimes == 0)
							{
								keyVal.Key.loadingTextDisplayTimes++;
								try
								{
									OnNewProcessStarted?.Invoke(keyVal.Key.loadingText);
								}
								catch (Exception e)
								{
									Debug.LogException(e);
								}
							}
							StartInit(initable);
						}

						// When the family has no free slot, the walk ends here for this frame. For
						// example, a family with limit 1 and three pending objects starts the
						// first one, its counter reaches 1, and no other start happens until an
						// init ends and clears _wait.
						if (!keyVal.Key.IsNewInitAllowed())
						{
							firstInitDone = false;
							break;
						}
					}
					
					// Once an earlier family has started an init in this walk, the walk stops at
					// the first later family that starts none. A family that starts nothing before
					// any start has happened, for example because all its pending objects are
					// already running, lets the walk go on to later families.
					if(!firstInitDone || (!string.IsNullOrEmpty(parallelFamilyName) && parallelFamilyName != keyVal.Key.ID))
					{
						firstInitDone	= false;
						break;
					}
				}

				if (firstInitDone)
					needInit	= false;
			}
		}
		#endregion
		
		/// <summary>
		/// Everything up to the first yield runs inside StartCoroutine, so _wait is already set
		/// when StartInit returns. An init that never yields finishes its cleanup before
		/// StartCoroutine returns.
		/// </summary>
		private IEnumerator DoInit(IAsyncInitable initableElement)
		{
			// The family is read once, so the cleanup below looks up the same family the slot was
			// taken from.
			string		asyncInitFamily = initableElement.asyncInitFamily;
			_initsInProgress.Add(initableElement);
			
			_wait = true;
			// The init and the enumerators it yields are stepped here, so a throw at any depth is
			// logged and still frees the slot below.
			Stack<IEnumerator> asyncInits = new Stack<IEnumerator>();
			try
			{
				asyncInits.Push(initableElement.AsyncInit());
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			while (asyncInits.Count > 0)
			{
				object current;
				try
				{
					if (!asyncInits.Peek().MoveNext())
					{
						asyncInits.Pop();
						continue;
					}
					current = asyncInits.Peek().Current;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					break;
				}
				// A yielded IEnumerator is pushed and stepped here instead of going to Unity, so
				// nested steps without waits take no extra frame; any other value, such as null or
				// a YieldInstruction, is yielded to Unity.
				if (current is IEnumerator nested)
					asyncInits.Push(nested);
				else
					yield return current;
			}
			
			// This cleanup runs whether the init finished, threw or never started, and it does not
			// check asyncInitDone, so the object leaves its family's list and is not scheduled
			// again unless it registers anew.
			foreach (KeyValuePair<FamilyData, List<IAsyncInitable>> keyValuePair in _initables)
			{
				if (keyValuePair.Key.ID == asyncInitFamily)
				{
					// remove the initable from the cache of inits to do yet, end the process, finaly remove the init from init in progress cache and continue
					keyValuePair.Value.Remove(initableElement);
					keyValuePair.Key.EndProcess();
					_initsInProgress.Remove(initableElement);
					break;
				}
			}
			
			_initCoroutines.Remove(initableElement);
			// Clearing the flag lets the next Update schedule again.
			_wait = false;
		}

		/// <summary>
		/// Starts every listed object of the family at once, ignoring the parallel limit, the done
		/// flag, whether the object is already running and the locked flag. Each start takes a slot
		/// that DoInit gives back.
		/// </summary>
		public	void	ForceInit(string familyID)
		{
			if (_initables.TryGetValue(new FamilyData(familyID), out List<IAsyncInitable> initables))
			{
				FamilyData family = GetFamily(familyID);
				foreach (IAsyncInitable initable in initables)
				{
					family.StartNewProcess();
					StartInit(initable);
				}
			}
		}

		/// <summary>
		/// The table's own key for this ID, whose counter the running inits use.
		/// </summary>
		private FamilyData GetFamily(string familyID)
		{
			// This is a linear search that returns null when no table key has the ID.
			foreach (FamilyData family in _initables.Keys)
				if (family.ID == familyID)
					return family;
			return null;
		}

		/// <summary>
		/// Starts DoInit and keeps its coroutine while it runs, so Unregister can stop it.
		/// </summary>
		private void StartInit(IAsyncInitable initableElement)
		{
			Coroutine initCoroutine = StartCoroutine(DoInit(initableElement));
			// If DoInit already ran to its end inside StartCoroutine, it has left
			// _initsInProgress, so no coroutine is recorded for it.
			if (_initsInProgress.Contains(initableElement))
				_initCoroutines[initableElement] = initCoroutine;
		}

		#region Logger

		private static	ILogger		_logger;

		/// <summary>
		/// Fetched lazily from Implementator under the INIT category; while no ILogging is
		/// available it stays null, and the lookup is retried on every access.
		/// </summary>
		public static ILogger logger
		{
			get 
			{
				if (_logger == null)
				{
					ILogging	logging = Implementator.Get<ILogging>();

					if (logging != null)
						_logger		= logging.Get("UnityLogger", "INIT");
				}
				
				return _logger; 
			}
		}
		
		/// <summary>
		/// The Conditional attribute removes calls to these methods at compile time unless
		/// DEBUG_INIT is defined.
		/// </summary>
		[Conditional("DEBUG_INIT")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
		
		[Conditional("DEBUG_INIT")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}
		
		[Conditional("DEBUG_INIT")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
		#endregion
		
		/// <summary>
		/// Holds the objects whose DoInit is running; Update checks it so that it does not start a
		/// running object again.
		/// </summary>
		private List<IAsyncInitable>	_initsInProgress = new List<IAsyncInitable>(50);
		/// <summary>
		/// Holds one coroutine per running init so that Unregister can stop it; DoInit removes the
		/// entry when it ends.
		/// </summary>
		private Dictionary<IAsyncInitable, Coroutine>	_initCoroutines = new Dictionary<IAsyncInitable, Coroutine>();
	}
}
