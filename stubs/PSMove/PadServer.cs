// Stand-in for the PSMove/DS pad service: answers pad requests on 127.0.0.1:26760 and streams 96-byte pad packets to 127.0.0.1:26761.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace PSMove
{
	public class PadServer : IDisposable
	{
		public const int RequestPort = 26760, PadPort = 26761;
		// Request codes and packet offsets as the client reads them.
		const byte Detail = 10, StatusData = 2;
		const int Model = 89, Address = 90;

		readonly UdpClient _server = new UdpClient(new IPEndPoint(IPAddress.Loopback, RequestPort));
		readonly byte[][] _pads = new byte[4][];

		public PadServer()
		{
			Task.Run(Serve);
		}

		/// <summary>Connects pad 0..3: state 2 = connected, connection 2 = bluetooth, model 1 = DS3.</summary>
		public void SetPad(byte pad, byte state, byte battery, byte connection, byte model, byte[] mac)
		{
			byte[] p = new byte[96];
			p[0] = pad; p[1] = state; p[2] = battery; p[3] = connection;
			p[Model] = model;
			Array.Copy(mac, 0, p, Address, 6);
			_pads[pad] = p;
		}

		/// <summary>Streams the pad's packet once to the client port.</summary>
		public void SendPad(byte pad)
		{
			using (UdpClient c = new UdpClient())
				c.Send(_pads[pad], _pads[pad].Length, new IPEndPoint(IPAddress.Loopback, PadPort));
		}

		async Task Serve()
		{
			while (true)
			{
				UdpReceiveResult r;
				try { r = await _server.ReceiveAsync(); }
				catch (ObjectDisposedException) { return; }
				catch (SocketException) { return; }
				byte[] q = r.Buffer, reply = null;
				if (q.Length >= 2 && q[1] == Detail && q[0] < 4)
				{
					byte[] p = _pads[q[0]];
					reply = new byte[11];
					reply[0] = q[0];
					if (p != null)
					{
						reply[1] = p[1]; reply[2] = p[Model]; reply[3] = p[3]; reply[4] = p[2];
						Array.Copy(p, Address, reply, 5, 6);
					}
				}
				else if (q.Length >= 2 && q[1] == StatusData)
					reply = Encoding.Unicode.GetBytes("Pad service^stand-in^^");
				if (reply != null)
					await _server.SendAsync(reply, reply.Length, r.RemoteEndPoint);
			}
		}

		public void Dispose() => _server.Dispose();
	}
}
