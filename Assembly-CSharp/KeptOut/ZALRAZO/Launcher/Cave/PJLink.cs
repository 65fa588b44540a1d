/*
 * Drives a PJLink status cycle for every projector in the sibling Projectors list once ready is
 * set. On each poll interval, UpdateStatus sends at most one command to each projector whose
 * channel is idle: a pending power-on or power-off request first, otherwise the status query that
 * the projector's query field points at. Reply callbacks append to the shared results list under
 * its lock. Update drains that list, copies the fields of each successful reply onto the
 * projector, marks the channel idle and steps query to the next status query. After the
 * input-status step, the cycle wraps to Waiting and starts again.
 */
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Threading;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Launcher.Cave
{
    public class PJLink : MonoBehaviour
    {
        /// <summary>
        /// Gates both polling and reply draining in Update. While it is false, Update sends
        /// nothing, and replies that are already in flight stay queued in results.
        /// </summary>
        [HideInInspector]
        [NonSerialized]
        public bool ready = false;

        public float updateTime = 1.0f;
        private float lastTime = 0.0f;

        /// <summary>
        /// Fetched from the sibling Projectors component on every access.
        /// </summary>
        private List<Projector> projectors
        {
            get
            {
                return GetComponent<Projectors>().projectors;
            }

        }

        [ContextMenu("Power On All")]
        public void PowerOnAll()
        {
            foreach (var p in projectors)
            {
                p.PowerOn();
            }
        }

        [ContextMenu("Power Off All")]
        public void PowerOffAll()
        {
            foreach (var p in projectors)
            {
                p.PowerOff();
            }
        }

        protected void Update()
        {
            if (!ready)
                return;

            // Periodic Update
            if (Time.realtimeSinceStartup - lastTime > updateTime)
            {
                // Real time ignores timeScale. lastTime is stamped after the sends, so each
                // interval counts from the end of the previous poll.
                UpdateStatus();
                lastTime = Time.realtimeSinceStartup;
            }

            // TryEnter does not block: if a callback holds the list right now, draining moves to a
            // later frame instead of stalling this one.
            if (Monitor.TryEnter(results))
            {
                try
                {
                    if (results.Count > 0)
                    {

                        foreach (var r in results)
                        {
                            var command = r.Item1;
                            var status = r.Item2;
                            var projector = r.Item3;

                            if (status == PJ.Command.Response.OK)
                            {
                                // Log and LogError calls are compiled out unless DEBUG_PJLINK is
                                // defined, so reply logging only happens when that symbol is set.
                                Log("{0} -> {1}:{2}", projector, command, status);
                                

                                if (command is ZALRAZO.PJLink.Commands.ProjectorNameCommand)
                                {

                                    projector.name = (command as ZALRAZO.PJLink.Commands.ProjectorNameCommand).name;
                                }
                                else if (command is ZALRAZO.PJLink.Commands.ManufacturerNameCommand)
                                {
                                    projector.manufacturerName = (command as ZALRAZO.PJLink.Commands.ManufacturerNameCommand).manufacturer;
                                }
                                else if (command is ZALRAZO.PJLink.Commands.ProductNameCommand)
                                {
                                    projector.productName = (command as ZALRAZO.PJLink.Commands.ProductNameCommand).productName;
                                }
                                else if (command is ZALRAZO.PJLink.Commands.ErrorStatusCommand)
                                {
                                    // A single error-status reply fills all five health fields at
                                    // once.
                                    projector.fanStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).fanStatus;
                                    projector.lampStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).lampStatus;
                                    projector.coverStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).coverStatus;
                                    projector.filterStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).filterStatus;
                                    projector.otherStatus = (command as ZALRAZO.PJLink.Commands.ErrorStatusCommand).otherStatus;
                                }
                                else if (command is ZALRAZO.PJLink.Commands.PowerCommand)
                                {
                                    projector.powerStatus = (command as ZALRAZO.PJLink.Commands.PowerCommand).status;
                                }
                                else if (command is ZALRAZO.PJLink.Commands.LampStatusCommand)
                                {
                                    projector.multiLampStatus = (command as ZALRAZO.PJLink.Commands.LampStatusCommand).statusList;
                                    projector.multiLampHours = (command as ZALRAZO.PJLink.Commands.LampStatusCommand).hoursList;
                                    projector.numOfLamps = (command as ZALRAZO.PJLink.Commands.LampStatusCommand).numOfLamps;
                                    var multiLampText = "\n\tMultiLamp:";
                                    // The loop reads multiLampHours at the same index as
                                    // multiLampStatus, so the hours list must be at least as long
                                    // as the status list.
                                    for (int ii = 0; ii < projector.multiLampStatus.Count; ii++) {
                                        multiLampText +=  String.Format("\n\t{0}:{1} {2} hour(s)",ii+1, projector.multiLampStatus[ii], projector.multiLampHours[ii]);
                                    }
                                    
                                }

                                if (command is ZALRAZO.PJLink.Commands.InputCommand)
                                {
                                    projector.input = (command as ZALRAZO.PJLink.Commands.InputCommand).input;
                                    projector.inputPort = (command as ZALRAZO.PJLink.Commands.InputCommand).port;
                                }

                            }
                            else
                            {
                                LogError("{0} -> {1}:{2}", projector, command, status);
                            }

                            // The channel is marked idle and query advances on error replies too,
                            // so a failing query is skipped rather than retried.
                            projector.pjLink.ready = true;
                            projector.pjLink.query += 1;
                            // Worked example: a reply to GetInputStatus steps query one past it,
                            // this test resets it to Waiting, and the next poll starts the status
                            // cycle over.
                            if (projector.pjLink.query > Projector.Query.GetInputStatus)
                            {
                                projector.pjLink.query = Projector.Query.Waiting;
                            }
                        }

                        results.Clear();

                    }
                }
                finally
                {
                    Monitor.Exit(results);
                }
            }
        }

        private void SendAsyncCommand(Projector projector, ZALRAZO.PJLink.PJLinkConnection c, PJ.Command cmd)
        {
            // Cleared here so that UpdateStatus sends nothing more to this projector until Update
            // has processed this reply.
            projector.pjLink.ready = false;
            c.SendCommandAsync(cmd, delegate (PJ.Command sender, PJ.Command.Response response)
            {
                var pair = new Tuple<PJ.Command, PJ.Command.Response, Projector>(sender, response, projector);
                lock (results)
                {
                    results.Add(pair);
                }
            });
        }

        [ContextMenu("UpdateStatus")]
        public void UpdateStatus()
        {
            foreach (var projector in projectors)
            {
                var c = new ZALRAZO.PJLink.PJLinkConnection(projector.ip);

                if (projector.pjLink.ready)
                {
                    // Power-on takes precedence when both flags are set. Either request replaces
                    // the status query for this poll and sets query to the matching Set value.
                    if (projector.powerOnQuery)
                    {
                        SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.PowerCommand(ZALRAZO.PJLink.Commands.PowerCommand.Power.Power_On));
                        projector.powerOnQuery = false;
                        projector.pjLink.query = Projector.Query.SetPowerOn;

                    }
                    else if (projector.powerOffQuery)
                    {
                        SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.PowerCommand(ZALRAZO.PJLink.Commands.PowerCommand.Power.Power_Off));
                        projector.powerOffQuery = false;
                        projector.pjLink.query = Projector.Query.SetPowerOff;
                    }
                    else
                    {
                        // Waiting is a resting state: the poll moves it to the value after Waiting
                        // and sends that query in the same pass.
                        if (projector.pjLink.query == Projector.Query.Waiting)
                        {
                            projector.pjLink.query += 1;
                        }

                        switch (projector.pjLink.query)
                        {
                            case Projector.Query.GetPowerStatus: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.PowerCommand(ZALRAZO.PJLink.Commands.PowerCommand.Query)); break;
                            case Projector.Query.GetProjectorName: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ProjectorNameCommand()); break;
                            case Projector.Query.GetManufacturerName: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ManufacturerNameCommand()); break;
                            case Projector.Query.GetProductName: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ProductNameCommand()); break;
                            case Projector.Query.GetErrorStatus: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.ErrorStatusCommand()); break;
                            case Projector.Query.GetLampStatus: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.LampStatusCommand()); break;
                            case Projector.Query.GetInputStatus: SendAsyncCommand(projector, c, new ZALRAZO.PJLink.Commands.InputCommand()); break;
                            // Any query value without a case here returns to Waiting without
                            // sending anything, and the following poll restarts the cycle.
                            default:
                                projector.pjLink.query = Projector.Query.Waiting;
                                break;
                        }

                    }

                }

                

            }
        }

        /// logger for the Unity application
        private static ILogger _logger;

        /// Return a Unity logger.
        ///
        /// Lazy loader of logger to ensure we try to get the instance after the Object is instantiated and
        /// not within the constructor.
        ///
        /// @return Unity logger with "UnityLogger" tag and "PJLINK" category
        public static ILogger logger
        {
            get
            {
                // Returns null while no ILogging implementation is available, and repeats the
                // lookup on each later access until one is found.
                if (_logger == null)
                {
                    ILogging dl = Implementator.Get<ILogging>();
                    if (dl != null)
                    {
                        _logger = dl.Get("UnityLogger", "PJLINK");
                    }
                }
                return _logger;
            }
        }

        // DEBUG Output Start
        // Use DEBUG_PJLINK, do not want to overwrite DEBUG with UnityEditor

        [Conditional("DEBUG_PJLINK")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        /// <summary>
        /// Like LogWarning and LogError, calls to this method, arguments included, are dropped by
        /// the compiler unless DEBUG_PJLINK is defined where the call is made.
        /// </summary>
        [Conditional("DEBUG_PJLINK")]
        protected static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_PJLINK")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);

        }

        // DEBUG Output End
        private List<Tuple<PJ.Command, PJ.Command.Response, Projector>> results = new List<Tuple<PJ.Command, PJ.Command.Response, Projector>>();
    }
}
