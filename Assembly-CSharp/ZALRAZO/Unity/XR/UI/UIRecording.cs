/*
 * Drives a video recording panel. AsyncInit fills the codec dropdown according to the GPU vendor,
 * sets a 60 fps default and subscribes to user-change messages. Those messages attach the panel's
 * settings handlers to non-collaborative users, and for the collaborative user they rebuild the
 * resolution choices from its camera's pixel size. The start methods lazily create a recorder from
 * a pooled prefab, pass it the codec, frame rate and resolution picked in the UI, and register
 * StopVideoRecording as its callback; the start and stop buttons toggle so only one is
 * interactable. Settings persist as a versioned JSON object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Unity.Utils;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UIRecording: SimpleAsyncInitable
	{
		public UIRecordingAnimation animation;

		[SerializeField, Required] private Transform _codecTransform;
		private ITextMeshProDropdown_Wrapper _codec;

		[SerializeField, Required] private Transform _customResolutionTransform;
		public ITextMeshProDropdown_Wrapper customResolution { get; private set; }

		public Slider frameRateSlider;
		[SerializeField, Required] private Button _startButton;
		[SerializeField, Required] private Button _stopButton;

		private IVideoRecorder videoRecorder;

		[SerializeField, Required] private Transform _classicLock;
		private int videoCounter = 0;

		public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

		public override IEnumerator AsyncInit( )
		{
			// Waits one frame before the component lookups below run.
			yield return null;

			// codecs
			_codec = _codecTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>( true );
			customResolution = _customResolutionTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>( true );

			_codec.ClearOptions( );
			if ( SystemInfo.graphicsDeviceVendor.ToLower( ).Contains( "nvidia" ) )
				_codec.AddOptions( new List<string> { VideoSettings.MPEG4, VideoSettings.NVIDIA, VideoSettings.NVIDIA_H264 } );
			else
				_codec.AddOptions( new List<string> { VideoSettings.MPEG4, VideoSettings.AMD, VideoSettings.AMD_H264 } );
			// Index 1 selects the second entry, which in either list is the vendor-specific option
			// rather than the shared first one.
			_codec.value = 1;

			if ( animation )
			{
				animation.gameObject.SetActive( false );
			}
			frameRateSlider.SetValue( 60.0f );
			_stopButton.interactable = false;

			NotifyManager.instance.OnMessage += OnMessage;

			// The lock overlay is visible only while the active user is a ClassicUser.
			_classicLock.gameObject.SetActive( NotifyManager.instance.activeUser is ClassicUser );

			asyncInitDone = true;
		}

		public override void OnDestroy()
		{
			if(NotifyManager.isInstantiated)
			{
				NotifyManager.instance.OnMessage -= OnMessage;
			}
			base.OnDestroy();
		}

		private void OnMessage(MonoBehaviour sender, string message, params object[ ] parameters)
		{
			if ( message == Message.USER_CHANGE && sender is IUser user )
			{
				if ( !( sender is CollaborativeUser ) )
				{
					// The first parameter tells whether the user is being attached (true) or
					// detached, and the settings handlers are added or removed to match.
					if ( (bool)parameters[ 0 ] )
					{
						user.OnSaveSettings += WriteSettings;
						user.OnLoadSettings += ReadSettings;
					}
					else
					{
						user.OnSaveSettings -= WriteSettings;
						user.OnLoadSettings -= ReadSettings;
					}
				}
				else
				{
					Vector2 canvasSize = new Vector2( CollaborativeUser.instance.mainCamera.pixelWidth, CollaborativeUser.instance.mainCamera.pixelHeight );
					customResolution.ClearOptions( );

					// Each tier requires both camera dimensions to be strictly larger than the
					// preset, so a camera exactly at the FHD size falls to the next tier; native
					// is offered first in every case.
					if ( canvasSize.x > VideoSettings.R_FHD_size.x && canvasSize.y > VideoSettings.R_FHD_size.y )
					{
						customResolution.AddOptions( new List<string> { VideoSettings.R_NATIVE, VideoSettings.R_FHD, VideoSettings.R_HD, VideoSettings.R_SD } );
					}
					else if ( canvasSize.x > VideoSettings.R_HD_size.x && canvasSize.y > VideoSettings.R_HD_size.y )
					{
						customResolution.AddOptions( new List<string> { VideoSettings.R_NATIVE, VideoSettings.R_HD, VideoSettings.R_SD } );
					}
					else if ( canvasSize.x > VideoSettings.R_SD_size.x && canvasSize.y > VideoSettings.R_SD_size.y )
					{
						customResolution.AddOptions( new List<string> { VideoSettings.R_NATIVE, VideoSettings.R_SD } );
					}
					else
						customResolution.AddOptions( new List<string> { VideoSettings.R_NATIVE } );
				}
			}
		}


		#region ForceRecording
		public void StartVideoRecording( )
		{
			// The counter rises even when no recorder can be created, and the D4 format zero-pads
			// it, so the seventh call produces video_0007.mp4.
			++videoCounter;
			// New video will contain his in the title
			string videoName = "video";
			videoName = string.Format( "{0}_{1:D4}.mp4", videoName, videoCounter );

			if ( videoRecorder == null )
			{
				GameObject go = Pool<GameObject>.Get( "VideoRecorder", typeof( PrefabPool ) );
				if ( go )
				{
					// Here the recorder is parented under this panel and flagged collaborative;
					// ForceStartRecording instead instantiates it without a parent and leaves that
					// flag unset.
					GameObject instance = go.InstantiateTo( transform );
					videoRecorder = instance.GetComponent<IVideoRecorder>( );
					videoRecorder.isCollaborative = true;
				}
			}

			if ( videoRecorder != null )
			{
				videoRecorder.codec = CodecDropdownToString( );
				videoRecorder.frameRate = (int)frameRateSlider.value;
				videoRecorder.resolution = ResolutionDropdownToString( out bool downScaleImage );
				// The returned flag decides which button stays interactable, so a failed start
				// leaves the start button enabled and the stop button disabled.
				bool isRecording = videoRecorder.StartRecording( CollaborativeUser.instance.mainCamera, NotifyManager.instance.activeUser.GetSessionPath( ), videoName, downScaleImage, StopVideoRecording );
				_startButton.interactable = !isRecording;
				_stopButton.interactable = isRecording;
			}

			if ( animation ) animation.gameObject.SetActive( true );
		}

		public void ForceStartRecording( )
		{
			++videoCounter;

			// New video will contain his in the title
			string videoName = "video";
			videoName = string.Format( "{0}_{1:D4}.mp4", videoName, videoCounter );

			if ( videoRecorder == null )
			{
				GameObject go = Pool<GameObject>.Get( "VideoRecorder", typeof( PrefabPool ) );
				if ( go )
				{
					GameObject instance = Object.Instantiate( go );
					videoRecorder = instance.GetComponent<IVideoRecorder>( );
				}
			}

			if ( videoRecorder != null )
			{
				videoRecorder.codec = CodecDropdownToString( );
				videoRecorder.frameRate = (int)frameRateSlider.value;
				videoRecorder.resolution = ResolutionDropdownToString( out bool downScaleImage );
				bool isRecording = videoRecorder.StartRecording( CollaborativeUser.instance.mainCamera, NotifyManager.instance.activeUser.GetSessionPath( ), videoName, downScaleImage, StopVideoRecording );
				_startButton.interactable = !isRecording;
				_stopButton.interactable = isRecording;
			}

			if ( animation ) animation.gameObject.SetActive( true );
		}

		public void StopVideoRecording( )
		{
			// With no recorder created yet, this still resets the buttons and hides the animation.
			videoRecorder?.StopRecording( );

			if ( animation ) animation.gameObject.SetActive( false );
			_startButton.interactable = true;
			_stopButton.interactable = false;
		}
		#endregion

		#region Save User Settings
		private string CodecDropdownToString( )
		{
			// Both helpers read the label of the selected option and let VideoSettings map it, so
			// they depend on the option lists built in AsyncInit and OnMessage.
			return VideoSettings.CodecDropdownToString( _codec.options[ _codec.value ].text );
		}
		private string ResolutionDropdownToString( out bool downScaleImage )
		{
			return VideoSettings.ResolutionDropdownToString( out downScaleImage, customResolution.options[ customResolution.value ].text, CollaborativeUser.instance.mainCamera );
		}

		private void WriteSettings(JSONNode settingsNode, JSONNode appNode)
		{
			JSONNode recording = appNode[ jsonSettingsName ].AsObject;

			// A stored version newer than 3 throws rather than being overwritten with older-format
			// data.
			if ( recording[ "version" ].AsInt > jsonVersion )
				throw new JSON.VersionException( jsonVersion, recording[ "version" ].AsInt );

			recording[ "version" ].AsInt = jsonVersion;
			recording[ "frameRate" ].AsInt = (int)frameRateSlider.value;
			recording[ "codec" ].AsInt = _codec.value;
			recording[ "resolution" ].AsInt = customResolution.value;
		}

		private void ReadSettings(JSONNode settingsNode, JSONNode appNode)
		{
			if ( appNode != null )
			{
				JSONNode recording = appNode[ jsonSettingsName ].AsObject;

				int version = recording[ "version" ].GetInt( 0 ); // if version is 0, then use default values
				// A version of 0, or one above 3, leaves the current UI values untouched.
				if ( version > 0 && version <= jsonVersion )
				{
					frameRateSlider.SetValue( recording[ "frameRate" ].GetInt( (int)frameRateSlider.value ) );
					_codec.value = version > 1 ? recording[ "codec" ].GetInt( 2 ) : 2; // backward compatibility : 2 => H264-AMD (default one)
					customResolution.value = version > 2 ? recording[ "resolution" ].GetInt( 0 ) : 0; // backward compatibility : 0 => Original (default one)
				}
			}
		}
		#endregion

		#region User Settings Const
		/// <summary>
		/// ReadSettings gates each field on this number: frame rate from 1, codec from 2 and
		/// resolution from 3. WriteSettings always stamps this value.
		/// </summary>
		private const int jsonVersion = 3;
		private const string jsonSettingsName = "recording";
		#endregion
	}
}
