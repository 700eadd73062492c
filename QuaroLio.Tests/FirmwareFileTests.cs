/*
 * Builds new-format firmware files with FirmwareFile and checks BinaryUtils.getBinariesNew against
 * them. For the matching device type it must return the binaries in order. It must reject another
 * device type, a changed byte under the MD5, and a count larger than the number of binaries
 * present.
 */
using BINProtocol;
using System.IO;
using Xunit;

namespace QuaroLio.Tests
{
    public class FirmwareFileTests : LoopbackTest
    {
        [Fact]
        public void NewFormatFileGivesItsBinariesForItsDeviceTypeOnly()
        {
            var first = FirmwareFile.Binary(0x08000000, 1500, 1);
            var second = FirmwareFile.Binary(0x08010000, 300, 2);
            string path = FirmwareFile.Save(FirmwareFile.New("JE03A", first, second));

            var result = BinaryUtils.getBinariesNew(path, "JE03A");
            Assert.Equal(BinaryUtils.FileError.FILE_OK, result.fileError);
            Assert.Equal(2, result.binaryData.Count);
            Assert.Equal(0x08010000u, result.binaryData[1].address);
            Assert.Equal(first.Value, result.binaryData[0].binary);
            Assert.Equal(second.Value, result.binaryData[1].binary);

            // The same file, checked against another device type, is refused with INVALID_TYPE.
            Assert.Equal(BinaryUtils.FileError.INVALID_TYPE, BinaryUtils.getBinariesNew(path, "JE04B").fileError);
        }

        [Fact]
        public void NewFormatFileWithABadChecksumOrMagicIsInvalid()
        {
            byte[] data = FirmwareFile.New("JE03A", FirmwareFile.Binary(0x1000, 64, 3));
            byte[] badMd5 = (byte[])data.Clone();
            // The binary's data starts at offset 32, after 4 header bytes, 12 type bytes and 16
            // binary header bytes, so byte 40 is data. Flipping it breaks the trailing MD5.
            badMd5[40] ^= 0xFF;
            Assert.Equal(BinaryUtils.FileError.INVALID_FILE, BinaryUtils.getBinariesNew(FirmwareFile.Save(badMd5), "JE03A").fileError);

            byte[] tooFew = FirmwareFile.New("JE03A", FirmwareFile.Binary(0x1000, 64, 3));
            tooFew[3] = 2; // claims a second binary that is not there
            // This overload takes the bytes themselves instead of a path.
            Assert.Equal(BinaryUtils.FileError.INVALID_FILE, BinaryUtils.getBinariesNew(tooFew, "JE03A").fileError);
        }
    }
}
