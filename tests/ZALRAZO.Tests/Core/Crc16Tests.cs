using System.Text;
using ZALRAZO.Core.Utils.Checksum;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	public class Crc16Tests
	{
		[Fact]
		public void ComputesArcCheckValue()
		{
			// 0xBB3D is the standard CRC-16/ARC check value for "123456789". ComputeChecksumBytes
			// returns its low byte first.
			Assert.Equal(0xBB3D, Crc16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
			Assert.Equal(new byte[] { 0x3D, 0xBB }, Crc16.ComputeChecksumBytes(Encoding.ASCII.GetBytes("123456789")));
			// An empty input gives 0.
			Assert.Equal(0, Crc16.ComputeChecksum(new byte[0]));
		}

		[Fact]
		public void HexToBytesDropsTrailingOddCharacter()
		{
			// "1A2B3" has five characters, so the last "3" is dropped and two bytes remain.
			Assert.Equal(new byte[] { 0x1A, 0x2B }, Crc16.HexToBytes("1A2B3"));
			Assert.Throws<System.FormatException>(() => Crc16.HexToBytes("ZZ"));
		}
	}
}
