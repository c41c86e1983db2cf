/*
 * Checks that MyBinaryReader honours Endian. Bytes 1 to 6 read as 0x0102 and 0x03040506
 * big-endian, and as byte-reversed values little-endian. The Int32 read continues from byte 3.
 */
using System.IO;
using WpfApplication1;
using Xunit;

namespace AvchdRenamer.Tests
{
    public class MyBinaryReaderTests
    {
        [Theory]
        [InlineData(Endian.Big, 0x0102, 0x03040506)]
        [InlineData(Endian.Little, 0x0201, 0x06050403)]
        public void ReadsIntegersInTheChosenByteOrder(Endian endian, short int16, int int32)
        {
            var bin = new MyBinaryReader(new MemoryStream(new byte[] { 1, 2, 3, 4, 5, 6 })) { Endian = endian };

            Assert.Equal(int16, bin.ReadInt16());
            Assert.Equal(int32, bin.ReadInt32());
        }
    }
}
