using System.Collections.Generic;
using System.IO;
using ZALRAZO.PJ;

namespace ZALRAZO.PJLink
{
    /// <summary>
    /// PJLink class 1 (TCP, port 4352): the projector greets with "PJLINK 0" (no password) or
    /// "PJLINK 1 random" (password asked), then answers "%1POWR ?" with "%1POWR=1", or ERR1..ERR4.
    /// </summary>
    public class PJLinkConnection : ConnectionBase
    {
        public PJLinkConnection(string ip) : base(ip, 4352)
        {
        }

        /// <summary>
        /// The greeting is read first on every exchange, so each command needs a fresh connection.
        /// </summary>
        protected override Command.Response Exchange(Stream stream, Command cmd)
        {
            // A closed stream (null) or any greeting not starting "PJLINK " is a communication
            // error.
            string greeting = ReadLine(stream);
            if (greeting == null || !greeting.StartsWith("PJLINK "))
                return Command.Response.CommunicationError;

            // No password is known here, so a projector asking for one refuses every command.
            if (greeting.StartsWith("PJLINK 1") || greeting == "PJLINK ERRA")
                return Command.Response.AuthenticationError;

            WriteLine(stream, "%1" + cmd.request);
            string answer = ReadLine(stream);
            // Expected prefix is "%1", the four-letter command and "=": "POWR ?" expects
            // "%1POWR=". The answer is upper-cased only for this check, so the value after it
            // keeps its case.
            string head = "%1" + cmd.request.Substring(0, 4) + "=";
            // The authentication refusal can also arrive after the command.
            if (answer == "PJLINK ERRA")
                return Command.Response.AuthenticationError;
            if (answer == null || !answer.ToUpperInvariant().StartsWith(head))
                return Command.Response.CommunicationError;

            // ERR1..ERR4 are mapped before Parse, so a command's Parse never receives them.
            string value = answer.Substring(head.Length);
            switch (value)
            {
                case "ERR1": return Command.Response.UndefinedCommand;
                case "ERR2": return Command.Response.OutOfParameter;
                case "ERR3": return Command.Response.UnavailableTime;
                case "ERR4": return Command.Response.ProjectorFailure;
            }
            // A value that Parse rejects is reported as a communication error.
            return cmd.Parse(value) ? Command.Response.OK : Command.Response.CommunicationError;
        }
    }
}

namespace ZALRAZO.PJLink.Commands
{
    public class PowerCommand : Command
    {
        public enum Power
        {
            Off = 0,
            On = 1,
            Inquiry
        }

        public enum PowerStatus
        {
            Off = 0,
            On = 1,
            Cooling = 2,
            Warmup = 3,
            Error,
            Disable
        }

        readonly Power _power;

        /// <summary>
        /// Stays Error until a Parse succeeds.
        /// </summary>
        public PowerStatus status { get; private set; } = PowerStatus.Error;

        public PowerCommand(Power power)
        {
            _power = power;
        }

        /// <summary>
        /// "POWR 1" turns the projector on, "POWR 0" off, and "POWR ?" asks for its state.
        /// </summary>
        internal override string request => _power == Power.Inquiry ? "POWR ?" : "POWR " + (int)_power;

        /// <summary>
        /// A power order is answered "OK" and sets the status it asked for.
        /// </summary>
        internal override bool Parse(string answer)
        {
            if (_power != Power.Inquiry)
            {
                if (answer != "OK")
                    return false;
                // Works because Power.Off and On share the values 0 and 1 with PowerStatus.Off and
                // On.
                status = (PowerStatus)_power;
                return true;
            }
            // An inquiry accepts a single digit 0..3, mapped straight onto PowerStatus. Error and
            // Disable never come from an answer.
            if (answer.Length != 1 || answer[0] < '0' || answer[0] > '3')
                return false;
            status = (PowerStatus)(answer[0] - '0');
            return true;
        }
    }

    public class ProjectorNameCommand : Command
    {
        public string name { get; private set; }
        internal override string request => "NAME ?";
        internal override bool Parse(string answer) { name = answer; return true; }
    }

    public class ManufacturerNameCommand : Command
    {
        public string manufacturer { get; private set; }
        internal override string request => "INF1 ?";
        internal override bool Parse(string answer) { manufacturer = answer; return true; }
    }

    public class ProductNameCommand : Command
    {
        public string productName { get; private set; }
        internal override string request => "INF2 ?";
        internal override bool Parse(string answer) { productName = answer; return true; }
    }

    /// <summary>
    /// Six digits, 0 OK, 1 warning, 2 error: fan, lamp, temperature, cover, filter, other.
    /// </summary>
    public class ErrorStatusCommand : Command
    {
        public enum Status
        {
            OK = 0,
            Warning = 1,
            Error = 2
        }

        public Status fanStatus { get; private set; }
        public Status lampStatus { get; private set; }
        public Status coverStatus { get; private set; }
        public Status filterStatus { get; private set; }
        public Status otherStatus { get; private set; }

        internal override string request => "ERST ?";

        internal override bool Parse(string answer)
        {
            // A wrong length or any digit outside 0..2 rejects the whole answer and leaves the
            // previous statuses.
            if (answer.Length != 6)
                return false;
            foreach (char c in answer)
            {
                if (c < '0' || c > '2')
                    return false;
            }
            fanStatus = (Status)(answer[0] - '0');
            lampStatus = (Status)(answer[1] - '0');
            coverStatus = (Status)(answer[3] - '0');
            filterStatus = (Status)(answer[4] - '0');
            otherStatus = (Status)(answer[5] - '0');
            return true;
        }
    }

    /// <summary>
    /// Pairs of lamp hours and lamp state, e.g. "1200 1 950 0".
    /// </summary>
    public class LampStatusCommand : Command
    {
        public enum Status
        {
            Off = 0,
            On = 1
        }

        public List<Status> statusList { get; } = new List<Status>();
        public List<int> hoursList { get; } = new List<int>();
        public int numOfLamps => statusList.Count;

        internal override string request => "LAMP ?";

        internal override bool Parse(string answer)
        {
            // "1200 1 950 0" gives hours [1200, 950], statuses [On, Off] and numOfLamps 2. An odd
            // count rejects, and a bad pair rejects after the pairs before it were added.
            string[] values = answer.Split(' ');
            if (values.Length % 2 != 0)
                return false;
            for (int i = 0; i < values.Length; i += 2)
            {
                if (!int.TryParse(values[i], out int hours) || (values[i + 1] != "0" && values[i + 1] != "1"))
                    return false;
                hoursList.Add(hours);
                statusList.Add((Status)(values[i + 1][0] - '0'));
            }
            return true;
        }
    }

    /// <summary>
    /// Two digits: the input type, then its port, e.g. "31" for the first digital input.
    /// </summary>
    public class InputCommand : Command
    {
        public enum InputType
        {
            RGB = 1,
            Video = 2,
            Digital = 3,
            Storage = 4,
            Network = 5
        }

        public InputType input { get; private set; }
        public int port { get; private set; }

        internal override string request => "INPT ?";

        internal override bool Parse(string answer)
        {
            // Type 1..5, port 1..9: "31" gives Digital, port 1.
            if (answer.Length != 2 || answer[0] < '1' || answer[0] > '5' || answer[1] < '1' || answer[1] > '9')
                return false;
            input = (InputType)(answer[0] - '0');
            port = answer[1] - '0';
            return true;
        }
    }
}
