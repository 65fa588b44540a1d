/*
 * Warps and unwarps the display through Warper, and treats any negative result as a failure. When
 * running in a Cave, it plays beep patterns on the AudioSource that Awake caches. Each warp stamps
 * _warpTime and clears _unwarpTime, and each unwarp does the reverse. Update reads _warpTime to
 * unwarp automatically after unwarpDelay seconds. The logging helpers fetch a shared logger
 * lazily, and this define keeps their calls in this file compiled.
 */
#define DEBUG_XR

using System;
using System.Collections;
using System.Diagnostics;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Unity.XR;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Launcher.Cave.Warping
{
    public class Warping : CoreMonoBehaviour
    {
        public bool autoUnwarp = false;
        /// <summary>
        /// Seconds after the last warp before Update unwarps. For example, a warp at 5 s with a
        /// delay of 10 triggers an unwarp on the first frame after 15 s.
        /// </summary>
        public float unwarpDelay = 10;

        AudioSource _beep;

        /// <summary>
        /// Starts at 0. Once an automatic unwarp returns a negative result, Update stops trying for
        /// the life of this component.
        /// </summary>
        int _lastUnwarpResult;

        private static ILogger _logger;

        float _warpTime;
        float _unwarpTime;

        void Awake()
        {
            _beep = GetComponent<AudioSource>();
        }

        /// <summary>
        /// For a negative result, plays two low beeps at pitch 0.3, 0.8 s apart, and reports a
        /// failure.
        /// </summary>
        private bool Failed(int result)
        {
            if (result < 0)
            {
                StartCoroutine(PlaySound(2, 0.8f, 0.3f, 0));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plays count beeps waitTime apart, with beep i at pitch initialPitch + diffPitch * i.
        /// Outside a Cave it plays nothing.
        /// </summary>
        private IEnumerator PlaySound(int count, float waitTime, float initialPitch, float diffPitch)
        {
            if (XREnvironment.isCave)
            {
                _beep.pitch = 1;
                for (int i = 0; i < count; i++)
                {
                    _beep.pitch = initialPitch + diffPitch * i;
                    _beep.Play();

                    yield return new WaitForSeconds(waitTime);
                }
            }
        }

        public int Warp(string filename, bool forceDefaultSize)
        {
            // A null, empty or missing file falls back to the environment's homography file.
            if (filename == null || filename == string.Empty || !System.IO.File.Exists(filename))
                filename = XREnvironment.homographyFile;

            int result = Warper.Warp(filename, forceDefaultSize);

            Log("Warp result is", result);

            return result;
        }

        public int Warp()
        {
            // Stays -1 if Warp throws, so an exception counts as a failure and plays the failure
            // beeps.
            var result = -1;
            try
            {
                Debug.LogFormat("Processing warp with the file {0}", XREnvironment.homographyFile);

                result = Warp(XREnvironment.homographyFile, false);
            }
            catch(Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            if (!Failed(result))
            {
                // Rising success beeps at pitches 0.6, 0.8 and 1.0.
                StartCoroutine(PlaySound(3, 0.1f, 0.6f, 0.2f));
            }

            _unwarpTime = 0;
            _warpTime = Time.timeSinceLevelLoad;

            return result;
        }

        public int WarpDefault()
        {
            Debug.LogFormat("Processing warp default with the file {0}", XREnvironment.homographyFile);

            var result = Warp(XREnvironment.homographyFile, true);

            if (!Failed(result))
            {
                StartCoroutine(PlaySound(2, 0.1f, 1f, -0.2f));
            }

            _unwarpTime = 0;
            _warpTime = Time.timeSinceLevelLoad;

            // The remap happens after the beeps and timestamps, so the sound reflects the raw
            // result while the caller receives 0.
            if (GetErrorCode(result) == Warper.ErrorCode.WARP_CONFIG_FILE_NOT_FOUND)
                result = 0;

            return result;
        }

        public int Unwarp()
        {
            var result = Warper.Unwarp();

            if (!Failed(result))
            {
                // Falling beeps at pitches 1.0, 0.8 and 0.6.
                StartCoroutine(PlaySound(3, 0.1f, 1f, -0.2f));
            }

            Log("Unwarp result is", result);

            // Clearing _warpTime means Update unwarps only once per warp.
            _warpTime = 0;
            _unwarpTime = Time.timeSinceLevelLoad;

            return result;
        }


        private void Update()
        {
            if (autoUnwarp && _lastUnwarpResult >= 0 && _warpTime > 0 && (Time.timeSinceLevelLoad - _warpTime) > unwarpDelay)
            {
                GetComponent<AudioSource>().Play();
                _lastUnwarpResult = Unwarp();
                if (_lastUnwarpResult < 0)
                {
                    Debug.LogErrorFormat("Unwarp result is {0} ({1})", _lastUnwarpResult, GetErrorCode(_lastUnwarpResult));
                }
            }
        }

        /// <summary>
        /// Any integer that is not a defined Warper.ErrorCode value maps to UNKNOWN.
        /// </summary>
        public static Warper.ErrorCode GetErrorCode(int result)
        {
            Warper.ErrorCode ec = Warper.ErrorCode.UNKNOWN;
            if (Enum.IsDefined(typeof(Warper.ErrorCode), result))
                ec = (Warper.ErrorCode)result;

            return ec;
        }

        public static ILogger logger
        {
            get
            {
                // If no ILogging is registered, the field stays null and the lookup is repeated on
                // the next access.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "Warping");
                }

                return _logger;
            }
        }

        /// <summary>
        /// Calls to these helpers are compiled only in files that define DEBUG_XR.
        /// </summary>
        [Conditional("DEBUG_XR")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_XR")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_XR")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        [Conditional("DEBUG_XR")]
        public static void LogException(Exception exception, string format, params object[] paramList)
        {
            logger.Exception(exception, format, paramList);
        }
    }
}
