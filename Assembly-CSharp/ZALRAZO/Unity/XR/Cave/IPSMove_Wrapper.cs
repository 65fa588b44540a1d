/*
 * Declares a wrapper contract for promoting a pad, reading its detail, and polling a packet by
 * state.
 */
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.Cave
{
    public interface IPSMove_Wrapper : IGameObject, IActivable
    {
        // emulate PSMove class
        void Promote(DsPadId Pad);

        DsDetail GetDetail(DsPadId id);

        DsPacket Poll(PollState state);
    }
}
