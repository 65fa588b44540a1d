// Stand-in for Unity's UnityEngine.Scripting.PreserveAttribute: a marker.
using System;

namespace UnityEngine.Scripting
{
	public class PreserveAttribute : Attribute { }
}
