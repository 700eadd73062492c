using BINProtocol;
using ObviNix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace QuaroLio.Tests
{
    /// <summary>Library calls the program does not make, used as their examples use them.</summary>
    public class LibraryTests : LoopbackTest
    {
        [Fact]
        public void SingleWorkerFinderFindsEachDeviceOnce()
        {
            var standIn = Devices.StandIn;
            List<FinderDevice> found = null;
            string error = null;
            var finder = new FinderProtocol_();
            Assert.True(finder.searchDevices(d => found = d, e => error = e));
            // A second call made while the first search runs is refused with false, so this worker
            // runs one search at a time.
            Assert.False(finder.searchDevices(d => { }, e => { }));
            // Either callback ends the wait, and the error must then be null.
            Assert.True(Ui.Wait(() => found != null || error != null), "no answer");
            Assert.Null(error);
            // The ids are sorted because the answers can come in any order.
            Assert.Equal(new[] { "0077AA10", "00A1B2C3", "00D4E5F6" }, found.Select(d => d.id).OrderBy(i => i));
            FinderDevice second = found.Single(d => d.id == "00D4E5F6");
            Assert.Equal(new[] { "JE04B", "MODULO", "Portaria", "127.0.0.2", "02:00:00:00:00:02", "2.1.3" },
                new[] { second.type, second.subtype, second.name, second.ip, second.mac, second.version });
        }

        static HttpUtils.JsonResponse Download(string user, string password, string version)
        {
            var standIn = Devices.StandIn;
            return HttpUtils.getSelnotixFile("http://127.0.0.1:" + Devices.FIRMWARE_PORT + "/", new HttpUtils.JsonRequest
            {
                userName = user, userPass = password, deviceId = "00A1B2C3", deviceType = "JE03A",
                deviceSubType = "PADRAO", binaryType = "APP", binaryVersion = version
            });
        }

        [Fact]
        public void DownloadedFirmwareParsesIntoItsBinaries()
        {
            var first = FirmwareFile.Binary(0x0, 2000, 31);
            var second = FirmwareFile.Binary(0x7000, 90, 32);
            byte[] file = FirmwareFile.New("JE03A", first, second);
            // The file is named from the type, binary type and version asked for below, and the
            // download returns it byte for byte.
            File.WriteAllBytes(Path.Combine(Devices.FirmwareFolder, "JE03A_APP_2.0.0.bin"), file);

            var response = Download("tester", "tester123", "2.0.0");
            Assert.Null(response.message);
            Assert.Equal(new[] { "00A1B2C3", "JE03A", "PADRAO", "APP", "2.0.0" },
                new[] { response.deviceId, response.deviceType, response.deviceSubType, response.binaryType, response.binaryVersion });
            Assert.Equal(file, response.binaryData);

            // The downloaded bytes are parsed directly, without first saving them to a file.
            var result = BinaryUtils.getBinariesNew(response.binaryData, "JE03A");
            Assert.Equal(BinaryUtils.FileError.FILE_OK, result.fileError);
            Assert.Equal(new[] { 0x0u, 0x7000u }, result.binaryData.Select(b => b.address));
            Assert.Equal(second.Value, result.binaryData[1].binary);
            Assert.Equal(BinaryUtils.FileError.INVALID_TYPE, BinaryUtils.getBinariesNew(response.binaryData, "JE05C").fileError);

            // An account whose name and password hold a quote and a backslash.
            var standIn = Devices.StandIn;
            string user = standIn.user, password = standIn.userPass;
            standIn.user = "o\"brien";
            standIn.userPass = "c:\\senha";
            try
            {
                Assert.Null(Download("o\"brien", "c:\\senha", "2.0.0").message);
            }
            finally
            {
                standIn.user = user;
                standIn.userPass = password;
            }
        }

        [Fact]
        public void FirmwareServerErrorsComeBackAsTheirMessage()
        {
            // The server's error text comes back in message: a wrong password and a version with
            // no file each give their own text.
            Assert.Equal("Usuario ou senha invalidos", Download("tester", "errada", "1.1.0").message);
            Assert.Equal("Firmware nao encontrado", Download("tester", "tester123", "9.9.9").message);
        }

        /// <summary>Old format: 0xED, device type, count, binaries, then the XOR of all bytes from 0xEF.</summary>
        static byte[] OldFile(params KeyValuePair<uint, byte[]>[] binaries)
        {
            // The device type is written as 0x34, 0x12, which getBinariesOld below matches as
            // 0x1234. Each binary then adds a 12-byte header of magic, address and length from
            // BitConverter, followed by its data.
            var bytes = new List<byte> { 0xED, 0x34, 0x12, (byte)binaries.Length };
            foreach (var b in binaries)
            {
                foreach (uint v in new uint[] { 0xAA554433, b.Key, (uint)b.Value.Length })
                    bytes.AddRange(BitConverter.GetBytes(v));
                bytes.AddRange(b.Value);
            }
            // Aggregate starts from 0xEF and XORs in every byte so far, which gives the final
            // check byte.
            bytes.Add(bytes.Aggregate((byte)0xEF, (x, y) => (byte)(x ^ y)));
            return bytes.ToArray();
        }

        [Fact]
        public void OldFormatFileGivesItsBinariesAndRejectsAnotherDeviceTypeBadChecksumOrMagic()
        {
            var first = FirmwareFile.Binary(0x08000000, 600, 41);
            var second = FirmwareFile.Binary(0x08004000, 33, 42);
            byte[] file = OldFile(first, second);

            // A 600-byte and a 33-byte binary make a file of 4 + 12 + 600 + 12 + 33 + 1 = 662
            // bytes.
            var result = BinaryUtils.getBinariesOld(FirmwareFile.Save(file), 0x1234);
            Assert.Equal(BinaryUtils.FileError.FILE_OK, result.fileError);
            Assert.Equal(new[] { 0x08000000u, 0x08004000u }, result.binaryData.Select(b => b.address));
            Assert.Equal(first.Value, result.binaryData[0].binary);
            Assert.Equal(second.Value, result.binaryData[1].binary);
            // Type 0x4321 is refused with INVALID_TYPE.
            Assert.Equal(BinaryUtils.FileError.INVALID_TYPE, BinaryUtils.getBinariesOld(FirmwareFile.Save(file), 0x4321).fileError);

            byte[] badXor = (byte[])file.Clone();
            // Offset 100 lies inside the first binary's data, which spans offsets 16 to 615, so
            // the XOR no longer matches.
            badXor[100] ^= 0x40;
            Assert.Equal(BinaryUtils.FileError.INVALID_FILE, BinaryUtils.getBinariesOld(FirmwareFile.Save(badXor), 0x1234).fileError);

            byte[] badMagic = (byte[])file.Clone();
            // The 4 header bytes, the first binary's 12-byte header and its 600 data bytes put the
            // second binary's magic at offset 616.
            badMagic[4 + 12 + 600] = 0x00;                  // second binary's magic
            // On little-endian Windows that magic's first byte is 0x33, so replacing it with 0x00
            // changes the XOR by 0x33.
            badMagic[badMagic.Length - 1] ^= 0x33;          // keeps the XOR right
            var bad = BinaryUtils.getBinariesOld(FirmwareFile.Save(badMagic), 0x1234);
            Assert.Equal(BinaryUtils.FileError.INVALID_FILE, bad.fileError);
            // A bad magic gives no partial list: binaryData is null even though the first binary
            // was valid.
            Assert.Null(bad.binaryData);
        }

        [Fact]
        public void SetConnectionCallbackSwapsTheCallbacksCalled()
        {
            var standIn = Devices.StandIn;
            var calls = new List<string>();
            var protocol = new InterfaceProtocol();
            Assert.True(protocol.Connect("127.0.0.3", "DEFAULT_DEVICE_PASSWORD",
                () => calls.Add("old connect"), () => calls.Add("old reconnect"), s => calls.Add("old status"),
                e => calls.Add("old disconnect"), e => calls.Add("old fail")));
            Assert.True(Ui.Wait(() => calls.Contains("old status")));

            // The new callbacks replace the old ones on the same connection, with no reconnect.
            // The new status entry includes the device mode.
            protocol.SetConnectionCallback(
                () => calls.Add("new connect"), () => calls.Add("new reconnect"), s => calls.Add("new status " + s.deviceMode),
                e => calls.Add("new disconnect " + (e ?? "by client")), e => calls.Add("new fail"));
            // Clearing after the swap leaves only calls made from here on, so the first one is
            // expected to be a new status.
            calls.Clear();
            Assert.True(Ui.Wait(() => calls.Count > 0));
            Assert.StartsWith("new status", calls[0]);

            protocol.Disconnect();
            // A disconnect asked for by the client passes a null reason, which shows here as "by
            // client".
            Assert.True(Ui.Wait(() => calls.Contains("new disconnect by client")));
            Assert.DoesNotContain(calls, c => c.StartsWith("old"));
        }
    }
}
