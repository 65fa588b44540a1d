/*
 * Drives a video-recording panel. AsyncInit fills the codec list according to the GPU vendor, sets
 * default values and subscribes to NotifyManager messages. A "user_change" message from a
 * collaborative user rebuilds the resolution list from the camera's pixel size. The same message
 * from any other user hooks or unhooks settings save and load, depending on the bool in the first
 * parameter. The start methods create a pooled recorder on first use, feed it the dropdown and
 * slider values, and pass StopVideoRecording as its stop callback. AsyncInit must finish first,
 * because the dropdown wrappers are only found there.
 */
using ZALRAZO.Unity.Validator;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
	using ZALRAZO.Utils.JSON;

	public class UIRecording : MonoBehaviour, IAsyncInitable
	{

		// Componants
		public UIRecordingAnimation animation;
		/// <summary>
		/// The codec dropdown wrapper is looked up among this transform's children during AsyncInit
		/// and stays null before that.
		/// </summary>
		[SerializeField][Required] private Transform _codecTransform;
		private ITextMeshProDropdown_Wrapper _codec;
		[SerializeField][Required] private Transform _customResolutionTransform;
		public ITextMeshProDropdown_Wrapper customResolution { get; private set; }
		public Slider frameRateSlider;
		[SerializeField][Required] private Button _startButton;
		[SerializeField][Required] private Button _stopButton;
		/// <summary>
		/// Created from the pool on the first start and reused by later recordings.
		/// </summary>
		private IVideoRecorder videoRecorder = null;
		[SerializeField][Required] private Transform _classicLock;

		// Content
		private int videoCounter = 0;
		/// <summary>
		/// Version stamped into saved settings; ReadSettings accepts only versions 1 through this
		/// value.
		/// </summary>
		private const int JSON_VERSION = 3;

		#region IAsyncInitable
		public string asyncInitFamily { get { return "003_XR_UI"; } }
		public bool asyncInitDone { get; private set; }
		public void Awake()
		{
			// Once registered, the manager can run AsyncInit; OnDestroy unregisters.
			AsyncInitializerManager.Register(this, 1, null);
		}
		#endregion

		#region Initialization
		public IEnumerator AsyncInit()
		{
			yield return null;
			_codec = _codecTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>(true);
			customResolution = _customResolutionTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>(true);

			_codec.ClearOptions();
			// The match is case-insensitive on the substring, so every vendor string without
			// "nvidia" gets the AMD labels.
			if (SystemInfo.graphicsDeviceVendor.ToLower().Contains("nvidia"))
				_codec.AddOptions(new System.Collections.Generic.List<string>
				{
					"MPEG4 (mp4)",
					"HEVC (NVIDIA)",
					"H264 (NVIDIA)"
				});
			else
				_codec.AddOptions(new System.Collections.Generic.List<string> {
					"MPEG4 (mp4)",
					"HEVC (AMD)",
					"H264 (AMD)"
				});

			// Index 1 selects the HEVC entry, which is second in both lists.
			_codec.value = 1;
			if (animation)
				animation.gameObject.SetActive(false);
			frameRateSlider.SetValue(60);
			_stopButton.interactable = false;

			NotifyManager.instance.OnMessage += OnMessage;

			// The lock is shown only while the active user is a ClassicUser.
			_classicLock.gameObject.SetActive(NotifyManager.instance.activeUser is ClassicUser);
			asyncInitDone = true;
		}
		public void OnDestroy()
		{
			if (NotifyManager.isInstantiated == true)
				NotifyManager.instance.OnMessage -= OnMessage;
			AsyncInitializerManager.Unregister(this);
		}
		private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			// Messages from users that are not collaborative must carry a bool as parameters[0],
			// which is unboxed without a check.
			if (message == "user_change" && sender is IUser)
			{
				if ((sender as IUser) is CollaborativeUser)
				{
					Vector2 res = new Vector2(
						CollaborativeUser.instance.mainCamera.pixelWidth,
						CollaborativeUser.instance.mainCamera.pixelHeight);
					customResolution.ClearOptions();
					// Each tier needs both camera dimensions strictly larger than the preset. A
					// camera that equals the FHD width in one dimension drops to the 720p tier.
					// "Natif" always stays at index 0.
					if (res.x > VideoSettings.R_FHD_size.x && res.y > VideoSettings.R_FHD_size.y)
						customResolution.AddOptions(new System.Collections.Generic.List<string>
						{
							"Natif",
							"1080p",
							"720p",
							"480p"
						});
					else if (res.x > VideoSettings.R_HD_size.x && res.y > VideoSettings.R_HD_size.y)
						customResolution.AddOptions(new System.Collections.Generic.List<string>
						{
							"Natif",
							"720p",
							"480p"
						});
					else if (res.x > VideoSettings.R_SD_size.x && res.y > VideoSettings.R_SD_size.y)
						customResolution.AddOptions(new System.Collections.Generic.List<string>
						{
							"Natif",
							"480p"
						});
					else
						customResolution.AddOptions(new System.Collections.Generic.List<string>
						{
							"Natif",
						});
				}
				else if ((bool)parameters[0])
				{
					(sender as IUser).OnSaveSettings += WriteSettings;
					(sender as IUser).OnLoadSettings += ReadSettings;
				}
				else
				{
					(sender as IUser).OnSaveSettings -= WriteSettings;
					(sender as IUser).OnLoadSettings -= ReadSettings;
				}
			}
		}
		#endregion

		#region Recording events
		public void StartVideoRecording()
		{
			++videoCounter;
			string filename = "video";
			// The counter is padded to four digits: 12 gives "video_0012.mp4".
			filename = string.Format("{0}_{1:D4}.mp4", filename, videoCounter);
			if (videoRecorder == null && Resources.pool != null)
			{
				GameObject obj = Pool<GameObject>.Get("VideoRecorder", typeof(PrefabPool));
				if (obj != null)
				{
					GameObject clone = obj.InstantiateTo(transform, obj.name);
					videoRecorder = clone.GetComponent<IVideoRecorder>();
					// The recorder is parented under this panel and flagged collaborative.
					videoRecorder.isCollaborative = true;
				}
			}

			if (videoRecorder != null)
			{
				videoRecorder.codec = CodecDropdownToString();
				videoRecorder.frameRate = (int)frameRateSlider.value;
				// The downscale flag produced by the resolution conversion is handed straight to
				// StartRecording.
				videoRecorder.resolution = ResolutionDropdownToString(out bool downScaleImage);
				// Button states follow the returned bool, so a failed start leaves Start enabled.
				bool started = videoRecorder.StartRecording(CollaborativeUser.instance.mainCamera, NotifyManager.instance.activeUser.GetSessionPath(true), filename, downScaleImage, StopVideoRecording);
				_startButton.interactable = !started;
				_stopButton.interactable = started;
			}
			if (animation)
				animation.gameObject.SetActive(true);
		}
		public void ForceStartRecording()
		{
			++videoCounter;
			string filename = "video";
			filename = string.Format("{0}_{1:D4}.mp4", filename, videoCounter);
			if (videoRecorder == null && Resources.pool != null)
			{
				GameObject obj = Pool<GameObject>.Get("VideoRecorder", typeof(PrefabPool));
				if (obj != null)
				{
					// Unlike StartVideoRecording, this clones the prefab without a parent and
					// leaves isCollaborative unset.
					GameObject clone = Instantiate(obj) as GameObject;
					videoRecorder = clone.GetComponent<IVideoRecorder>();
				}
			}
			if (videoRecorder != null)
			{
				videoRecorder.codec = CodecDropdownToString();
				videoRecorder.frameRate = (int)frameRateSlider.value;
				videoRecorder.resolution = ResolutionDropdownToString(out bool downScaleImage);
				bool started = videoRecorder.StartRecording(CollaborativeUser.instance.mainCamera, NotifyManager.instance.activeUser.GetSessionPath(true), filename, downScaleImage, StopVideoRecording);
				_startButton.interactable = !started;
				_stopButton.interactable = started;
			}
			if (animation)
				animation.gameObject.SetActive(true);
		}
		/// <summary>
		/// Also runs as the recorder's stop callback; it works without a recorder and always
		/// re-enables Start.
		/// </summary>
		public void StopVideoRecording()
		{
			if (videoRecorder != null)
				videoRecorder.StopRecording();
			if (animation)
				animation.gameObject.SetActive(false);
			_startButton.interactable = true;
			_stopButton.interactable = false;
		}
		#endregion

		#region Dropdown conversion
		private string CodecDropdownToString()
		{
			// Converts the selected label text rather than the index, so the labels must match
			// what VideoSettings expects.
			return VideoSettings.CodecDropdownToString( _codec.options[_codec.value].text);
		}
		private string ResolutionDropdownToString(out bool downScaleImage)
		{
			return VideoSettings.ResolutionDropdownToString(out downScaleImage, customResolution.options[customResolution.value].text, CollaborativeUser.instance.mainCamera);
		}
		#endregion

		#region Read & Write
		private void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			// Throws VersionException instead of overwriting a block stamped with a newer version.
			JSONNode recordingNode = appNode["recording"].AsObject;
			if (recordingNode["version"].AsInt > JSON_VERSION)
				throw new JSON.VersionException(JSON_VERSION, recordingNode["version"].AsInt);
			recordingNode["version"].AsInt = JSON_VERSION;
			recordingNode["frameRate"].AsInt = (int)frameRateSlider.value;
			// Dropdown indices are stored, not labels, so reordering the option lists changes what
			// saved values mean.
			recordingNode["codec"].AsInt = _codec.value;
			recordingNode["resolution"].AsInt = customResolution.value;
		}
		private void ReadSettings(JSONNode settingsNode, JSONNode appNode)
		{
			if (appNode != null)
			{
				JSONNode recordingNode = appNode["recording"].AsObject;
				// A missing version reads as 0, so nothing is restored; newer versions are ignored
				// too.
				int version = recordingNode["version"].GetInt(0);
				if (version > 0 && version <= JSON_VERSION)
				{
					// Falls back to the current slider value when frameRate is absent.
					frameRateSlider.SetValue(recordingNode["frameRate"].GetInt((int)frameRateSlider.value));
					// Older blocks lack some fields and fall back to index 2. A version 2 block
					// restores frame rate and codec, then sets resolution to 2.
					if (version > 1)
						_codec.value = recordingNode["codec"].GetInt(2);
					else
						_codec.value = 2;
					if (version > 2)
						customResolution.value = recordingNode["resolution"].GetInt(0);
					else
						customResolution.value = 2;
				}
			}
		}
		#endregion
	}
}
