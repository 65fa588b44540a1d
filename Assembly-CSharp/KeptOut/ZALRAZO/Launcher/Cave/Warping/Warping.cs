/*
 * Wraps Warper's warp and unwarp calls with beep feedback, timing and logging. Warper returns an
 * int, a negative value marks failure, and Failed then plays a low double beep, while each
 * successful call plays its own pitch pattern. Warp and WarpDefault record _warpTime, Unwarp
 * records _unwarpTime, and each clears the other. Update uses _warpTime to unwarp automatically.
 * The Log helpers are Conditional on DEBUG_XR, which is defined on this line, so their calls
 * compile in only while it remains.
 */
#define DEBUG_XR

using System;
using System.Collections;
using System.Diagnostics;

using UnityEngine;

using ZALRAZO.Utils.Log;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Launcher.Cave.Warping
{
    public class Warping : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Seconds after the last warp before Update unwarps, used only when autoUnwarp is set.
        /// </summary>
        public float    unwarpDelay = 10f;
        public bool     autoUnwarp = false;

        float _warpTime = 0;
        float _unwarpTime = 0;

        AudioSource _beep;

        /// <summary>
        /// Starts at 0. Once an automatic unwarp returns a negative value, Update stops
        /// auto-unwarping, because nothing resets this field.
        /// </summary>
        private int _lastUnwarpResult;

        static ZALRAZO.Utils.Log.ILogger _logger = null;

        #endregion

        #region MonoBehaviour

        void Awake()
        {
            _beep = GetComponent<AudioSource>();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A negative result plays two beeps at pitch 0.3, 0.8 s apart, and returns true.
        /// </summary>
        bool Failed(int result)
        {
            if (result < 0)
            {
                StartCoroutine(PlaySound(2, 0.8f, 0.3f, 0f));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Beep i plays at pitch initialPitch + diffPitch * i, so (3, 0.1, 0.6, 0.2) gives 0.6, 0.8
        /// and 1.0. Outside a cave it plays nothing.
        /// </summary>
        IEnumerator PlaySound(int count, float waitTime, float initialPitch, float diffPitch)
        {
            if (XREnvironment.isCave)
            {
                _beep.pitch = 1f;
                for (int i = 0; i < count; i++)
                {
                    _beep.pitch = initialPitch + (diffPitch * i);
                    _beep.Play();
                    yield return new WaitForSeconds(waitTime);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// A null, empty or missing file falls back to XREnvironment.homographyFile. This overload
        /// returns Warper's result without any beep.
        /// </summary>
        public int Warp(string filename, bool forceDefaultSize)
        {
            if (filename == null || filename == string.Empty || !System.IO.File.Exists(filename))
                filename = XREnvironment.homographyFile;

            int result = Warper.Warp(filename, forceDefaultSize);
            Log("Warp result is", result);
            return result;
        }

        /// <summary>
        /// An exception is logged and leaves the result at -1, so Failed still plays the error
        /// beep.
        /// </summary>
        public int Warp()
        {
            int result = -1;
            try
            {
                result = Warp(XREnvironment.homographyFile, false);

            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            if (!Failed(result))
                StartCoroutine(PlaySound(3, 0.1f, 0.6f, 0.2f));

            _unwarpTime = 0;
            _warpTime = Time.timeSinceLevelLoad;
            return result;
        }

        /// <summary>
        /// Forces the default size and, on success, beeps at pitches 1.0 then 0.8.
        /// </summary>
        public int WarpDefault()
        {
            int result = Warp(XREnvironment.homographyFile, true);
            if(!Failed(result))
                StartCoroutine(PlaySound(2, 0.1f, 1f, -0.2f));

            _unwarpTime = 0;
            _warpTime = Time.timeSinceLevelLoad;

            // A missing config file is reported to the caller as 0, but any error beep has already
            // played by this point.
            if (GetErrorCode(result) == Warper.ErrorCode.WARP_CONFIG_FILE_NOT_FOUND)
            {
                result = 0;
            }

            return result;
        }

        public int Unwarp()
        {
            int result = Warper.Unwarp();
            if (!Failed(result))
                StartCoroutine(PlaySound(3, 0.1f, 1f, -0.2f));
            Log("Unwarp result is", result);

            _warpTime = 0;
            _unwarpTime = Time.timeSinceLevelLoad;
            return result;
        }

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// With unwarpDelay 10 and a warp at 3.0 s, the unwarp runs on the first frame after 13.0
        /// s. Unwarp sets _warpTime to 0, so it fires once per warp.
        /// </summary>
        void Update()
        {
            if (autoUnwarp)
            {
                // Dont unwarp if not necessary
                if (_lastUnwarpResult >= 0
                    && _warpTime > 0
                    && Time.timeSinceLevelLoad - _warpTime > unwarpDelay)
                {
                    GetComponent<AudioSource>().Play();
                    _lastUnwarpResult = Unwarp();
                    if (_lastUnwarpResult < 0)
                        UnityEngine.Debug.LogErrorFormat("Unwarp result is {0} ({1})", _lastUnwarpResult, GetErrorCode(_lastUnwarpResult).ToString());
                }
            }
        }

        #endregion

        #region Static

        /// <summary>
        /// Any integer not defined in Warper.ErrorCode maps to UNKNOWN.
        /// </summary>
        public static Warper.ErrorCode GetErrorCode(int result)
        {
            var error = Warper.ErrorCode.UNKNOWN;
            if (Enum.IsDefined(typeof(Warper.ErrorCode), result))
            {
                error = (Warper.ErrorCode)result;
            }
            return error;
        }

        /// <summary>
        /// Created lazily. It stays null when no ILogging implementation exists, and the lookup is
        /// retried on the next access.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logger = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if (logger != null)
                    {
                        _logger = logger.Get("UnityLogger", "Warping");
                    }
                }
                return _logger;
            }
        }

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

        #endregion
    }
}
