// Stand-in for Unity's UnityEngine.Random: pseudo-random numbers over System.Random.
namespace UnityEngine {
	public static class Random {
		static readonly System.Random rnd = new System.Random();

		/// <summary>
		/// Never 1 here, nor the max of Range(float), unlike Unity, whose float ends are both
		/// inclusive.
		/// </summary>
		public static float value => (float)rnd.NextDouble();
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
		public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? rnd.Next(minInclusive, maxExclusive) : minInclusive;
		public static Vector2 insideUnitCircle {
			get {
				double a = rnd.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(rnd.NextDouble());
				return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
			}
		}
	}
}
