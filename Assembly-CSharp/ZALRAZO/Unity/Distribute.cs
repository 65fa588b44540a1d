using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// Spreads transforms at equal steps from the first to the last one, on the axes set (non-zero) in the axis mask.
	/// </summary>
	public static class Distribute
	{
		public enum SortAxis { None, X, Y, Z }

		public struct Result
		{
			public Vector3 min;
			public Vector3 max;
			public Vector3 distanceBetween;
		}

		public static Result Position(Transform reference, Transform[] transforms, SortAxis sortAxis, Vector3 axisMask)
		{
			// OrderBy returns a new array, so the caller's array keeps its order. After sorting,
			// the first and last transforms are the ends on the sort axis.
			if (sortAxis != SortAxis.None)
				transforms = transforms.OrderBy(t => sortAxis == SortAxis.X ? t.position.x : sortAxis == SortAxis.Y ? t.position.y : t.position.z).ToArray();

			// The bounds start at the reference position, so they always include it, even when
			// transforms is empty.
			Result result = new Result { min = reference.position, max = reference.position };
			foreach (Transform t in transforms)
			{
				Vector3 p = t.position;
				result.min = new Vector3(Mathf.Min(result.min.x, p.x), Mathf.Min(result.min.y, p.y), Mathf.Min(result.min.z, p.z));
				result.max = new Vector3(Mathf.Max(result.max.x, p.x), Mathf.Max(result.max.y, p.y), Mathf.Max(result.max.z, p.z));
			}

			// With fewer than two transforms there is no step, so distanceBetween stays zero and
			// nothing moves.
			if (transforms.Length < 2)
				return result;

			Vector3 first = transforms[0].position;
			// Example: the first transform at x=0, the last at x=9 and four transforms give a step
			// of 3. The two middle ones go to 3 and 6.
			result.distanceBetween = (transforms[transforms.Length - 1].position - first) / (transforms.Length - 1);
			// The first and last transforms are never moved. Only axes with a non-zero mask take
			// the target value.
			for (int i = 1; i < transforms.Length - 1; i++)
			{
				Vector3 p = transforms[i].position, target = first + result.distanceBetween * i;
				transforms[i].position = new Vector3(axisMask.x != 0 ? target.x : p.x, axisMask.y != 0 ? target.y : p.y, axisMask.z != 0 ? target.z : p.z);
			}

			return result;
		}
	}
}
