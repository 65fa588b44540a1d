/*
 * Holds one projector's settings, its last reported state and its pending requests. id and ip
 * identify the projector. The private fields cache values written by the pollers from command
 * replies, and the public properties expose them to the UI. PowerOn, PowerOff and Resync only set
 * request flags, which a poller reads and clears on a later round. QueryState tracks which query
 * comes next and whether a command is in flight, with one instance for each command set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PowerCommand = ZALRAZO.PJLink.Commands.PowerCommand;
using LegacyPowerCommand = ZALRAZO.PJLegacy.Commands.PowerCommand;
using ErrorStatusCommand = ZALRAZO.PJLink.Commands.ErrorStatusCommand;
using LampStatusCommand = ZALRAZO.PJLink.Commands.LampStatusCommand;
using InputCommand = ZALRAZO.PJLink.Commands.InputCommand;

namespace ZALRAZO.Launcher.Cave
{
    [Serializable]
    public class Projector
    {
        public string id;
        public string ip;

        string _hostName = string.Empty;
        string _name = string.Empty;
        string _productName = string.Empty;
        string _manufacturerName = string.Empty;
        /// <summary>
        /// Power state starts as Error, and each status below starts as Warning, until the first
        /// successful reply overwrites them. An unreached projector therefore never appears
        /// healthy.
        /// </summary>
        PowerCommand.PowerStatus _powerStatus = PowerCommand.PowerStatus.Error;
        LegacyPowerCommand.PowerStatus _legacyPowerStatus = LegacyPowerCommand.PowerStatus.Error;
        int _numOfLamps;
        /// <summary>
        /// Both lamp lists stay null until the first lamp status reply, and each reply replaces
        /// them wholesale.
        /// </summary>
        List< LampStatusCommand.Status > _multiLampStatus;
        List< int > _multiLampHours;
        ErrorStatusCommand.Status _fanStatus = ErrorStatusCommand.Status.Warning;
        ErrorStatusCommand.Status _lampStatus = ErrorStatusCommand.Status.Warning;
        ErrorStatusCommand.Status _coverStatus = ErrorStatusCommand.Status.Warning;
        ErrorStatusCommand.Status _filterStatus = ErrorStatusCommand.Status.Warning;
        ErrorStatusCommand.Status _otherStatus = ErrorStatusCommand.Status.Warning;
        InputCommand.InputType _input;
        int _inputPort;

        /// <summary>
        /// Values 1 to 7 are the poll order. The poller moves through them with ++ and resets to
        /// Waiting once the value passes GetInputStatus, so inserting a query means renumbering the
        /// ones after it.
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

            /// <summary>
            /// One-off actions are numbered well above the poll range, so incrementing them after a
            /// reply always exceeds GetInputStatus and returns the state to Waiting.
            /// </summary>
            SetPowerOn = 101,
            SetPowerOff = 102,
            RunSync = 103,

        }
        /// <summary>
        /// query is the next step for one command set. ready is false while a command is in flight.
        /// </summary>
        [Serializable]
        public class QueryState
        {
            public Query query = Query.Waiting;
            /// <summary>
            /// Starts true so the very first poll round can send.
            /// </summary>
            public bool ready = true;
        }
        public QueryState pjLink = new QueryState();
        /// <summary>
        /// Kept separate from pjLink. The PJLink poller reads and writes only pjLink.
        /// </summary>
        public QueryState pjLegacy = new QueryState();
        /// <summary>
        /// Request flags set by the methods below. The PJLink poller clears powerOnQuery and
        /// powerOffQuery when it sends the matching command.
        /// </summary>
        public bool powerOffQuery = false;
        public bool powerOnQuery = false;
        public bool resyncQuery = false;

        public string hostName
        {
            get => _hostName;
            set => _hostName = value;
        }
        public string name
        {
            get => _name;
            set => _name = value;
        }
        public string productName
        {
            get => _productName;
            set => _productName = value;
        }
        public string manufacturerName
        {
            get => _manufacturerName;
            set => _manufacturerName = value;
        }

        public PowerCommand.PowerStatus powerStatus
        {
            get => _powerStatus;
            set => _powerStatus = value;
        }

        public LegacyPowerCommand.PowerStatus legacyPowerStatus
        {
            get => _legacyPowerStatus;
            set => _legacyPowerStatus = value;
        }
        public int numOfLamps
        {
            get => _numOfLamps;
            set => _numOfLamps = value;
        }
        public List< LampStatusCommand.Status > multiLampStatus
        {
            get => _multiLampStatus;
            set => _multiLampStatus = value;
        }
        public List< int > multiLampHours
        {
            get => _multiLampHours;
            set => _multiLampHours = value;
        }
        public ErrorStatusCommand.Status fanStatus
        {
            get => _fanStatus;
            set => _fanStatus = value;
        }
        public ErrorStatusCommand.Status lampStatus
        {
            get => _lampStatus;
            set => _lampStatus = value;
        }
        public ErrorStatusCommand.Status coverStatus
        {
            get => _coverStatus;
            set => _coverStatus = value;
        }
        public ErrorStatusCommand.Status filterStatus
        {
            get => _filterStatus;
            set => _filterStatus = value;
        }
        public ErrorStatusCommand.Status otherStatus
        {
            get => _otherStatus;
            set => _otherStatus = value;
        }

        public InputCommand.InputType input
        {
            get => _input;
            set => _input = value;
        }
        public int inputPort
        {
            get => _inputPort;
            set => _inputPort = value;
        }


        /// <summary>
        /// Only records the request. The command is sent on a later poll round once pjLink.ready is
        /// true, so calling this twice before then sends it once.
        /// </summary>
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
        /// Example: id "left" and ip "host" give "left[host]".
        /// </summary>
        public override string ToString()
        {
            return $"{id}[{ip}]";
        }
    }
}
