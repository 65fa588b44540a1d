// Stand-in for Unity's UnityEngine.Animations namespace: the scripts only import it.
namespace UnityEngine.Animations
{
	public struct ConstraintSource { }
}
