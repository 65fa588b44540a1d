/*
 * Holds replay state: a read-only tick, a settable float ratio, and Clear.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IReplayData
	{
		void Clear();

		long tick { get; }

		float ratio { get; set; }
	}
}
