using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaroLio.Tests
{
    /// <summary>
    /// Every test class derives from this, so the finder's query goes to loopback only.
    /// </summary>
    public abstract class LoopbackTest
    {
        static LoopbackTest()
        {
            Environment.SetEnvironmentVariable("OBVINIX_FINDER_ADDRESS", "127.0.0.1");
        }
    }

    static class Ui
    {
        /// <summary>Pumps the message loop until the condition holds or the time is up.</summary>
        public static bool Wait(Func<bool> condition, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    static class FirmwareFile
    {
        /// <summary>A file in the new format: header, device type, binaries, MD5 of all before it.</summary>
        public static byte[] New(string deviceType, params KeyValuePair<uint, byte[]>[] binaries)
        {
            var s = new MemoryStream();
            s.Write(new byte[] { 0xBF, 1, 0, (byte)binaries.Length }, 0, 4);
            byte[] type = new byte[12];
            Encoding.ASCII.GetBytes(deviceType).CopyTo(type, 0);
            s.Write(type, 0, type.Length);
            foreach (var b in binaries)
            {
                foreach (uint v in new uint[] { 0xAA554433, 0, b.Key, (uint)b.Value.Length })
                    s.Write(BitConverter.GetBytes(v), 0, 4);
                s.Write(b.Value, 0, b.Value.Length);
            }
            byte[] md5 = MD5.Create().ComputeHash(s.ToArray());
            s.Write(md5, 0, md5.Length);
            return s.ToArray();
        }

        public static KeyValuePair<uint, byte[]> Binary(uint address, int length, int seed)
        {
            byte[] data = new byte[length];
            new Random(seed).NextBytes(data);
            return new KeyValuePair<uint, byte[]>(address, data);
        }

        public static string Save(byte[] data)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
