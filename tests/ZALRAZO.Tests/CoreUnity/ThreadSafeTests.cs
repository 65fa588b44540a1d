using System.Reflection;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils;
using ZALRAZO.Unity.ThreadSafe;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	public class ThreadSafeTests
	{
		[Fact]
		public void CopiesThrowUntilTakenThenReadFromAnyThread()
		{
			// As before the player's first scene: nothing copied yet.
			typeof(Application).GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
			// Reading a copied value before GetDataFromUnity has run throws InitException.
			Assert.Throws<InitException>(() => Application.unityVersion);

			Application.GetDataFromUnity();
			SystemInfo.GetDataFromUnity();
			Network.GetDataFromUnity();

			// The reads run on a thread-pool thread. They must return the values copied on the
			// test thread.
			var read = Task.Run(() => (Application.unityVersion, Application.isEditor, SystemInfo.operatingSystem, SystemInfo.deviceTypeInt, Network.ipAddress)).Result;
			Assert.Equal(UnityEngine.Application.unityVersion, read.unityVersion);
			Assert.Equal(UnityEngine.Application.isEditor, read.isEditor);
			Assert.Equal(UnityEngine.SystemInfo.operatingSystem, read.operatingSystem);
			Assert.Equal((int)UnityEngine.SystemInfo.deviceType, read.deviceTypeInt);
			Assert.Equal(IPManager.GetIP(ADDRESSFAM.IPv4), read.ipAddress);
			// Only an IPv4 address is kept, so it contains no colon.
			Assert.DoesNotContain(":", read.ipAddress);
		}
	}
}
