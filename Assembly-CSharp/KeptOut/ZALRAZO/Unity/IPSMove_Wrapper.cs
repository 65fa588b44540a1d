/*
 * Declares how to promote a DsPadId, read its DsDetail, and poll a DsPacket for a given PollState.
 */
namespace ZALRAZO.Unity
{
	public interface IPSMove_Wrapper
	{
		void Promote(ZALRAZO.Unity.PSMove.DsPadId Pad);

		ZALRAZO.Unity.PSMove.DsDetail GetDetail(ZALRAZO.Unity.PSMove.DsPadId id);

		ZALRAZO.Unity.PSMove.DsPacket Poll(ZALRAZO.Unity.PSMove.PollState state);
	}
}
