/*
 * Polls a list of projectors over PJLink and copies each reply into the matching Projector object.
 * Each time the update interval passes, UpdateStatus sends one command to every projector that has
 * no command in flight. A pending power-on or power-off request goes first; otherwise the command
 * is the next query in a fixed order (power, name, manufacturer, product, error status, lamps,
 * input). DoUpdate later empties the inherited _results list under a lock. It writes successful
 * values into the projector, marks the projector ready again and moves it to the next query. The
 * sequence wraps back to power status after the input query.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using PJLinkConnection = ZALRAZO.PJLink.PJLinkConnection;

namespace ZALRAZO.Launcher.Cave
{
    /// <summary>
    /// Keeps at most one command in flight per projector. The projector's pjLink.ready flag is
    /// cleared when a command is sent and set again only when that command's result is taken from
    /// _results.
    /// </summary>
    internal class PJLink : PJCommunication<PJLinkConnection>
    {
        /// <summary>
        /// Master switch for polling. It defaults to false, so DoUpdate does nothing at all,
        /// neither sending nor draining results, until another class sets it to true.
        /// </summary>
        public bool ready;

        internal PJLink(List<Projector> projectors, float updateTime = 1f) : base(projectors, updateTime)
        {
        }

        /// <summary>
        /// Called with the current time in seconds. It first sends a new round of commands if the
        /// interval has passed. It then applies whatever results have arrived, so replies are
        /// handled even on calls that send nothing.
        /// </summary>
        internal override void DoUpdate(float realtimeSinceStartup)
        {
            if (!ready) return;

            // Example: with _updateTime 1, _lastTime 10.0 and a current time of 11.2, a round is
            // sent and _lastTime becomes 11.2. Because the interval is measured from the actual
            // send time, any lateness carries into the next interval.
            if (realtimeSinceStartup - _lastTime > _updateTime)
            {
                UpdateStatus();

                _lastTime = realtimeSinceStartup;
            }

            // TryEnter does not block. If _results is locked elsewhere, this call skips draining,
            // and the results stay in the list for a later call.
            if (Monitor.TryEnter(_results))
            {
                try
                {
                    if (_results.Count > 0)
                    {
                        // Each entry holds the command that was sent, the response code and the
                        // Projector it was sent to.
                        foreach (var (command, response, data) in _results)
                        {
                            // Only OK replies copy values into the projector. A failed reply still
                            // runs the ready and advance steps below, so that query is skipped
                            // until the next cycle rather than retried.
                            if (response == PJ.Command.Response.OK)
                            {
                                if (command is ZALRAZO.PJLink.Commands.ProjectorNameCommand)
                                {
                                    data.name = (command as ZALRAZO.PJLink.Commands.ProjectorNameCommand)?.name;
                                }
                                else
                                if (command is ZALRAZO.PJLink.Commands.ManufacturerNameCommand)
                                {
                                    data.manufacturerName = (command as ZALRAZO.PJLink.Commands.ManufacturerNameCommand)?.manufacturer;
                                }
                                else
                                if (command is ZALRAZO.PJLink.Commands.ProductNameCommand)
                                {
                                    data.productName = (command as ZALRAZO.PJLink.Commands.ProductNameCommand)?.productName;
                                }
                                else
                                if (command is ZALRAZO.PJLink.Commands.ErrorStatusCommand)
                                {
                                    data.fanStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).fanStatus;
                                    data.lampStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).lampStatus;
                                    data.coverStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).coverStatus;
                                    data.filterStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).filterStatus;
                                    data.otherStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).otherStatus;
                                }
                                else
                                if (command is ZALRAZO.PJLink.Commands.PowerCommand)
                                {
                                    data.powerStatus = (command as ZALRAZO.PJLink.Commands.PowerCommand).status;
                                }
                                else
                                if (command is ZALRAZO.PJLink.Commands.LampStatusCommand)
                                {
                                    // The lamp lists are taken by reference from the command
                                    // object, replacing the projector's previous lists rather than
                                    // being copied into them.
                                    data.multiLampStatus = (command as ZALRAZO.PJLink.Commands.LampStatusCommand).statusList;
                                    data.multiLampHours =(command as ZALRAZO.PJLink.Commands.LampStatusCommand).hoursList;
                                    data.numOfLamps = (command as ZALRAZO.PJLink.Commands.LampStatusCommand).numOfLamps;

                                    string str = "\n\tMultiLamp:";

                                    for (int i = 0; i < data.multiLampStatus.Count; i++)
                                    {
                                        str += string.Format("\n\t{0}:{1} {2} hour(s)", i + 1, data.multiLampStatus[i], data.multiLampHours[i]);
                                    }
                                }

                                if (command is ZALRAZO.PJLink.Commands.InputCommand)
                                {
                                    data.input = (command as ZALRAZO.PJLink.Commands.InputCommand).input;
                                    data.inputPort = (command as ZALRAZO.PJLink.Commands.InputCommand).port;
                                }
                            }

                            // Frees the projector for the next send and advances its query.
                            // Example: after GetInputStatus (7) the value becomes 8, which is past
                            // the last query, so it is reset to Waiting. After SetPowerOn (101) or
                            // SetPowerOff (102) the increment also exceeds 7, so the poll restarts
                            // from the beginning.
                            data.pjLink.ready = true;
                            data.pjLink.query++;
                            if (data.pjLink.query > Projector.Query.GetInputStatus)
                            {
                                data.pjLink.query = Projector.Query.Waiting;
                            }
                        }
                        // Cleared while the lock is still held, so no result is applied twice.
                        _results.Clear();
                    }
                }
                finally
                {
                    Monitor.Exit(_results);
                }
            }
        }

        /// <summary>
        /// Clears the projector's ready flag before the base class sends the command. As a result,
        /// UpdateStatus skips this projector until the reply has been processed in DoUpdate.
        /// </summary>
        protected override void SendAsyncCommand(Projector projector, PJLinkConnection c, PJ.Command cmd)
        {
            projector.pjLink.ready = false;
            base.SendAsyncCommand(projector, c, cmd);
        }

        /// <summary>
        /// Sends at most one command per projector per call. Projectors still waiting on a reply
        /// are skipped, so a slow projector does not receive queued duplicates.
        /// </summary>
        internal void UpdateStatus()
        {
            foreach (var projector in _projectors)
            {
                // The connection is built from the projector's current ip on every call, so a
                // changed ip is used on the next round.
                PJLinkConnection c = new PJLinkConnection(projector.ip);

                if (projector.pjLink.ready)
                {
                    // Power-on is checked before power-off. Example: if both flags are set, this
                    // round sends only On. Off stays pending and is sent on the first round after
                    // the On reply has been drained.
                    if (projector.powerOnQuery)
                    {
                        SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.PowerCommand(ZALRAZO.PJLink.Commands.PowerCommand.Power.On));
                        projector.powerOnQuery = false;
                        // Setting an action value here means the increment in DoUpdate pushes the
                        // query past GetInputStatus, so the status poll restarts at GetPowerStatus
                        // after the power change.
                        projector.pjLink.query = Projector.Query.SetPowerOn;
                        continue;
                    }

                    if (projector.powerOffQuery)
                    {
                        SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.PowerCommand(ZALRAZO.PJLink.Commands.PowerCommand.Power.Off));
                        projector.powerOffQuery = false;
                        projector.pjLink.query = Projector.Query.SetPowerOff;
                        continue;
                    }


                    // Waiting is advanced in the same round, so a projector coming off a reset
                    // sends GetPowerStatus straight away rather than idling for one interval.
                    if (projector.pjLink.query == Projector.Query.Waiting)
                    {
                        projector.pjLink.query++;
                    }

                    switch (projector.pjLink.query)
                    {
                        case Projector.Query.GetPowerStatus:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.PowerCommand(ZALRAZO.PJLink.Commands.PowerCommand.Power.Inquiry));
                            break;
                        case Projector.Query.GetProjectorName:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ProjectorNameCommand());
                            break;
                        case Projector.Query.GetManufacturerName:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ManufacturerNameCommand());

                            break;
                        case Projector.Query.GetProductName:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ProductNameCommand());
                            break;
                        case Projector.Query.GetErrorStatus:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ErrorStatusCommand());
                            break;
                        case Projector.Query.GetLampStatus:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.LampStatusCommand());
                            break;
                        case Projector.Query.GetInputStatus:
                            SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.InputCommand());
                            break;
                        // Any other value, such as RunSync or a leftover action value, sends
                        // nothing this round and resets to Waiting. Power status is queried on the
                        // following round.
                        default:
                            projector.pjLink.query = Projector.Query.Waiting;
                            break;
                    }
                }
            }
        }
    }
}
