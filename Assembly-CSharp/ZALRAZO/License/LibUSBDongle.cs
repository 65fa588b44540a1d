using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.Log;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.License
{
	/// <summary>
	/// Calls into the native libUSBDongle library that reads a dongle's hardware identifier.
	/// </summary>
	public static class LibUSBDongle
	{
		public static class Result
		{
			public const int R_SUCCESS = 0;                         /// Success.
			public const int R_DGL_NOT_FOUND = 1;                   /// I/O board is not found. Ensure it is plugged in.
			public const int R_LPT_BUSY = 2;                        /// LPT port is busy. It has been opened by another process.
			public const int R_LPT_OPEN_ERROR = 3;                  /// LPT port is malfunctioned.
			public const int R_NO_LPT_PORT_FOUND = 4;               /// This computer doesn't possess physical LPT port.
			public const int R_AUTHENTICATION_REQUIRED = 5;         /// Authentication required to perform this action.
			public const int R_AUTHENTICATION_FAILED = 6;           /// Incorrect serial number.
			public const int R_FUNCTION_NOT_SUPPORTED = 7;          /// Function does not exist on this device.
			public const int R_PARAMETER_INVALID = 8;               /// Parameter specified is incorrect.
			public const int R_SIGNATURE_INVALID = 9;               /// Signature is invalid.
			public const int R_USB_BUSY = 10;                       /// Programmer is busy, try again.

			/// <summary>
			/// Codes 20 and up are extra codes kept apart from the device's own range.
			/// </summary>
			public const int R_SERIAL_NUMBER_DONT_MATCH = 20;
			public const int R_MISSING_OR_INVALID_CHAR_IN_SERIAL = 21;

			static public string ToString(uint value)
			{
				switch(value)
				{
					case R_SUCCESS:                         return "R_SUCCESS";
					case R_DGL_NOT_FOUND:                   return "R_DGL_NOT_FOUND";
					case R_LPT_BUSY:                        return "R_LPT_BUSY";
					case R_LPT_OPEN_ERROR:                  return "R_LPT_OPEN_ERROR";
					case R_NO_LPT_PORT_FOUND:               return "R_NO_LPT_PORT_FOUND";
					case R_AUTHENTICATION_REQUIRED:         return "R_AUTHENTICATION_REQUIRED";
					case R_AUTHENTICATION_FAILED:           return "R_AUTHENTICATION_FAILED";
					case R_FUNCTION_NOT_SUPPORTED:          return "R_FUNCTION_NOT_SUPPORTED";
					case R_PARAMETER_INVALID:               return "R_PARAMETER_INVALID";
					case R_SIGNATURE_INVALID:               return "R_SIGNATURE_INVALID";
					case R_USB_BUSY:                        return "R_USB_BUSY";

					case R_SERIAL_NUMBER_DONT_MATCH:        return "R_SERIAL_NUMBER_DONT_MATCH";
					case R_MISSING_OR_INVALID_CHAR_IN_SERIAL: return "R_MISSING_OR_INVALID_CHAR_IN_SERIAL";
				}

				return "R_UNKNOWN_CODE";
			}
		}

		static bool initialized = false;

		/// <summary>
		/// Adds the plugin folders to the process path once, so the native library can be found.
		/// The folder chosen by pointer size matches a 32- or 64-bit process.
		/// </summary>
		public static void Initialize()
		{
			if(!initialized)
			{
				PathEx.AddtoEnvPath("Plugins", Application.dataPath);

				if(System.IntPtr.Size == 4)
				{
					PathEx.AddtoEnvPath(@"Plugins\ZALRAZO\Assets\_License\Plugins\x86", Application.dataPath);	// 32 bit
				}
				else if(System.IntPtr.Size == 8)
				{
					PathEx.AddtoEnvPath(@"Plugins\ZALRAZO\Assets\_License\Plugins\x86_64", Application.dataPath);	// 64 bit
				}

				initialized = true;
			}
		}

		/// <summary>
		/// CharSet and StdCall must match the native exports, or calls may corrupt the stack.
		/// </summary>
		const string modulepath = "libUSBDongle";
		[DllImport(modulepath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		static extern uint GetVersion();

		[DllImport(modulepath, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		static extern uint GetDongleHardwareName(uint productID, ref SerialPacket serialPacket);

		static readonly object criticalSection = new object();

		/// <summary>
		/// Returns the 8 bytes as 4 hex words, such as "0001-0002-0003-0004", and an empty string
		/// if the DLL is missing. errorCode stays uint.MaxValue if the call throws. The text is
		/// built even when the call fails, from the zeroed packet.
		/// </summary>
		static public string GetDongleHardwareNameAsString(uint productID, out uint errorCode)
		{
			errorCode = uint.MaxValue;

			string hardwareIDString = string.Empty;

			// Calls are serialized so that only one native call runs at a time.
			lock(criticalSection)
			{
				SerialPacket serialPacket = new SerialPacket
				{
					numberA = 0x00000000,
					numberB = 0x00000000
				};

				try
				{
					errorCode = GetDongleHardwareName(productID, ref serialPacket);

					uint[] uintData = { serialPacket.numberA, serialPacket.numberB };

					ushort[] words = new ushort[8 / 2]; // now an array of 16-bit words (4)

					// Copies 8 bytes, the two uints, into 4 ushorts. Word order follows the
					// machine's byte order.
					System.Buffer.BlockCopy(uintData, 0, words, 0, words.Length * 2);

					StringBuilder readableStr = new StringBuilder(words.Length * 5);

					for(int i = 0; i < words.Length; i++)
					{
						readableStr.Append(words[i].ToString("X4"));
						if(i < (words.Length - 1))
						{
							readableStr.Append("-");
						}
					}

					hardwareIDString = readableStr.ToString();
				}
				catch(System.DllNotFoundException e)
				{
					Debug.LogException(e);
				}
			}

			return hardwareIDString;
		}

		static ILogger _logger;
		static public ILogger logger
		{
			get
			{
				if(_logger == null)
				{
					var logging = Implementator.Get<ILogging>();
					if(logging != null)
					{
						_logger = logging.Get("UnityLogger", "LICENSE_LIBUSB_DONGLE");
					}
				}
				return _logger;
			}
		}

		[System.Diagnostics.Conditional("DEBUG_LICENSE_LIBUSB_DONGLE")]
		static public void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		/// <summary>
		/// The field order and the size of 8 bytes must match the native structure passed by
		/// reference.
		/// </summary>
		struct SerialPacket
		{
			public uint numberA;
			public uint numberB;
		}

		public static class USB
		{
			/// <summary>
			/// Callback-function for Windows UsbVolume events.
			/// </summary>
			/// <param name="bInserted"> true if item inserted, false if removed.</param>
			/// <param name="sDrive"> Drive-letter for the media, empty in case of DevNodes.</param>
			[UnmanagedFunctionPointer(CallingConvention.StdCall)]
			public delegate void VolumeEventCallback(
				[MarshalAs(UnmanagedType.Bool)] /*bool*/System.Boolean bInserted,
				[MarshalAs(UnmanagedType.LPWStr)] /*Pascal HWString*/string sDrive
			);

			/// <summary>
			/// Method to register a callback-method, that is called when somewhere in the UsbVolume/
			/// volume hierarchy something happens.
			/// </summary>
			/// <param name="volumeEventCallback">A callback-method (must be a C+ + __stdcall method!)</param>
			/// <returns>0 if everything is allright, an ErrorCode in case of an error.</returns>
			[DllImport(modulepath, EntryPoint = "RegisterUsbVolumeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern int RegisterVolumeEvent(
				[MarshalAs(UnmanagedType.FunctionPtr)]VolumeEventCallback volumeEventCallback);

			/// <summary>
			/// Method to deregister a callback-method, that is called when somewhere in the UsbVolume/
			/// volume hierarchy something happens.
			/// </summary>
			/// <param name="volumeEventCallback">The registered callback-method.</param>
			/// <returns>0 if everything is allright, an ErrorCode in case of an error.</returns>
			[DllImport(modulepath, EntryPoint = "UnregisterUsbVolumeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern int UnregisterVolumeEvent(
				[MarshalAs(UnmanagedType.FunctionPtr)]VolumeEventCallback volumeEventCallback);

			/// <summary>
			/// Callback-function, which is called after a USB-Device is plugged in or plugged out.
			/// See Win-API function "RegisterDeviceNotification".
			/// </summary>
			/// <param name="bInserted">True if a device is plugged in, false if unplugged.</param>
			/// <param name="ADevType">DBT_DEVTYP_DEVICEINTERFACE or DBT_DEVTYP_HANDLE</param>
			/// <param name="ADriverName">Driver name</param>
			/// <param name="AFriendlyName">Friendly name of the (container-) device.</param>
			[UnmanagedFunctionPointer(CallingConvention.StdCall)]
			public delegate void ChangeEventCallback(
				[MarshalAs(UnmanagedType.Bool)] /*bool*/System.Boolean bInserted,
				[MarshalAs(UnmanagedType.LPWStr)] /*Pascal HWString*/string ADevType,
				[MarshalAs(UnmanagedType.LPWStr)] /*Pascal HWString*/string ADriverName,
				[MarshalAs(UnmanagedType.LPWStr)] /*Pascal HWString*/string AFriendlyName
			);

			/// <summary>
			/// Method to register a callback-method, that is called when a USB device is plugged in or
			/// plugged out.
			/// </summary>
			/// <param name="changeEventCallback">A callback-method (must be a C+ + __stdcall method!)</param>
			/// <returns>0 if everything is allright, an ErrorCode in case of an error.</returns>
			[DllImport(modulepath, EntryPoint = "RegisterUsbChangeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern int RegisterChangeEvent(
				[MarshalAs(UnmanagedType.FunctionPtr)]ChangeEventCallback changeEventCallback);

			/// <summary>
			/// Method to deregister a callback-method, that is called when a USB device is plugged in or
			/// plugged out.
			/// </summary>
			/// <param name="changeEventCallback">The registered callback-method.</param>
			/// <returns>0 if everything is allright, an ErrorCode in case of an error.</returns>
			[DllImport(modulepath, EntryPoint = "UnregisterUsbChangeEvent", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern int UnregisterChangeEvent(
				[MarshalAs(UnmanagedType.FunctionPtr)]ChangeEventCallback changeEventCallback);
		}
	}
}
