// Stand-in for Unity's UnityEngine.Events: runtime listeners plus persistent (prefab-set) calls: target + method name (+ one constant argument), invoked first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AddressableAssets;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string type, method, argument;

		internal void Invoke(object[] args)
		{
			Object t = target is Component c && type != null ? c.GetComponent(AddressablesCatalog.FindType(type)) : target is GameObject g && type != null ? g.GetComponent(AddressablesCatalog.FindType(type)) : target;
			if (t == null) return;
			MethodInfo[] ms = t.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).Where(m => m.Name == method).ToArray();
			MethodInfo mi = ms.FirstOrDefault(m => m.GetParameters().Length == (argument != null ? 1 : args.Length)) ?? ms.FirstOrDefault(m => m.GetParameters().Length == 0);
			if (mi == null) { Debug.LogError("UnityEvent: no method " + method + " on " + t.GetType()); return; }
			ParameterInfo[] ps = mi.GetParameters();
			if (argument != null) args = new object[] { ps[0].ParameterType.IsEnum ? Enum.Parse(ps[0].ParameterType, argument) : Convert.ChangeType(argument, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
			mi.Invoke(t, ps.Length == 0 ? null : args);
		}
	}

	[Serializable]
	public abstract class UnityEventBase<TAction> where TAction : Delegate
	{
		[NonSerialized] protected readonly List<TAction> m_Calls = new List<TAction>();
		[SerializeField] List<PersistentCall> persistent = new List<PersistentCall>();
		public void AddListener(TAction call) => m_Calls.Add(call);
		public void RemoveListener(TAction call) => m_Calls.Remove(call);
		public void RemoveAllListeners() => m_Calls.Clear();
		public int GetPersistentEventCount() => persistent.Count;
		protected TAction[] Calls(params object[] args) { foreach (PersistentCall p in persistent.ToArray()) p.Invoke(args); return m_Calls.ToArray(); }
	}

	[Serializable] public class UnityEvent : UnityEventBase<UnityAction> { public void Invoke() { foreach (UnityAction c in Calls()) c(); } }
	[Serializable] public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> { public void Invoke(T0 arg0) { foreach (var c in Calls(arg0)) c(arg0); } }
	[Serializable] public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>> { public void Invoke(T0 arg0, T1 arg1) { foreach (var c in Calls(arg0, arg1)) c(arg0, arg1); } }
}
