/*
 * Lets a UI or event hook choose which device the parent user holds on one side by matching a
 * device's GameObject name. It also supplies a logger whose Log calls are compiled only where
 * DEBUG_SELECT_DEVICE is defined.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
    public class SelectDevice : MonoBehaviour
    {
        public Side side = Side.RIGHT;

        /// <summary>
        /// Takes the first child IUserDevice whose object name contains name, ignoring case, and
        /// assigns it to side. When none matches it passes null, and an empty name matches the
        /// first device. Nothing happens without an IUser parent.
        /// </summary>
        public void ByName(string name)
        {
            IUserDevice device = null;
            var user = GetComponentInParent<IUser>();

            if (user != null)
            {
                foreach (var d in GetComponentsInChildren<IUserDevice>())
                {
                    if (d.gameObject.name.ToLower().Contains(name.ToLower()))
                    {
                        device = d;
                        break;
                    }
                }

                user.SetDevice(side, device);
            }
        }

        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // Created on first use; if no ILogging is registered it stays null and is looked
                // up again on the next access.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "SELECT_DEVICE");
                }
                return _logger;
            }
        }

        [Conditional("DEBUG_SELECT_DEVICE")]
        public static void Log(String format, params System.Object[] paramList)
        {
            logger.Info(format, paramList);
        }
    }
}
