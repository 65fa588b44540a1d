/*
 * Contract for streaming a Unity camera, configured through string-valued address, port, codec,
 * frame rate and resolution, with start and stop calls that return booleans.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity
{
    public interface ICameraStreamer
    {      
        string ip { get; set; }
        string port { get; set; }
        string codec { get; set; }
        string fps { get; set; }
        string resolution { get; set; }
        bool StartStreaming(Camera camera, bool downScaleImage, Action errorAction);
        bool StopStreaming();
    }
}
