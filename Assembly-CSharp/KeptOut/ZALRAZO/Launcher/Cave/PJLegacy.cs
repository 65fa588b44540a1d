/*
 * Polls each projector on a fixed real-time interval and sends a resync command over a telnet
 * connection when that projector has a resync request and its PJLink channel is ready. Replies
 * arrive through a callback that appends them to the shared results list under its lock. Update
 * drains that list on the main loop, logs each reply, copies the power status from power commands
 * onto the projector and marks the projector's legacy channel ready again. The Projectors
 * component on the same GameObject supplies the projector list.
 */
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Utils.Tuple;
using ZALRAZO.PJ;
using System.Threading;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Launcher.Cave
{
    public class PJLegacy : MonoBehaviour
    {
        public float updateTime = 1.0f;
        private float lastTime = 0.0f;

        /// <summary>
        /// Fetched from the sibling Projectors component on every access, so changes to that list
        /// show up at the next poll.
        /// </summary>
        private List<Projector> projectors
        {
            get
            {
                return GetComponent<Projectors>().projectors;
            }

        }

        [ContextMenu("Rsync All")]
        public void ResyncAll()
        {
            foreach (var p in projectors)
            {
                p.Resync();
            }
        }

        protected void Update()
        {
            // Periodic Update
            if (Time.realtimeSinceStartup - lastTime > updateTime)
            {
                // Uses unscaled real time, so changing timeScale does not affect polling. With
                // lastTime starting at 0 and updateTime at 1.0, the first poll runs once more than
                // one second has passed since startup.
                UpdateStatus();
                lastTime = Time.realtimeSinceStartup;
            }

            // TryEnter does not block: if a callback holds the list at this moment, draining moves
            // to a later frame instead of stalling this one.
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

                            if (status == Command.Response.OK)
                            {
                                logger.Info("{0} -> {1}:{2}", projector, command, status);

                                if (command is ZALRAZO.PJLegacy.Commands.PowerCommand)
                                {
                                    projector.legacyPowerStatus = (command as ZALRAZO.PJLegacy.Commands.PowerCommand).status;
                                    logger.Info("\t - Power status is {1}", projector, projector.legacyPowerStatus);
                                }

                            }
                            else
                            {
                                logger.Error("{0} -> {1}:{2}", projector, command, status);
                            }

                            // Readiness and query advance whatever the response, so an error reply
                            // does not leave the projector waiting.
                            projector.pjLegacy.ready = true;
                            projector.pjLegacy.query += 1;
                            // Any query value left above zero after the step is reset to Waiting.
                            if (projector.pjLegacy.query > 0)
                            {
                                projector.pjLegacy.query = Projector.Query.Waiting;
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

        private void SendAsyncCommand(Projector projector, ZALRAZO.PJLegacy.TelnetConnection c, PJ.Command cmd)
        {
            // Cleared before sending and set again only when Update processes the reply.
            projector.pjLegacy.ready = false;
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
                var c = new ZALRAZO.PJLegacy.TelnetConnection(projector.ip);

                // The resync is gated on the projector's PJLink ready flag; the legacy ready flag
                // is not checked here.
                if (projector.pjLink.ready)
                {
                    if (projector.resyncQuery)
                    {
                        SendAsyncCommand(projector, c, new ZALRAZO.PJLegacy.Commands.ResyncCommand());
                        projector.resyncQuery = false;
                        projector.pjLegacy.query = Projector.Query.RunSync;

                    }
                    else
                    {
                        // Without a resync request, the legacy query always returns to Waiting.
                        switch (projector.pjLink.query)
                        {
                            default:
                                projector.pjLegacy.query = Projector.Query.Waiting;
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
        /// @return Unity logger with "UnityLogger" tag and "PJLEGACY" category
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
                        _logger = dl.Get("UnityLogger", "PJLEGACY");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Filled by reply callbacks and drained by Update, each while holding this list's monitor.
        /// </summary>
        private List<Tuple<PJ.Command, Command.Response, Projector> > results = new List<Tuple<PJ.Command, Command.Response, Projector>>();
    }

}
