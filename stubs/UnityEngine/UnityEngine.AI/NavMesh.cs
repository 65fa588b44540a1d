// Stand-in for Unity's UnityEngine.AI navigation: no baked NavMesh, so sampling finds nothing and every path is invalid.
namespace UnityEngine.AI
{
	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) { hit = default; return false; }

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.status = NavMeshPathStatus.PathInvalid;
			path.corners = new Vector3[0];
			return false;
		}
	}

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
	}

	public class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	/// <summary>
	/// Has no effect here; Unity's obstacle blocks agents.
	/// </summary>
	public class NavMeshObstacle : Behaviour { }
}
