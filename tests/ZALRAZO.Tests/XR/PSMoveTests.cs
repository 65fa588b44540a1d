using System;
using PSMove;
using UnityEngine;
using Xunit;
using ZALRAZO.Unity.XR.Cave;

namespace ZALRAZO.Tests.XR
{
	// Needs the stubs/PSMove project referenced by the test project.
	[Collection("PlayerLoop")]
	public class PSMoveTests : IDisposable
	{
		/// <summary>
		/// Resetting on both construction and Dispose gives each test a fresh simulated player
		/// loop. The "PlayerLoop" collection keeps the classes that share that static loop from
		/// running in parallel.
		/// </summary>
		public PSMoveTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void PSMoveClientReadsAPadPacketFromThePadService()
		{
			using (PadServer server = new PadServer())
			{
				server.SetPad(1, (byte)DsState.Connected, (byte)DsBattery.High, (byte)DsConnection.BTH, (byte)DsModel.DS3, new byte[] { 0, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E });
				PSMoveClient client = new GameObject("PSMove").AddComponent<PSMoveClient>();
				PlayerLoop.RunFrame();

				// Start returns null, because the server has sent no packet yet.
				Assert.Null(client.Poll(PollState.Start));
				server.SendPad(1);
				DsPacket packet = client.Poll(PollState.Running);
				client.Poll(PollState.Stop);

				// The server's slot 1 comes back as DsPadId.Two.
				Assert.Equal(DsPadId.Two, packet.Detail.pad);
				Assert.Equal(DsBattery.High, packet.Detail.charge);
				// The six address bytes come back as colon-separated, uppercase hex pairs.
				Assert.Equal("00:1A:2B:3C:4D:5E", packet.Detail.local);
				Assert.Equal(DsConnection.BTH, client.Detail(DsPadId.Two).mode);
			}
		}
	}
}
