using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ZALRAZO.PJ
{
    /// <summary>
    /// One request to a projector: the request line it sends and how it reads the answer.
    /// </summary>
    public abstract class Command
    {
        public enum Response
        {
            OK,
            UndefinedCommand,
            OutOfParameter,
            UnavailableTime,
            ProjectorFailure,
            AuthenticationError,
            CommunicationError
        }

        internal abstract string request { get; }

        /// <summary>
        /// Reads the answer's value into the command; false when the answer is not understood.
        /// </summary>
        internal abstract bool Parse(string answer);

        public override string ToString()
        {
            return request;
        }
    }

    /// <summary>
    /// TCP link to one projector: each command opens its own connection. The address is "host" or
    /// "host:port"; without a port the protocol's default port is used.
    /// </summary>
    public abstract class ConnectionBase
    {
        const int __TIMEOUT_MS = 2000;

        readonly string _host;
        readonly int _port;

        protected ConnectionBase(string ip, int defaultPort)
        {
            int colon = ip == null ? -1 : ip.IndexOf(':');
            _host = colon > 0 && colon == ip.LastIndexOf(':') ? ip.Substring(0, colon) : ip;
            _port = _host != ip && int.TryParse(ip.Substring(colon + 1), out int port) ? port : defaultPort;
        }

        /// <summary>
        /// The callback runs on a worker thread with the command and its response.
        /// </summary>
        public void SendCommandAsync(Command cmd, Action<Command, Command.Response> callback)
        {
            Task.Run(() => callback(cmd, SendCommand(cmd)));
        }

        /// <summary>
        /// A refused, unreachable or silent projector gives CommunicationError.
        /// </summary>
        public Command.Response SendCommand(Command cmd)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(_host, _port).Wait(__TIMEOUT_MS))
                        return Command.Response.CommunicationError;

                    NetworkStream stream = client.GetStream();
                    stream.ReadTimeout = __TIMEOUT_MS;
                    stream.WriteTimeout = __TIMEOUT_MS;
                    return Exchange(stream, cmd);
                }
            }
            catch (Exception)
            {
                return Command.Response.CommunicationError;
            }
        }

        protected abstract Command.Response Exchange(Stream stream, Command cmd);

        /// <summary>
        /// Reads up to CR or LF, skipping empty lines; null when the projector closed the link.
        /// </summary>
        protected static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\r' || b == '\n')
                {
                    if (line.Length > 0)
                        return line.ToString();
                }
                else
                {
                    line.Append((char)b);
                }
            }
            return line.Length > 0 ? line.ToString() : null;
        }

        protected static void WriteLine(Stream stream, string line)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + "\r");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
