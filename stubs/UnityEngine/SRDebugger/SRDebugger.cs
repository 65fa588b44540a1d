// Stand-in for the SRDebugger asset (SRDebugger, SRDebugger.Internal, SRF.Service): option attributes and the options registry; no debug panel is drawn.
using System;
using System.Collections.Generic;

namespace SRDebugger
{
	[AttributeUsage(AttributeTargets.Property)]
	public class IncrementAttribute : Attribute
	{
		public readonly double Increment;
		public IncrementAttribute(double increment) { Increment = increment; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class NumberRangeAttribute : Attribute
	{
		public readonly double Min, Max;
		public NumberRangeAttribute(double min, double max) { Min = min; Max = max; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class SortAttribute : Attribute
	{
		public readonly int SortPriority;
		public SortAttribute(int priority) { SortPriority = priority; }
	}
}

namespace SRDebugger.Internal
{
	public class InternalOptionsRegistry
	{
		public readonly List<object> containers = new List<object>();
		/// <summary>
		/// Only stores the container; SRDebugger would also scan it for options.
		/// </summary>
		public void AddOptionContainer(object obj) { containers.Add(obj); }
	}
}

namespace SRF.Service
{
	public static class SRServiceManager
	{
		static readonly Dictionary<Type, object> s_Services = new Dictionary<Type, object>();

		public static T GetService<T>() where T : class, new()
		{
			if (!s_Services.TryGetValue(typeof(T), out object service))
				s_Services[typeof(T)] = service = new T();
			return (T)service;
		}
	}
}
