using System.IO;
using ZALRAZO.PJ;

namespace ZALRAZO.PJLegacy
{
    /// <summary>
    /// Older projectors driven over telnet (port 23): one text line per command, one line back,
    /// "ERR" when the command is refused.
    /// </summary>
    public class TelnetConnection : ConnectionBase
    {
        public TelnetConnection(string ip) : base(ip, 23)
        {
        }

        protected override Command.Response Exchange(Stream stream, Command cmd)
        {
            WriteLine(stream, cmd.request);
            string answer = ReadLine(stream);
            if (answer == null)
                return Command.Response.CommunicationError;
            if (answer.StartsWith("ERR"))
                return Command.Response.UndefinedCommand;
            return cmd.Parse(answer) ? Command.Response.OK : Command.Response.CommunicationError;
        }
    }
}

namespace ZALRAZO.PJLegacy.Commands
{
    /// <summary>
    /// Asks the projector to resynchronise on its input signal.
    /// </summary>
    public class ResyncCommand : Command
    {
        internal override string request => "RESYNC";
        internal override bool Parse(string answer) { return answer == "OK"; }
    }

    public class PowerCommand : Command
    {
        public enum PowerStatus
        {
            Off = 0,
            On = 1,
            Error
        }

        public PowerStatus status { get; private set; } = PowerStatus.Error;

        internal override string request => "POWER ?";

        internal override bool Parse(string answer)
        {
            if (answer != "POWER 0" && answer != "POWER 1")
                return false;
            status = (PowerStatus)(answer[6] - '0');
            return true;
        }
    }
}
