using System;
using System.IO;
using UnityEngine;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Cave
{
	/// <summary>
	/// Each test runs on a CAVE-size screen; the settings file it writes is put back afterwards.
	/// </summary>
	public abstract class CaveFileTestBase : IDisposable
	{
		protected readonly string _file;
		readonly string _kept;

		protected CaveFileTestBase(string file)
		{
			_file = file;
			PlayerLoop.Reset();
			Screen.SetResolution(7680, 1080, true);
			XREnvironment.IsCAVE();
			_kept = File.Exists(_file) ? File.ReadAllText(_file) : null;
		}

		public void Dispose()
		{
			if (_kept != null) File.WriteAllText(_file, _kept);
			else File.Delete(_file);
			PlayerLoop.Reset();
			Screen.SetResolution(1920, 1080, false);
			XREnvironment.IsCAVE();
		}
	}
}
