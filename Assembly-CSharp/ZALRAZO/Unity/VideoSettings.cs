using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using _JSON = ZALRAZO.Core.Utils.JSON.JSON;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Entity of video buffer construct
    /// </summary>
    [Serializable]
    public class VideoSettings
    {
        /// <summary>
        /// Video settings version
        /// </summary>
        public const int VERSION = 1;
        /// <summary>
        /// The maximum FPS
        /// </summary>
        public const float MAX_FPS = 120;
        /// <summary> Codec name for user usage, mpeg4 </summary>
        public const string MPEG4 = "MPEG4 (mp4)";

        /// <summary> Codec name for user usage, NVIDIA </summary>
        public const string NVIDIA = "HEVC (NVIDIA)";
        /// <summary> Codec name for user usage, NVIDIA H264 </summary>
        public const string NVIDIA_H264 = "H264 (NVIDIA)";

        /// <summary> Codec name for user usage, AMD </summary>
        public const string AMD = "HEVC (AMD)";

        /// <summary> Codec name for user usage, AMD H264 </summary>
        public const string AMD_H264 = "H264 (AMD)";

        /// <summary> Resolution name for user usage </summary>
        public const string R_NATIVE = "Natif";

        /// <summary> Resolution name for user usage </summary>
        public const string R_FHD = "1080p";

        /// <summary> Resolution name for user usage </summary>
        public const string R_HD = "720p";

        /// <summary> Resolution name for user usage </summary>
        public const string R_SD = "480p";

        /// <summary> Use video </summary>
        public bool useVideo = false;

        /// <summary> Codec used for transmission </summary>
        public string codec = MPEG4;

        /// <summary> Image size, w & h </summary>
        public string resolution = R_NATIVE;

        /// <summary> Number of frame per seconde </summary>
        public float fps = 25;

        /// <summary>
        /// Is streaming camera data
        /// </summary>
        /// <value><c>true</c> if this instance is camera data streaming; otherwise, <c>false</c>.</value>
        public static bool isCollaborativeStreaming
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Is recording camera data
        /// </summary>
        /// <value><c>true</c> if this instance is camera data streaming; otherwise, <c>false</c>.</value>
        public static bool isCollaborativeRecording
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Hosts' files path, should be referenced
        /// </summary>
        private const string __HOSTS_FILES = "";

        /// <summary> Dropdown index to string codec </summary>
        public static string CodecDropdownToString(string input)
        {
            // Maps a dropdown label, not an index, to an encoder argument string. The label must
            // equal one of the codec constants exactly, and any other text returns an empty
            // string. Every option shares one bitrate window: 4500k target, 2M to 5M, with a 10M
            // buffer.
            switch (input)
            {
                case MPEG4:
                    // This software encoder appears in both vendor option lists, so it is the only
                    // choice that does not depend on the GPU vendor.
                    return "-vcodec libx264 -preset veryfast -crf 23 -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case NVIDIA:
                    // Hardware encoders need the matching GPU vendor, which is why the streaming
                    // UI offers only the local vendor's pair.
                    return "-vcodec hevc_nvenc -preset llhq -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case NVIDIA_H264:
                    return "-vcodec h264_nvenc -preset llhq -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case AMD:
                    return "-vcodec hevc_amf -usage lowlatency -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                case AMD_H264:
                    return "-vcodec h264_amf -usage lowlatency -b:v 4500k -minrate 2M -maxrate 5M -bufsize 10M";
                default:
                    return "";
            }
        }

        /// <summary>
        /// These sizes are thresholds compared against the camera's pixel size to decide which
        /// downscale labels are offered. They must stay equal to the -video_size strings below.
        /// </summary>
        public static Vector2 R_FHD_size = new Vector2(1920f, 1080f);
        public static Vector2 R_HD_size = new Vector2(1280f, 720f);
        public static Vector2 R_SD_size = new Vector2(854f, 480f);

        /// <summary> Dropdown index to string resolution </summary>
        public static string ResolutionDropdownToString(out bool downScaleImage, string input, Camera linkedCamera)
        {
            // Returns a size argument for the streamer and reports through downScaleImage whether
            // frames must be resized. Natif and any unknown label use the camera size, so
            // linkedCamera must be non-null on that path. For example, a 2560x1440 camera with
            // Natif gives "-video_size 2560x1440" and no downscale.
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
        /// The binary layout is bool, string, string, float. The binary Deserialize reads in this
        /// same order, so adding or reordering a field must change both.
        /// </summary>
        public void Serialize(ref SerializationWriter sw)
        {
            sw.Write(useVideo);
            sw.Write(codec);
            sw.Write(resolution);
            sw.Write(fps);
        }

        public void Serialize(JSONNode parentNode)
        {
            // Key names written here must match the ones the JSON Deserialize reads.
            JSONNode node = parentNode["videoSettings"].AsObject;
            node["useVideo"].AsBool = useVideo;
            node["codec"] = codec;
            node["resolution"] = resolution;
            node["fps"].AsFloat = fps;
        }

        /// <summary>
        /// Reads must follow the exact order Serialize wrote, or later fields are misread.
        /// </summary>
        public static VideoSettings Deserialize(ref SerializationReader sr)
        {
            VideoSettings res = new VideoSettings();
            res.useVideo = sr.ReadBoolean();
            res.codec = sr.ReadString();
            res.resolution = sr.ReadString();
            res.fps = sr.ReadSingle();
            return res;
        }

        public static VideoSettings Deserialize(JSONNode parentNode)
        {
            VideoSettings res = new VideoSettings();
            JSONNode node = parentNode["videoSettings"].AsObject;
            // With no videoSettings object the field defaults remain: video off, MPEG4, Natif, 25
            // fps.
            if (node != null && node.count > 0)
            {
                res.useVideo = node["useVideo"].AsBool;
                res.codec = node["codec"];
                res.resolution = node["resolution"];
                res.fps = node["fps"].AsFloat;
            }
            return res;
        }

        public class Hosts
        {
            public string ip
            {
                get;
                private set;
            }

            public string hostName
            {
                get;
                private set;
            }

            public Hosts(string hostName, string ip)
            {
                this.hostName = hostName;
                this.ip = ip;
            }
        }

        /// <summary>
        /// Returns an empty list when the file is absent. A parse or format error is logged instead
        /// of thrown, and entries read before the error stay in the list.
        /// </summary>
        public static List<Hosts> GetSavedHosts()
        {
            var res = new List<Hosts>();
            if (File.Exists(__HOSTS_FILES))
            {
                try
                {
                    JSONNode hostsNode = JSONNode.Parse(File.ReadAllText(__HOSTS_FILES))["hosts"].AsArray;
                    for (int i = 0; i < hostsNode.count; i++)
                    {
                        JSONNode hostNode = hostsNode[i].AsObject;
                        res.Add(new Hosts(hostNode["name"], hostNode["ip"]));
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return res;
        }

        public static void TryToAddNewHost(string hostName, string ip)
        {
            GetSavedHosts();
        }
    }
}
