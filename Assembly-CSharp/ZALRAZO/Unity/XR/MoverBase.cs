/*
 * Base component for movable objects with an open/closed state. The `state` property is the
 * central hook: every real change plays a matching sound, toggles the occlusion portal, fires
 * UnityEvents and NotifyManager messages, and finally raises OnEvent. Open and Close build a
 * DOTween sequence from constraint lists that first drive other linked movers, and they return
 * null when nothing was added to the sequence. Lock, Unlock and `active` decide whether the mover
 * reacts, and they also toggle the NavMeshObstacle. Logging calls exist only in builds that define
 * DEBUG_MOVER.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{

	public abstract class MoverBase : ReplayableBase, ITargetDefault, ILockable
	{
		[Serializable]
		public class StateEvent : UnityEvent<State> {}
	
		public enum Init
		{
			DoNothing,
			AnimateClose,
			ImmediateClose,
			AnimateOpen,
			ImmediateOpen,
		}
		
		public enum Spring
		{
			None,
			Open,
			Close,
		}
	
		public enum State
		{
			Unknown,
			Opened,
			Opening,
			Closed,
			Closing,
			Moving,
		}
	
		/// <summary>
		/// Links another mover that has to reach the given state. Join runs its sequence alongside
		/// the others, Append runs it afterwards, and None still starts the mover but leaves its
		/// sequence out of the combined one.
		/// </summary>
		[Serializable]
		public class Constraint
		{
			public enum Combo
			{
				None,
				Join,
				Append,
			}
		
			public enum State
			{
				Opened, 
				Closed,
			}
	
			public MoverBase mover;
			public Combo     combo;
			public State     state = State.Closed;
			
			public Constraint()
			{
				state = State.Closed;
			}
		}
		
		
		/// <summary>
		/// Writing this public field directly skips the NavMeshObstacle update that the `locked`
		/// setter performs.
		/// </summary>
		public              bool       _locked;
		public              Init       onStart;
		[Optional] public   OcclusionPortal		portal;
		[SerializeField]
		[Optional] protected NavMeshObstacle	_navMeshObstacle;
		[SerializeField]   private             State _state;
		public              StateEvent OnEvent;
		public              Spring     spring;
		[SerializeField]   protected bool              _allowAllDevices;
		[Tooltip("Control how fast the mover will reach your hand")]
		public              float      speed                        = 2.0f;
		[SerializeField]   private bool        _active                = true;
		public              float      openingSpeed           = 1.0f;
		public              Ease       openingEase            = Ease.OutExpo;
		public              float      closingSpeed           = 1.0f;
		public              Ease       closingEase            = Ease.OutExpo;
		[SerializeField]   protected bool        _useGrabHandMovement   = false;
		
		public              List<Constraint> openConstraints        = new List<Constraint>();
		public              List<Constraint> closeConstraints       = new List<Constraint>();
		public              List<Constraint> moveConstraints        = new List<Constraint>();

		[Optional] public AudioClip openedClip;
		[Optional] public AudioClip openingClip;
		[Optional] public AudioClip closedClip;
		[Optional] public AudioClip closingClip;
		[Optional] public AudioClip lockedClip;
		[Optional] public AudioClip unlockedClip;

		
		public              UnityEvent OnOpening;
		public              UnityEvent OnOpened;
		public              UnityEvent OnClosing;
		public              UnityEvent OnClosed;
		/// <summary>
		/// Kill and Complete act on this field; when it is null both calls do nothing.
		/// </summary>
		protected           Sequence   _currentSequence;
		private static      ILogger    _logger;

		public          State state
		{
			get => _state;
			
			set
			{
				// Assigning the current value is a no-op, so no sound, portal change or event
				// repeats.
				if (_state != value)
				{
					//
					// Audio
					//
					if (AudioManager.instance)
					{
						switch (value)
						{
						// `state` still returns the old value here because `_state` is assigned
						// after this switch. The opening clip therefore plays only when starting
						// from Closed: Closed→Opening plays it, Closing→Opening does not.
						case State.Opening: if (openingClip && state == State.Closed) AudioManager.instance.PlayOneShot(openingClip                        , transform, AudioManager.AudioGroup.SFX); break;
						case State.Opened : if (openedClip)                           AudioManager.instance.PlayOneShot(openedClip                         , transform, AudioManager.AudioGroup.SFX); break;
						case State.Closing: if (closingClip && state == State.Opened) AudioManager.instance.PlayOneShot(closingClip                        , transform, AudioManager.AudioGroup.SFX); break;
						case State.Closed : if (closedClip)                           AudioManager.instance.PlayOneShot(closedClip                         , transform, AudioManager.AudioGroup.SFX); break;
	
						    default: break;
						}
					}

					// Assigned before the portal and event steps so that any listener reading
					// `state` sees the new value.
					_state = value;
					
					// The portal opens as soon as opening begins and closes only once fully
					// closed, so it stays open through any movement in between.
					if (portal)
					{
						switch (_state)
						{
						case State.Opening: portal.open = true; break;
						case State.Closed : portal.open = false; break;
						}
					}

					// These UnityEvents and messages fire only when NotifyManager exists; OnEvent
					// below fires either way.
					if (NotifyManager.isInstantiated)
					{
						switch (_state)
						{
						case State.Opening:
							// Each listener call is wrapped so that an exception is logged and
							// still lets the message and OnEvent go out.
							try { OnOpening?.Invoke(); }
							catch (Exception e) { Debug.LogException(e); }
							NotifyManager.SendMessage(this, "opening");
							break;
						case State.Opened:
							try { OnOpened?.Invoke(); }
							catch (Exception e) { Debug.LogException(e); }
							NotifyManager.SendMessage(this, "opened"); break;
						case State.Closing:
							try { OnClosing?.Invoke(); }
							catch (Exception e) { Debug.LogException(e); }
							NotifyManager.SendMessage(this, "closing"); break;
						case State.Closed:
							try { OnClosed?.Invoke(); }
							catch (Exception e) { Debug.LogException(e); }
							NotifyManager.SendMessage(this, "closed"); break;
						}
					}
				
					// Receives every change, including Moving and Unknown, which have no dedicated
					// event.
					try { OnEvent?.Invoke(state); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}
		
		protected MoverBase() {}

		public override OrderingLevel orderingLevel => OrderingLevel.Unordered1;
		public override string                      asyncInitFamily => "103_GENERAL_BEHAVIOURS";

		/// <summary>
		/// Waits one frame, then enables the obstacle only when the mover is inactive or locked.
		/// </summary>
		public override IEnumerator AsyncInit()
		{
            yield return null;
			
			if (_navMeshObstacle != null) _navMeshObstacle.enabled = !active;
			
            yield return base.AsyncInit();
		}
		
		public abstract void ManualOpen();
		public abstract void ManualClose();
		public abstract void SetAsOpen();
		public abstract void SetAsClosed();
		public abstract bool OnInteract(IUserDevice userDevice);
		/// <summary>
		/// With includeChildren false, only colliders on this GameObject are switched.
		/// </summary>
		public void SetColliderActive(bool active, bool includeChildren = false) { foreach (var c in includeChildren ? GetComponentsInChildren<Collider>() : GetComponents<Collider>()) c.enabled = active; }

		/// <summary>
		/// The base version returns a sequence that holds only the constraint movers, or null when
		/// ResolveConstraints counted nothing.
		/// </summary>
		public virtual Sequence Open(Spring spring)
		{
			Sequence sequence = DOTween.Sequence();
			if (!ResolveConstraints(openConstraints, sequence)) sequence = null;
			return sequence;
		}
		
		public virtual Sequence Close(Spring spring)
		{
			Sequence sequence = DOTween.Sequence();
			if (!ResolveConstraints(closeConstraints, sequence)) sequence = null;
			return sequence;
		}

		/// <summary>
		/// Only the first call starts the move constraints and enters Moving; further calls while
		/// in Moving do nothing.
		/// </summary>
		protected virtual void GrabMover(IUserDevice userDevice)
		{
			if (state != State.Moving)
			{
				Sequence sequence = DOTween.Sequence();

				ResolveConstraints(moveConstraints, sequence);

				state = State.Moving;
			}
		}
	
		/// <summary>
		/// Skips null entries and entries without a mover, and leaves alone movers already at or
		/// heading to the wanted state. Append adds one to the count. Join adds one only if
		/// something was counted before it. Traced examples: [Append, Join] gives 2, [Join, Append]
		/// gives 1, and [Join, Join] gives 0, so Open returns null for the last.
		/// </summary>
		private bool ResolveConstraints(List<Constraint> constraints, Sequence seq)
		{
			int nCount = 0;
			foreach (var constraint in constraints)
			{
				if (constraint == null || !constraint.mover) continue;

				Sequence sequence = null;
				switch (constraint.state)
				{
				case Constraint.State.Opened: if (constraint.mover.state != State.Opened && constraint.mover.state != State.Opening) sequence = constraint.mover.Open (Spring.None); break;
				case Constraint.State.Closed: if (constraint.mover.state != State.Closed && constraint.mover.state != State.Closing) sequence = constraint.mover.Close(Spring.None); break;
				}
				if (sequence != null)
				{
					switch (constraint.combo)
					{
					case Constraint.Combo.None: break;
					case Constraint.Combo.Join:
						seq.Join(sequence);
						if (nCount > 0) nCount++;
						continue;
					case Constraint.Combo.Append:
						seq.Append(sequence);
						nCount++;
						break;
					}
				}
			}
			// Open and Close turn a false result into a null sequence.
			return nCount > 0;
		}
		
		
		public void Kill(bool complete = false)
		{
			// When complete is true, the tween is sent to its end state before it is killed.
			_currentSequence?.Kill(complete);
		}

		public void Complete(bool withCallbacks = true)
		{
			_currentSequence?.Complete(withCallbacks);
		}



		/// <summary>
		/// The setter is private, so only Lock and Unlock change it. A locked mover enables its
		/// NavMeshObstacle.
		/// </summary>
		public bool locked
		{
			get => _locked;
			
			private set
			{
                _locked = value;
				if (_navMeshObstacle != null)
					_navMeshObstacle.enabled = value;
            }
		}
		
		/// <summary>
		/// The sound plays only on a real change, before the flag is set.
		/// </summary>
		public void Lock()
		{
			if (!locked)
			{
				if (lockedClip && AudioManager.instance)
					AudioManager.instance.PlayOneShot(lockedClip, transform, AudioManager.AudioGroup.SFX);
				locked = true;
            }
		}
		
		public void Unlock()
		{
			if (locked)
			{
				if (unlockedClip && AudioManager.instance)
					AudioManager.instance.PlayOneShot(unlockedClip, transform, AudioManager.AudioGroup.SFX);
				locked = false;
            }
		}

		/// <summary>
		/// Reads false while locked, whatever `_active` holds. The setter writes only `_active`, so
		/// after Unlock the value returns to the earlier setting. Example: with `_active` true,
		/// Lock gives false and Unlock gives true again.
		/// </summary>
		public bool active
		{
			get => _active && !locked;
			
			set
			{
				_active = value;

				if (_navMeshObstacle != null)
					_navMeshObstacle.enabled = !value;
            }
		}
		
		/// <summary>
		/// Results are OR-ed: with `_allowAllDevices` set, a device accepted as ITargetInteractive
		/// also counts, besides ITargetDefault.
		/// </summary>
		public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool hit = false;
			
			if (_allowAllDevices)
				hit |= Target.ValidateInteraction(pointer, this, typeof(ITargetInteractive), userDevice);
			hit |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
			
			return hit;
		}
		
		/// <summary>
		/// Created on first access; if no ILogging is registered it stays null and creation is
		/// tried again on the next access.
		/// </summary>
		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
						MoverBase._logger = logging.Get("UnityLogger", "MOVER");
				}
				return _logger;
			}
		}
		
		/// <summary>
		/// Calls are removed at compile time unless DEBUG_MOVER is defined, so their arguments are
		/// not evaluated either.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_MOVER")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
		
		[System.Diagnostics.Conditional("DEBUG_MOVER")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}
	}
}
