/*
 * Polls the cave's projectors. The Projectors component owns the projector list, and once Init has
 * built the legacy and PJLink channels, it passes real time to each channel every frame while
 * running in a cave. PJCommunication is the base for a channel: it throttles sends to one pass per
 * update interval and collects asynchronous command responses into a locked list. PJLegacy sends a
 * resync over a new telnet connection when a projector's resyncQuery flag is set and its PJLink
 * side is ready, and on later frames drains the responses into each projector's legacy power
 * status and readiness flags.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.PJ;
using ZALRAZO.PJLink;
using ZALRAZO.Unity.XR;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Launcher.Cave
{
    [ZALRAZOCustomEditor]
    public class Projectors : CoreMonoBehaviour
    {
        /// <summary>
        /// Seconds between two polling passes. Init copies it into both channels, so changing it
        /// afterwards has no effect on channels already built.
        /// </summary>
        [SerializeField, Range(0.01f, 3f)]
        private float _updateTime = 1f;
        public List<Projector> projectors = new List<Projector>();

        internal PJLegacy pjLegacy { get; private set; }
        internal PJLink pjLink { get; private set; }

        /// <summary>
        /// Must run before polling starts, because Update uses null-conditional calls and does
        /// nothing until both channels exist. PJLegacy keeps this same list instance, so projectors
        /// added to it later are polled too.
        /// </summary>
        internal void Init()
        {
            pjLegacy = new PJLegacy(projectors, _updateTime);
            pjLink = new PJLink(projectors, _updateTime);
            pjLink.ready = true;
        }

        private void Update()
        {
            // realtimeSinceStartup is read once, so both channels compare against the same value.
            // It keeps advancing even when Time.timeScale is zero.
            if (XREnvironment.isCave)
            { 
                float time = Time.realtimeSinceStartup;

                pjLegacy?.DoUpdate(time);
                pjLink?.DoUpdate(time);
            }
        }

        internal void ResyncAll()
        {
            foreach (Projector p in projectors)
            {
                p.Resync();
            }
        }

        internal void PowerOnAll()
        {
            foreach (Projector p in projectors)
            {
                p.PowerOn();
            }
        }

        internal void PowerOffAll()
        {
            foreach (Projector p in projectors)
            {
                p.PowerOff();
            }
        }

        /// <summary>
        /// Returns true when every projector reports On, or when every projector reports Disable. A
        /// null list gives false, and an empty list gives true because the all-disabled flag stays
        /// set. A mix fails: [On, Disable] gives false, since the Disable one is not On and the On
        /// one clears the all-disabled flag.
        /// </summary>
        internal bool IsAllProjectorsOn()
        {
            bool ret = true;

            if (projectors != null)
            {
                bool allProjectorsDisabled = true;

                for(int i=0; i< projectors.Count; i++)
                {
                    if (projectors[i].powerStatus != ZALRAZO.PJLink.Commands.PowerCommand.PowerStatus.Disable)
                    {
                        allProjectorsDisabled = false;
                    }

                    // Stops at the first projector that is not on once the all-disabled check has
                    // also failed, as the result can no longer change.
                    if (projectors[i].powerStatus != ZALRAZO.PJLink.Commands.PowerCommand.PowerStatus.On)
                    {
                        ret = false;
                        if (!allProjectorsDisabled)
                        {
                            break;
                        }
                    }
                }

                if (allProjectorsDisabled)
                {
                    ret = true;
                }
            }
            else
            {
                ret = false;
            }

            return ret;
        }
    }

    abstract class PJCommunication<T> where T : ConnectionBase
    {
        protected List<Projector> _projectors;
        protected float _lastTime = 0f;
        protected float _updateTime = 1f;
        protected List<Tuple<Command, Command.Response, Projector>> _results = new List<Tuple<Command, Command.Response, Projector>>();
        internal T connection { get; set; }
    
        internal PJCommunication(List<Projector> projectors, float updateTime = 1f)
        {
            _projectors = projectors;
            _updateTime = updateTime;
        }

        internal abstract void DoUpdate(float realtimeSinceStartup);

        /// <summary>
        /// The response callback adds a (command, response, projector) tuple while locking
        /// _results. PJLegacy.DoUpdate holds that same lock while it reads and clears the list, so
        /// additions never interleave with that pass.
        /// </summary>
        protected virtual void SendAsyncCommand(Projector projector, T c, Command cmd)
        {
            c.SendCommandAsync(cmd, (sender, response) =>
            {
                Tuple<Command, Command.Response, Projector> res = new Tuple<Command, Command.Response, Projector>(sender, response, projector);
                lock (_results)
                {
                    _results.Add(res);
                }
            });
        }

        private static ZALRAZO.Core.Utils.Log.ILogger _logger;

        /// <summary>
        /// Looked up lazily from the registered ILogging implementation. If none is registered yet,
        /// it stays null and the lookup is tried again on the next access.
        /// </summary>
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ZALRAZO.Core.Utils.Log.ILogging l = Core.Utils.Implementator.Get<ZALRAZO.Core.Utils.Log.ILogging>();
                    if (l != null)
                    {
                        _logger = l.Get("UnityLogger", "PJLINK");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// The Conditional attribute removes calls to these three helpers, and the evaluation of
        /// their arguments, unless DEBUG_PJLINK is defined. Direct logger calls elsewhere are not
        /// affected.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_PJLINK")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_PJLINK")]
        protected static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_PJLINK")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }

    class PJLegacy : PJCommunication<ZALRAZO.PJLegacy.TelnetConnection>
    {
        internal PJLegacy(List<Projector> projectors, float updateTime = 1f) : base(projectors, updateTime) { }

        internal override void DoUpdate(float realtimeSinceStartup)
        {
            // First, send commands
            if (realtimeSinceStartup - _lastTime > _updateTime)
            {
                UpdateStatus();
                _lastTime = realtimeSinceStartup;
            }

            // Then, treat results
            if (System.Threading.Monitor.TryEnter(_results))
            {
                // TryEnter never blocks the frame: if a response callback holds the lock, the
                // results simply wait for a later frame.
                try
                {
                    if (_results.Count > 0)
                    {
                        foreach (Tuple<Command, ZALRAZO.PJ.Command.Response, Projector> res in _results)
                        {
                            Command cmd = res.Item1;
                            Command.Response resp = res.Item2;
                            Projector p = res.Item3;
                            
                            // Only OK responses update the projector. For a PowerCommand, the
                            // status is read from the command object itself and copied into
                            // legacyPowerStatus.
                            if (resp == Command.Response.OK)
                            {
                                logger.Info("{0} -> {1}:{2}", p, cmd, resp);
                    
                                if (cmd is ZALRAZO.PJLegacy.Commands.PowerCommand)
                                {
                                    p.legacyPowerStatus = (cmd as ZALRAZO.PJLegacy.Commands.PowerCommand).status;

                                    logger.Info("\t - Power status is {1}", p, p.legacyPowerStatus);
                                }
                            }
                            else
                            {
                                logger.Error("{0} -> {1}:{2}", p, cmd, resp);
                            }

                            // Every response, OK or not, sets the legacy channel ready again,
                            // undoing the flag cleared in SendAsyncCommand. It also advances the
                            // query value by one, and any result above zero is set back to
                            // Waiting.
                            p.pjLegacy.ready = true;
                            p.pjLegacy.query++;
                            if (p.pjLegacy.query > 0)
                            {
                                p.pjLegacy.query = Projector.Query.Waiting;
                            }
                        }
                        _results.Clear();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(_results);
                }
            }
        }

        protected override void SendAsyncCommand(Projector projector, ZALRAZO.PJLegacy.TelnetConnection c, Command cmd)
        {
            projector.pjLegacy.ready = false;
            base.SendAsyncCommand(projector, c, cmd);
        }

        /// <summary>
        /// Creates a new TelnetConnection for every projector on every pass, but sends only for
        /// projectors whose PJLink side reports ready. A pending resyncQuery sends one
        /// ResyncCommand, is cleared so it goes out once, and sets the legacy query to RunSync.
        /// Otherwise the legacy query is reset to Waiting, whatever the PJLink query holds.
        /// </summary>
        private void UpdateStatus()
        {
            foreach (Projector p in _projectors)
            {
                ZALRAZO.PJLegacy.TelnetConnection c = new ZALRAZO.PJLegacy.TelnetConnection(p.ip);

                if (p.pjLink.ready)
                {
                    if (p.resyncQuery)
                    {
                        SendAsyncCommand(p, c, new ZALRAZO.PJLegacy.Commands.ResyncCommand());
                        p.resyncQuery = false;
                        p.pjLegacy.query = Projector.Query.RunSync;
                    }
                    else
                    {
                        switch (p.pjLink.query)
                        {
                            default:
                                p.pjLegacy.query = Projector.Query.Waiting;
                                break;
                        }
                    }
                }
            }
        }
    }
}
