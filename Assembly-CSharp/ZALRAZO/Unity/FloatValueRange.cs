using System;

namespace ZALRAZO.Unity
{
	/// <summary>
	/// A value with its bounds; a bound of zero or less means no bound (see UIScreen).
	/// </summary>
	[Serializable]
	public class FloatValueRange
	{
		public float value;
		public float min;
		public float max;
	}

	/// <summary>
	/// Axis a mover turns or moves along, as local axis names (x, y, z) or directions.
	/// </summary>
	public enum MoverAxis { x, y, z, Right, Left, Up, Down, Forward, Back }
}
