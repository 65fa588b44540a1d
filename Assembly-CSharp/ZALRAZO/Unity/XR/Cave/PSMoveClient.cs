/*
 * Talks to a local pad service over UDP on the loopback address. Requests leave the server socket
 * for port 26760 and replies return on the same socket. Update periodically asks for the details
 * of pads 0 to 3 and caches them in dsDetails for GetDetail, while Rumble and Promote only send. A
 * second socket, opened and closed through Poll, receives streamed 96-byte packets on port 26761.
 * Socket errors during the refresh lengthen the poll interval by a second each until one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.Cave
{
    public class PSMoveClient : CoreMonoBehaviour, IPSMove_Wrapper
    {
        public bool debug = false;
        public float pollTime = 0.5f;

        /// <summary>
        /// Seconds added to pollTime; UpdateDetails raises it by one per socket failure and resets
        /// it to 0 on success.
        /// </summary>
        int WaitBeforeRetry = 0;
        /// <summary>
        /// Receive timeouts in milliseconds. A timed-out Receive throws a SocketException, which is
        /// what drives the back-off.
        /// </summary>
        const int SERVER_TIMEOUT = 250;
        const int CLIENT_TIMEOUT = 500;
        private string debugText;
        private float lastPoll;

        public List<DsDetail> dsDetails { get; } = new List<DsDetail>();

        private void Start()
        {
            // Without this timeout, a silent service would block the main thread on each Receive
            // in Detail.
            server.Client.ReceiveTimeout = SERVER_TIMEOUT;
        }

        private void OnGUI()
        {
            if (debug)
            {
                GUI.Label(new Rect(0,0, Screen.width, Screen.height), debugText);
            }
        }

        private void Update()
        {
            // Uses unscaled time, so changing the time scale does not stop polling. With pollTime
            // 0.5 and two failures behind it, a refresh runs only after more than 2.5 seconds.
            if(Time.unscaledTime - lastPoll > pollTime + WaitBeforeRetry)
            {
                lastPoll = Time.unscaledTime;

                UpdateDetails();

                if (debug)
                {
                    debugText = DsDebug();
                    for (int i = 1; i <= 4; i++)
                    {
                        for (int j = 0; j <= 19; j++)
                        {
                            DebugJoystickButton(j, i);
                        }
                    }
                    // Space promotes pad One, but the key is checked only on frames that also
                    // poll.
                    if (Input.GetKeyDown(KeyCode.Space))
                    {
                        Promote(DsPadId.One);
                    }
                }
            }
        }

        private string FormatJoystickButton(int buttonNum, int joystickId)
        {
            return string.Format("joystick {0} button {1}", joystickId, buttonNum);
        }

        private void DebugJoystickButton(int buttonNum, int joystickId = 1)
        {
            Input.GetKey(FormatJoystickButton(buttonNum, joystickId));
        }

        private void UpdateDetails()
        {
            // The list is cleared first, so a failure partway leaves only the pads read before it.
            // Exceptions other than SocketException are swallowed without changing the back-off.
            lock (dsDetails)
            {
                try
                {
                    dsDetails.Clear();
                    for (DsPadId i = 0; (int)i < 4; i++)
                    {
                        DsDetail info = Detail(i);
                        dsDetails.Add(info);
                    }
                    WaitBeforeRetry = 0;
                }catch(Exception e)
                {
                    if(e is SocketException)
                    {
                        WaitBeforeRetry++;
                    }
                }
            }
        }

        public DsDetail GetDetail(DsPadId id)
        {
            // Searches the list from the last refresh, not the service; it returns null when the
            // pad is absent or its request got no reply.
            DsDetail r = null;
            foreach(DsDetail d in dsDetails)
            {
                if(d != null && d.pad == id)
                {
                    r = d;
                    break;
                }
            }
            return r;
        }

        public DsDetail Detail(DsPadId Pad)
        {
            DsDetail r = null;

            // The request is the pad id followed by the Detail message code.
            byte[] Packet = { (byte)Pad, (byte)DsMessage.Detail };

            if(server.Send(Packet, Packet.Length, ipServer) == Packet.Length)
            {
                // Only a placeholder, which Receive replaces with the sender's address.
                IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, 0);
                Packet = server.Receive(ref ep);

                if(Packet.Length > 0)
                {
                    byte[] macAddress = new byte[6];
                    // Reply layout: byte 0 pad, 1 state, 2 model, 3 connection, 4 battery, and
                    // bytes 5 to 10 the six-byte MAC, so at least 11 bytes are needed. A shorter
                    // reply makes Array.Copy throw, which UpdateDetails catches without backing
                    // off.
                    Array.Copy(Packet, 5, macAddress, 0, macAddress.Length);

                    r = new DsDetail(
                        (DsPadId)Packet[0],
                        (DsState)Packet[1],
                        (DsModel)Packet[2],
                        macAddress,
                        (DsConnection)Packet[3],
                        (DsBattery)Packet[4]
                        );
                }
            }

            return r;
        }

        public string DsDebug()
        {
            // Builds up to five lines from StatusData. With fewer than five entries the indexing
            // throws and the lines built so far are returned, so three entries give three lines.
            string r = string.Empty;

            try
            {
                string[] data = StatusData();
                if(data != null && data.Length != 0)
                {
                    r = string.Format("{0}\n", data[0]);
                    r += string.Format("{0}\n", data[1]);
                    r += string.Format("{0}\n", data[2]);
                    r += string.Format("{0}\n", data[3]);
                    r += string.Format("{0}\n", data[4]);
                }
            }catch (Exception)
            {
            }

            return r;
        }

        public string[] StatusData()
        {
            string[] r = null;

            try
            {
                byte[] Packet = new byte[2];
                // Status requests use pad byte 0.
                Packet[0] = 0;
                Packet[1] = (byte)DsMessage.StatusData;
                if (server.Send(Packet, Packet.Length, ipServer) == Packet.Length)
                {
                    IPEndPoint ep = new IPEndPoint(IPAddress.Loopback, 0);
                    Packet = server.Receive(ref ep);

                    if (Packet.Length > 0)
                    {
                        // The reply is read as UTF-16 text and split on '^', dropping empty
                        // fields; null is returned on any failure, including a timeout.
                        r = Encoding.Unicode.GetString(Packet).Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("Timeout");
                    }
                }
            }
            catch (Exception)
            {
            }

            return r;
        }

        //Methods
        public bool Rumble(DsPadId Pad, byte Large, byte Small)
        {
            // Returns true once Send returns without throwing; no reply is awaited and the sent
            // byte count is not checked.
            bool r = false;

            try
            {
                byte[] Packet = { (byte)Pad, (byte)DsMessage.Rumble, Large, Small };
                server.Send(Packet, Packet.Length, ipServer);
                r = true;
            }
            catch (Exception)
            {
            }

            return r;
        }

        public void Promote(DsPadId Pad)
        {
            try
            {
                // Unlike the other commands, the pad id goes in byte 2, with byte 0 left at 0.
                byte[] Packet = { 0, (byte)DsMessage.Promote, (byte)Pad };
                server.Send(Packet, Packet.Length, ipServer);
            }
            catch (Exception)
            {
            }
        }

        public DsPacket Poll(PollState state)
        {
            // Start must come before Running yields packets: it binds the second socket to port
            // 26761 with a 500 ms timeout. Running fills a 96-byte buffer and returns what
            // DsPacket.Load gives, but a timeout or other exception returns null. Stop closes the
            // socket and nulls it, so Running does nothing until the next Start.
            DsPacket r = null;

            try
            {
                switch (state)
                {
                    case PollState.Start:
                        client = new UdpClient(ipClient);
                        client.Client.ReceiveTimeout = CLIENT_TIMEOUT;
                        break;
                    case PollState.Running:
                        if (client != null)
                        {
                            DsPacket temp = new DsPacket();
                            Byte[] packet = new Byte[96];
                            client.Client.Receive(packet);
                            r = temp.Load(packet);
                        }
                        break;
                    case PollState.Stop:
                        if (client != null)
                        {
                            client.Client.Close();
                            client = null;
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }

            return r;
        }

        //private
        private readonly IPEndPoint ipServer = new IPEndPoint(IPAddress.Loopback, 26760);
        private readonly UdpClient server = new UdpClient();
        private readonly IPEndPoint ipClient = new IPEndPoint(IPAddress.Loopback, 26761);
        /// <summary>
        /// Replaced by Poll(Start) with a socket bound to ipClient.
        /// </summary>
        private UdpClient client = new UdpClient();
        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // Looked up lazily; if no ILogging is registered the field stays null and the
                // lookup repeats on the next access.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "USER_INPUT");
                    }
                }

                return _logger;
            }
        }

        // Emitter method for static type
        [Conditional("DEBUG_USER_INPUT")]
        public static void Log(string format, params object[] paramList) => logger.Info(format, paramList);
        /// <summary>
        /// As with Log, these calls and the evaluation of their arguments are compiled out unless
        /// DEBUG_USER_INPUT is defined where they are called.
        /// </summary>
        [Conditional("DEBUG_USER_INPUT")]
        public static void LogWarning(string format, params object[] paramList) => logger.Warn(format, paramList);
        [Conditional("DEBUG_USER_INPUT")]
        public static void LogError(string format, params object[] paramList) => logger.Error(format, paramList);
        [Conditional("DEBUG_USER_INPUT")]
        public static void LogException(Exception exception, string format, params object[] paramList) => logger.Exception(exception, format, paramList);

    }
}
