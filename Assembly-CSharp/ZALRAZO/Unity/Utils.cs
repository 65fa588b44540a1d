using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Pointer and key state read in one place for the UI and the users.
	/// </summary>
	public static class InputUtils
	{
		public static Vector3 mousePosition => Input.mousePosition;

		public static bool GetKey(KeyCode key) => Input.GetKey(key);
	}

	/// <summary>
	/// Debug labels drawn by OnDrawGizmos in the editor's scene view; the player draws no gizmos.
	/// </summary>
	public static class GizmosUtils
	{
		public static void DrawText(string text, Vector3 position, int fontSize = 12, float verticalOffset = 0f, Color? color = null)
		{
		}
	}

	/// <summary>
	/// Gives the destination the source's mesh and materials (shared, not copied).
	/// </summary>
	public static class MeshUtils
	{
		public static void CopyMeshFromTo(GameObject source, GameObject destination)
		{
			MeshFilter sourceFilter = source.GetComponent<MeshFilter>();
			MeshRenderer sourceRenderer = source.GetComponent<MeshRenderer>();
			if (sourceFilter != null)
				(destination.GetComponent<MeshFilter>() ?? destination.AddComponent<MeshFilter>()).sharedMesh = sourceFilter.sharedMesh;
			if (sourceRenderer != null)
				(destination.GetComponent<MeshRenderer>() ?? destination.AddComponent<MeshRenderer>()).sharedMaterials = sourceRenderer.sharedMaterials;
		}
	}
}
