using System;

namespace ZALRAZO.Unity.XR.Cave
{
    /// <summary>
    /// Message codes of the pad service requests, same numbers as DsQuery.
    /// </summary>
    public enum DsMessage : byte
    {
        Rumble = 1,
        StatusData = 2,
        Promote = 5,
        Detail = 10
    }

    /// <summary>
    /// One streamed pad packet; fields sit at the DsOffset positions.
    /// </summary>
    public class DsPacket
    {
        public byte[] raw { get; private set; }
        public DsDetail Detail { get; } = new DsDetail();

        public DsPacket Load(byte[] packet)
        {
            raw = packet;
            byte[] mac = new byte[6];
            Array.Copy(packet, (int)DsOffset.Address, mac, 0, mac.Length);
            Detail.Load((DsPadId)packet[(int)DsOffset.Pad], (DsState)packet[(int)DsOffset.State], (DsModel)packet[(int)DsOffset.Model],
                mac, (DsConnection)packet[(int)DsOffset.Connection], (DsBattery)packet[(int)DsOffset.Battery]);
            return this;
        }
    }
}
