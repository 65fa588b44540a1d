// Stand-in for Unity's coroutine and yield types: run by PlayerLoop each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal Func<bool> m_Wait;
		internal bool m_EndOfFrame, m_Done;
		internal int m_StepFrame = -1;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_Seconds;
		float m_End = -1f;
		public WaitForSecondsRealtime(float time) { m_Seconds = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_End < 0f) m_End = Time.realtimeSinceStartup + m_Seconds;
				if (Time.realtimeSinceStartup < m_End) return true;
				m_End = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_Done;
		Action<AsyncOperation> m_Completed;
		internal Action<AsyncOperation> m_Activate;
		internal int m_Frame = Time.frameCount;

		public virtual bool isDone => m_Done;
		public virtual float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		/// <summary>
		/// Priority is only stored; nothing here orders operations by it, unlike Unity, which uses
		/// it to order queued async operations.
		/// </summary>
		public int priority { get; set; }
		public event Action<AsyncOperation> completed
		{
			add { if (m_Done) value(this); else m_Completed += value; }
			remove => m_Completed -= value;
		}
		internal void Complete()
		{
			if (m_Done) return;
			m_Done = true;
			progress = 1f;
			try { m_Completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
		}
	}
}
