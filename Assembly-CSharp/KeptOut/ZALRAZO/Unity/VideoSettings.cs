/*
 * Holds video recording options (on/off, codec label, resolution label, frame rate) and turns the
 * labels into encoder command-line fragments. The codec and resolution constants are both the
 * stored values and the keys that CodecDropdownToString and ResolutionDropdownToString switch on,
 * so renaming a label changes what saved settings map to. Settings round-trip through a binary
 * writer and reader in a fixed field order, and through a JSON object named videoSettings. Static
 * members hold collaborative streaming and recording flags and read a saved host list from a JSON
 * file.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils;
namespace ZALRAZO.Unity
{
    [Serializable]
    public class VideoSettings
    {
        /// <summary>
        /// Read-only name and address pair, built from each entry of the saved hosts file.
        /// </summary>
        public class Hosts
        {
            public string ip { get; private set; }
            public string hostName { get; private set; }

            public Hosts(string hostName, string ip)
            {
                this.hostName = hostName;
                this.ip = ip;
            }
        }
        public const int VERSION = 1;
        public const float MAX_FPS = 120.0f;

        // CPU and NVIDIA GPU Codecs
        public const string MPEG4 = "MPEG4 (mp4)";
        public const string NVIDIA = "HEVC (NVIDIA)";
        public const string NVIDIA_H264 = "H264 (NVIDIA)";

        // AMD GPU Codecs
        public const string AMD = "HEVC (AMD)";
        public const string AMD_H264 = "H264 (AMD)";

        // Resolutions
        public const string R_NATIVE = "Natif";
        public const string R_FHD = "1080p";
        public const string R_HD = "720p";
        public const string R_SD = "480p";

        /// <summary>
        /// Defaults that stay in place when JSON holds no videoSettings object: MPEG4 codec, native
        /// resolution, 25 fps, video off.
        /// </summary>
        public string codec = MPEG4;
        public string resolution = R_NATIVE;

        public float fps = 25.0f;

        public static bool isCollaborativeStreaming { get; set; } = false;
        public static bool isCollaborativeRecording { get; set; } = false;

        public bool useVideo = false;

        /// <summary>
        /// Width and height matching the -video_size strings returned for the same labels; these
        /// static fields are writable.
        /// </summary>
        public static Vector2 R_FHD_size = new Vector2(1920.0f, 1080.0f);
        public static Vector2 R_HD_size = new Vector2(1280.0f, 720.0f);
        public static Vector2 R_SD_size = new Vector2(854.0f, 480.0f);

        /// <summary>
        /// Maps a codec label to encoder arguments. Every known label uses the same 4500k target
        /// bitrate, 2M to 5M limits and a 10M buffer. An unknown label returns an empty string, not
        /// an error.
        /// </summary>
        public static string CodecDropdownToString(string input)
        {
            switch (input)
            {
                case MPEG4: return "-vcodec libx264 -preset veryfast -crf 23 -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case NVIDIA: return "-vcodec hevc_nvenc -preset llhq -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case NVIDIA_H264: return "-vcodec h264_nvenc -preset llhq -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case AMD: return "-vcodec hevc_amf -usage lowlatency -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case AMD_H264: return "-vcodec h264_amf -usage lowlatency -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                default: return "";
            }
        }
        /// <summary>
        /// downScaleImage is true only for the three fixed sizes. Native and any unknown label use
        /// the camera's current pixel size; for example, a 2560x1440 camera yields "-video_size
        /// 2560x1440". linkedCamera is read only on that path.
        /// </summary>
        public static string ResolutionDropdownToString(out bool downScaleImage, string input, Camera linkedCamera)
        {
            switch (input)
            {
                case R_FHD:
                    downScaleImage = true;
                    return "-video_size 1920x1080";
                case R_HD:
                    downScaleImage = true;
                    return "-video_size 1280x720";
                case R_SD:
                    downScaleImage = true;
                    return "-video_size 854x480";
                case R_NATIVE:
                default:
                    downScaleImage = false;
                    return string.Format("-video_size {0}x{1}", linkedCamera.pixelWidth, linkedCamera.pixelHeight);
            }
        }

        /// <summary>
        /// The field order here must match Deserialize(ref SerializationReader): bool, codec,
        /// resolution, fps.
        /// </summary>
        public void Serialize(ref Serialization.SerializationWriter sw)
        {
            sw.Write(useVideo);
            sw.Write(codec);
            sw.Write(resolution);
            sw.Write(fps);
        }
        /// <summary>
        /// Writes into the videoSettings child of parentNode, using the same key names that
        /// Deserialize(JSONNode) reads.
        /// </summary>
        public void Serialize(JSONNode parentNode)
        {
            JSONClass newNode = parentNode["videoSettings"].AsObject;
            newNode["useVideo"].AsBool = useVideo;
            newNode["codec"] = codec;
            newNode["resolution"] = resolution;
            newNode["fps"].AsFloat = fps;
        }
        public static VideoSettings Deserialize(ref Serialization.SerializationReader sr)
        {
            return new VideoSettings
            {
                useVideo = sr.ReadBoolean(),
                codec = sr.ReadString(),
                resolution = sr.ReadString(),
                fps = sr.ReadSingle()
            };
        }
        /// <summary>
        /// A missing or empty videoSettings object leaves every default in place; otherwise all
        /// four fields are overwritten from the node.
        /// </summary>
        public static VideoSettings Deserialize(JSONNode parentNode)
        {
            VideoSettings videoSettings = new VideoSettings();
            JSONNode newNode = parentNode["videoSettings"].AsObject;
            if (newNode != null && newNode.count > 0)
            {
                videoSettings.useVideo = newNode["useVideo"].AsBool;
                videoSettings.codec = newNode["codec"];
                videoSettings.resolution = newNode["resolution"];
                videoSettings.fps = newNode["fps"].AsFloat;
            }
            return videoSettings;
        }

        const string __HOSTS_FILES = "";

        /// <summary>
        /// Returns an empty list when the file does not exist. A parse or format error is logged,
        /// and the hosts already read before it are kept in the result.
        /// </summary>
        public static List<Hosts> GetSavedHosts()
        {
            List<Hosts> result = new List<Hosts>();
            if (File.Exists(__HOSTS_FILES))
            {
                try
                {
                    JSONArray jsonArray = JSONNode.Parse(File.ReadAllText(__HOSTS_FILES))["hosts"].AsArray;
                    for (int i = 0; i < jsonArray.count; i++)
                    {
                        var obj = jsonArray[i].AsObject;
                        result.Add(new Hosts(obj["name"], obj["ip"]));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            return result;
        }
        public static void TryToAddNewHost(string hostName, string ip)
        {
            var hosts = GetSavedHosts();
        }
    }
}
