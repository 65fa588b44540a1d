using System;

using UnityEngine;

namespace ZALRAZO.Unity.Utils {
	/// <summary>
	/// Plane pode ser definido ou por um vetor normal e um ponto
	/// Ex: var lPlane = Plane (normalVector, pointsInPlane);
	/// </summary>
	[Serializable]
	public class Plane : ICloneable {
		public Vector3 planePoint;
		public Vector3 planeNormal;

		public Plane() {
			planePoint = Vector3.zero;
			planeNormal = Vector3.up;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class.
		/// </summary>
		/// <param name="normal">Normal.</param>
		/// <param name="point">Point.</param>
		public Plane(Vector3 normal, Vector3 point) {
			planePoint = point;
			planeNormal = normal;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Plane"/> class.
		/// </summary>
		/// <param name="p1">P1.</param>
		/// <param name="p2">P2.</param>
		/// <param name="p3">P3.</param>
		public Plane(Vector3 p1, Vector3 p2, Vector3 p3) {
			UpdatePoints(p1, p2, p3);
		}

		public Plane(Transform p1, Transform p2, Transform p3) {
			UpdatePoints(p1.position, p2.position, p3.position);
		}

		public Plane(Vector3 normal, float d) {
			planeNormal = normal;
			Ray ray = new Ray(Vector3.zero, normal);
			// Ray normalizes its direction, so the point lies d units from the origin whatever the
			// normal's length: normal (0,2,0) with d = 3 gives (0,3,0).
			planePoint = ray.GetPoint(d);
		}

		public Plane(Plane plane) {
			planeNormal = plane.planeNormal;
			planePoint = plane.planePoint;
		}

		/// <summary>
		/// Create a plane based on 3 points
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="p3"></param>
		public void UpdatePoints(Vector3 p1, Vector3 p2, Vector3 p3) {
			Math3d.PlaneFrom3Points(out planeNormal, out planePoint, p1, p2, p3);
		}

		public object Clone() {
			return MemberwiseClone();
		}
		public Ray GetRay() {
			return new Ray(planePoint, planeNormal);
		}

		public float GetDistanceToPoint(Vector3 point) {
			return Mathf.Abs(Vector3.Dot(point - planePoint, planeNormal));
		}

		public Vector3 ProjectPointOnPlane(Vector3 point) {
			// Assumes a unit normal; point (0,3,0) with planePoint zero and normal up projects to
			// (0,0,0).
			return point - Vector3.Dot(point - planePoint, planeNormal) * planeNormal;
		}

		/// <summary>
		/// Projeta o ponto em 3d para 2d no plano, usando as direcoes dadas como eixos X e Y
		/// </summary>
		/// <returns>The point projected to the plane.</returns>
		/// <param name="point">Ponto em 3d</param>
		/// <param name="xDir">X direction, ex: Vec3(1,0,0)</param>
		/// <param name="yDir">Y direction, ex: Vec3(0,0,1)</param>
		public Vector2 ProjectPointToPlane(Vector3 point, Vector3 xDir, Vector3 yDir) {
			// Get the vector from X to P.
			return new Vector2(Vector3.Dot(xDir, point - planePoint), Vector3.Dot(yDir, point - planePoint));
		}

		public bool InterceptRay(Ray ray, out Vector3 intersection) {
			var d = Vector3.Dot(ray.direction, planeNormal);
			intersection = Vector3.zero;
			// A ray parallel to the plane has no single hit; intersection stays zero.
			if (Mathf.Approximately(d, 0f))
				return false;
			// t solves Dot(origin + direction * t - planePoint, normal) = 0; it may be negative,
			// giving a hit behind the ray origin.
			var t = Vector3.Dot((planePoint - ray.origin), planeNormal) / d;
			intersection = ray.origin + ray.direction * t;
			return true;
		}

		public void SetNormalAndPosition(Vector3 planePoint, Vector3 planeNormal) {
			this.planePoint = planePoint;
			this.planeNormal = planeNormal;
		}

		/// <summary>
		/// Dizer de que lado da linha infinita de P1 e P2 esta o ponto query.. somente valores em x e z pois o plano tem y == 0
		/// </summary>
		/// <param name="p1"></param>
		/// <param name="p2"></param>
		/// <param name="query"></param>
		public int CheckLeftOrRight(Vector3 p1, Vector3 p2, Vector3 query) {

			// 2D cross product on X and Z only; the sign tells the side, and 0 means collinear.
			var cross = (p1.x - p2.x) * (query.z - p2.z) - (p1.z - p2.z) * (query.x - p2.x);
			if (cross > 0)
				return 1;
			if (cross < 0)
				return -1;
			return 0;
		}

		public bool GetSide(Vector3 point, float minDistanceFactor = 1000f) {

			Vector3 pointProjectOnPlane = point - Vector3.Dot(point - planePoint, planeNormal) * planeNormal;


			// Distances are scaled and truncated to int, so with the default factor of 1000 any
			// point closer than 0.001 counts as on the plane and returns true (0.0005 * 1000 =
			// 0.5, which truncates to 0).
			var sameSpace = (int)(Vector3.Distance(point, pointProjectOnPlane) * minDistanceFactor) == 0;
			if (!sameSpace) {
				// True only when the direction from the projection to the point matches the
				// normal, which requires planeNormal to be unit length.
				return Vector3.SqrMagnitude((point - pointProjectOnPlane).normalized - planeNormal) < 0.0001f;
			}
			return sameSpace;
		}

		public bool isNull() {
			// Matches the default constructor, so a real plane at the origin facing up also
			// counts.
			return planeNormal == Vector3.up && planePoint == Vector3.zero;
		}

		public static bool operator ==(Plane a, Plane b) {
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(a, b))
				return true;

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
				return false;

			// Return true if the fields match:
			return a.planeNormal == b.planeNormal && a.planePoint == b.planePoint;
		}

		public static bool operator !=(Plane a, Plane b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			if (obj is Plane && obj as Plane == this)
				return true;
			else
				return false;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public void DrawNormal() {
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(planePoint, planePoint + planeNormal);
			Gizmos.DrawCube(planePoint + planeNormal, Vector3.one * 0.05f);
			Gizmos.DrawSphere(planePoint, 0.01f);
		}
	}
}
