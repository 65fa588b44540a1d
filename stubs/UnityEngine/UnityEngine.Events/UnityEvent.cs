// Stand-in for Unity's UnityEngine.Events: runtime listeners only (no persistent, inspector-set calls).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase<TAction> where TAction : Delegate
	{
		[NonSerialized] protected readonly List<TAction> m_Calls = new List<TAction>();
		public void AddListener(TAction call) => m_Calls.Add(call);
		public void RemoveListener(TAction call) => m_Calls.Remove(call);
		public void RemoveAllListeners() => m_Calls.Clear();
	}

	[Serializable] public class UnityEvent : UnityEventBase<UnityAction> { public void Invoke() { foreach (UnityAction c in m_Calls.ToArray()) c(); } }
	[Serializable] public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> { public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); } }
	[Serializable] public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>> { public void Invoke(T0 arg0, T1 arg1) { foreach (var c in m_Calls.ToArray()) c(arg0, arg1); } }
}
