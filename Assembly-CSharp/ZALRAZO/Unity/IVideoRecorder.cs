/*
 * Contract for recording a camera to a named file in a given directory, with codec, frame-rate and
 * resolution settings and boolean start and stop results.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity
{
    public interface IVideoRecorder : ZALRAZO.Core.Unity.Interfaces.IGameObject
    {
        bool isCollaborative { get; set; }
        string codec { get; set; }
        int frameRate { get; set; }
        string resolution { get; set; }
        bool StartRecording(Camera camera, string directoryName, string fileName, bool downScaleImage, Action errorAction);
        bool StopRecording();
    }
}
