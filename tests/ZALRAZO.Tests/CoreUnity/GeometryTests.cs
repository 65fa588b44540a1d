using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Utils;
using Xunit;
using Plane = ZALRAZO.Unity.Utils.Plane;

namespace ZALRAZO.Tests.CoreUnity
{
	public class GeometryTests
	{
		[Fact]
		public void PlaneFromThreePointsMeasuresProjectsAndIntercepts()
		{
			// All three points lie at y = 2. Taken in this order, (0,0,1) × (1,0,0) = (0,1,0), so
			// the normal points up.
			var plane = new Plane(new Vector3(0, 2, 0), new Vector3(0, 2, 1), new Vector3(1, 2, 0));
			Assert.Equal(Vector3.up, plane.planeNormal);
			Assert.Equal(2f, plane.planePoint.y, 5);
			plane.SetNormalAndPosition(new Vector3(0, 2, 0), Vector3.up);

			// The point at y = -1 lies 3 below the plane at y = 2 and still measures +3.
			Assert.Equal(3f, plane.GetDistanceToPoint(new Vector3(4, -1, 4)), 5);
			Assert.Equal(new Vector3(4, 2, 4), plane.ProjectPointOnPlane(new Vector3(4, 7, 4)));
			Assert.True(plane.GetSide(new Vector3(0, 3, 0)));
			Assert.False(plane.GetSide(new Vector3(0, 1, 0)));
			// A point only 0.0004 above the plane already counts as being on the normal's side.
			Assert.True(plane.GetSide(new Vector3(0, 2.0004f, 0)));

			Assert.True(plane.InterceptRay(new Ray(new Vector3(1, 5, 1), Vector3.down), out Vector3 hit));
			Assert.Equal(new Vector3(1, 2, 1), hit);
			// A ray parallel to the plane reports no hit.
			Assert.False(plane.InterceptRay(new Ray(Vector3.zero, Vector3.right), out _));
			// The result holds the coordinates along the two given axes, x = 3 and z = 5. The
			// height of 9 is dropped.
			Assert.Equal(new Vector2(3, 5), plane.ProjectPointToPlane(new Vector3(3, 9, 5), Vector3.right, Vector3.forward));
			// Seen from the origin looking forward, a point to the right gives 1 and a point to
			// the left gives -1.
			Assert.Equal(1, plane.CheckLeftOrRight(Vector3.zero, Vector3.forward, Vector3.right));
			Assert.Equal(-1, plane.CheckLeftOrRight(Vector3.zero, Vector3.forward, Vector3.left));

			// The segment from (0,4,0) to (2,0,0) crosses y = 2 halfway along, at (1,2,0). The
			// next segment stays above the plane (y 4 to 3), so it does not cross.
			Assert.True(Math3d.PlaneSegmentIntersection(out Vector3 crossing, new Vector3(0, 4, 0), new Vector3(2, 0, 0), Vector3.up, plane.planePoint));
			Assert.Equal(new Vector3(1, 2, 0), crossing);
			Assert.False(Math3d.PlaneSegmentIntersection(out _, new Vector3(0, 4, 0), new Vector3(0, 3, 0), Vector3.up, plane.planePoint));
		}

		[Fact]
		public void EdgesMatchEitherWayRoundAndMergeAtTheirCommonPoint()
		{
			Vector3 a = Vector3.zero, b = Vector3.right, c = new Vector3(1, 0, 1), d = new Vector3(5, 0, 5);
			Edge ab = new Edge(a, b), ba = new Edge(b, a), bc = new Edge(b, c), cd = new Edge(c, d);
			Assert.True(ab == ba);
			Assert.False(ab == bc);
			Assert.Equal(1f, ab.length);

			// The edge itself, its reversed copy ba and edges sharing no end with it (cd) are not
			// kept as neighbours.
			ab.SetNeighbors(new List<Edge> { ab, ba, bc, cd });
			bc.SetNeighbors(new List<Edge> { ab, bc, cd });
			Assert.Equal(new[] { bc }, ab.neighbors);
			Assert.Equal(b, ab.GetCommonPoint(bc));
			// When the edges share no point, the result is Vector3.zero.
			Assert.Equal(Vector3.zero, ab.GetCommonPoint(cd));

			// The merge keeps the unshared ends a and c, so the length becomes √2 for (0,0,0) to
			// (1,0,1). The neighbour cd is taken over from bc, and bc itself is dropped.
			ab.Merge(bc);
			Assert.Equal(a, ab.A);
			Assert.Equal(c, ab.B);
			Assert.Equal(Mathf.Sqrt(2f), ab.length, 5);
			Assert.Contains(cd, ab.neighbors);
			Assert.DoesNotContain(bc, ab.neighbors);
		}

		[Fact]
		public void TransformDataRestoresTheLocalScaleUnderAScaledParent()
		{
			var parent = new GameObject("Shelf").transform;
			parent.localScale = new Vector3(2, 2, 2);
			var item = new GameObject("Box").transform;
			item.SetParent(parent, false);
			// The local scale of 1 is captured under a parent scaled ×2. With animated off,
			// Restore takes effect at once and puts back the local scale, not the world scale of
			// 2.
			var data = new ZALRAZO.Core.Unity.TransformData(item) { animated = false };
			item.localScale = new Vector3(5, 5, 5);

			data.Restore();

			Assert.Equal(Vector3.one, item.localScale);
		}
	}
}
