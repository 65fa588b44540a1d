using System.Security.Cryptography;
using System.Threading.Tasks;
using ZALRAZO.Core.Encryption;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	public class EncrypterTests
	{
		[Fact]
		public async Task DecryptNeedsTheSameKey()
		{
			string a = Encrypter.Encrypt("pin 1234", "ProxyLogin");
			Assert.NotEqual(a, Encrypter.Encrypt("pin 1234", "ProxyLogin"));
			Assert.Equal("pin 1234", Encrypter.Decrypt(a, "ProxyLogin"));
			Assert.Equal("pin 1234", await Encrypter.DecryptAsync(a, "ProxyLogin"));
			// Another key fails on the padding, or (rarely) yields other bytes: never the text.
			string other;
			try { other = Encrypter.Decrypt(a, "ProxyPsswd"); }
			catch (CryptographicException) { other = null; }
			Assert.NotEqual("pin 1234", other);
		}
	}
}
