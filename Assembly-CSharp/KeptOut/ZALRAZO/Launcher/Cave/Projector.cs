/*
 * Holds the configuration and last known state of one projector, polled through PJLink and legacy
 * command sets. Each command family has its own QueryState, and UIProjector reads both ready flags
 * to decide whether to show the projector as busy. Power and error fields start as Unknown or
 * NotAvailable, and the lamp lists start null until something assigns them. PowerOff, PowerOn and
 * Resync only raise request flags, and nothing in this class clears those flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.PJLink.Commands;

namespace ZALRAZO.Launcher.Cave
{
    [Serializable]
    public class Projector
    {
        /// <summary>
        /// Values 1 to 7 are read requests and values 101 to 103 are actions that change the
        /// projector. Waiting (0) is the value a new QueryState starts with.
        /// </summary>
        public enum Query
        {
            Waiting = 0,
            GetPowerStatus = 1,
            GetProjectorName = 2,
            GetManufacturerName = 3,
            GetProductName = 4,
            GetErrorStatus = 5,
            GetLampStatus = 6,
            GetInputStatus = 7,
            SetPowerOn = 101,
            SetPowerOff = 102,
            RunSync = 103,
        };

        /// <summary>
        /// Progress of one command channel: the query it is on, and whether it is free for a new
        /// one.
        /// </summary>
        [Serializable]
        public class QueryState
        {
            public Query query = 0;
            /// <summary>
            /// Starts true, so a freshly created projector is not shown as busy.
            /// </summary>
            public bool ready = true;
        };

        public string id;
        public string ip;

        /// <summary>
        /// The PJLink and legacy channels are tracked separately, and the projector counts as busy
        /// while either one is not ready.
        /// </summary>
        public QueryState pjLink = new QueryState();
        public QueryState pjLegacy = new QueryState();

        private string _hostName = String.Empty;
        private string _name = String.Empty;
        private string _productName = String.Empty;
        private string _manufacturerName = String.Empty;
        private PowerCommand.PowerStatus _powerStatus = PowerCommand.PowerStatus.Unknown;
        private ZALRAZO.PJLegacy.Commands.PowerCommand.PowerStatus _legacyPowerStatus = ZALRAZO.PJLegacy.Commands.PowerCommand.PowerStatus.Unknown;
        private int _numOfLamps;
        /// <summary>
        /// Stays null until assigned, so readers must null-check it, as UIProjector does with
        /// multiLampHours.
        /// </summary>
        private List<LampStatusCommand.Status> _multiLampStatus;
        private List<int> _multiLampHours;
        /// <summary>
        /// Each error category defaults to NotAvailable until a status is stored.
        /// </summary>
        ErrorStatusCommand.Status _fanStatus = ErrorStatusCommand.Status.NotAvailable;
        ErrorStatusCommand.Status _lampStatus = ErrorStatusCommand.Status.NotAvailable;
        ErrorStatusCommand.Status _coverStatus = ErrorStatusCommand.Status.NotAvailable;
        ErrorStatusCommand.Status _filterStatus = ErrorStatusCommand.Status.NotAvailable;
        ErrorStatusCommand.Status _otherStatus = ErrorStatusCommand.Status.NotAvailable;
        private InputCommand.InputType _input;
        private int _inputPort;
        /// <summary>
        /// Request flags set by PowerOff, PowerOn and Resync. They stay true after a call because
        /// this class never resets them.
        /// </summary>
        public bool powerOffQuery = false;
        public bool powerOnQuery = false;
        public bool resyncQuery = false;

        public string hostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string productName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        public string manufacturerName
        {
            get { return _manufacturerName; }
            set { _manufacturerName = value; }
        }
        public PowerCommand.PowerStatus powerStatus
        {
            get { return _powerStatus; }
            set { _powerStatus = value; }
        }
        public PJLegacy.Commands.PowerCommand.PowerStatus legacyPowerStatus
        {
            get { return _legacyPowerStatus; }
            set { _legacyPowerStatus = value; }
        }
        public int numOfLamps
        {
            get { return _numOfLamps; }
            set { _numOfLamps = value; }
        }
        public List<LampStatusCommand.Status> multiLampStatus
        {
            get { return _multiLampStatus; }
            set { _multiLampStatus = value; }
        }
        public List<int> multiLampHours
        {
            get { return _multiLampHours; }
            set { _multiLampHours = value; }
        }
        public ErrorStatusCommand.Status fanStatus
        {
            get { return _fanStatus; }
            set { _fanStatus = value; }
        }
        public ErrorStatusCommand.Status lampStatus
        {
            get { return _lampStatus; }
            set { _lampStatus = value; }
        }
        public ErrorStatusCommand.Status coverStatus
        {
            get { return _coverStatus; }
            set { _coverStatus = value; }
        }
        public ErrorStatusCommand.Status filterStatus
        {
            get { return _filterStatus; }
            set { _filterStatus = value; }
        }
        public ErrorStatusCommand.Status otherStatus
        {
            get { return _otherStatus; }
            set { _otherStatus = value; }
        }
        public InputCommand.InputType input
        {
            get { return _input; }
            set { _input = value; }
        }
        public int inputPort
        {
            get { return _inputPort; }
            set { _inputPort = value; }
        }

        public void PowerOff()
        {
            powerOffQuery = true;
        }
        public void PowerOn()
        {
            powerOnQuery = true;
        }
        public void Resync()
        {
            resyncQuery = true;
        }

        /// <summary>
        /// Formats as id then ip in brackets, so id "A" and ip "B" give "A[B]".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}[{1}]", id, ip);
        }
    }
}
