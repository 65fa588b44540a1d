/*
 * Enumerates user setup kinds, and declares a Completion status: in progress, failed, succeeded or
 * unknown.
 */
using ZALRAZO.Unity.XR.Generic;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.Unity.XR.Tracking;
using ZALRAZO.Util;
using UnityEngine;
using UnityEngine.XR;

namespace ZALRAZO.Unity.XR
{
    public enum XRUser { Classic, Cave, Rift, Vive, Quest, Android, WMR, Other }

    public static class UserEnums
    {
        public enum Completion
        {
            inProgress,
            fail,
            success,
            unknown
        }
    }
}
