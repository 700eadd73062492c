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
        /// <summary>
        /// The base's static constructor runs before the first instance of any derived test class
        /// is built, so the variable is set before any test body runs.
        /// </summary>
        static LoopbackTest()
        {
            Environment.SetEnvironmentVariable("OBVINIX_FINDER_ADDRESS", "127.0.0.1");
        }
    }

    /// <summary>The stand-in of stubs/, started once for the whole run with stubs/standin.txt.</summary>
    static class Devices
    {
        public const int FIRMWARE_PORT = 18089;
        /// <summary>
        /// A new GUID gives each run its own folder for the firmware files the server returns.
        /// </summary>
        public static readonly string FirmwareFolder = Path.Combine(Path.GetTempPath(), "standin-firmware-" + Guid.NewGuid());
        static DeviceStandIn.StandIn standIn;

        public static DeviceStandIn.StandIn StandIn
        {
            get
            {
                if (standIn == null)
                {
                    // Starting from the test assembly's folder, each step goes up one level until
                    // stubs/standin.txt is found.
                    string dir = Path.GetDirectoryName(typeof(Devices).Assembly.Location);
                    while (!File.Exists(Path.Combine(dir, "stubs", "standin.txt")))
                        dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(FirmwareFolder);
                    standIn = DeviceStandIn.StandIn.Start(Path.Combine(dir, "stubs", "standin.txt"), FIRMWARE_PORT, FirmwareFolder);
                }
                return standIn;
            }
        }

        public static DeviceStandIn.Device ByIp(string ip)
        {
            return StandIn.Devices.Single(d => d.ip == ip);
        }
    }

    static class Ui
    {
        /// <summary>Pumps the message loop until the condition holds or the time is up.</summary>
        public static bool Wait(Func<bool> condition, int ms = 10000)
        {
            // With the default of 10000 ms and a 20 ms sleep per pass, about 500 passes run before
            // the wait returns false. The condition is checked before the time, so a condition
            // that holds is never reported as a timeout.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // DoEvents runs queued window messages, so UI callbacks and timers fire while the
                // test thread waits.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Runs open, which shows a modal T; use gets the dialog once it is up, and the dialog is
        /// closed after it unless use closed it.
        /// </summary>
        public static void WithDialog<T>(Action open, Action<T> use) where T : Form
        {
            Exception failure = null;
            bool done = false;
            // A Windows Forms timer ticks on this thread's message loop, which keeps running while
            // open is blocked in the modal dialog's loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null || done)
                    return;
                // done is set before use runs, because use may pump messages itself and a later
                // tick must not run use again.
                done = true;
                timer.Stop();
                // An exception thrown inside the modal loop is kept here and rethrown after open
                // returns.
                try { use(f); } catch (Exception ex) { failure = ex; }
                // Closing a dialog that use left open ends its modal loop, so open can return.
                if (!f.IsDisposed && f.Visible)
                    f.Close();
            };
            timer.Start();
            open();
            timer.Stop();
            if (failure != null)
                throw failure;
            // If no visible T appeared while open ran, the test fails here.
            Assert.True(done, typeof(T).Name + " was not shown");
        }

        /// <summary>Calls a form's private event handler, as the control's event would.</summary>
        public static void Raise(object form, string handler, EventArgs e)
        {
            // The form is passed as the sender, and the handler takes the sender and the event
            // args.
            form.GetType().GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { form, e });
        }

        public static DataGridViewCellMouseEventArgs RowMouse(int row, MouseButtons button, int clicks)
        {
            // Points at column 0 of the given row, at (1, 1), with the given button and click
            // count.
            return new DataGridViewCellMouseEventArgs(0, row, 1, 1, new MouseEventArgs(button, clicks, 1, 1, 0));
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls, and Single requires exactly one control with that
            // name.
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    static class FirmwareFile
    {
        /// <summary>A file in the new format: header, device type, binaries, MD5 of all before it.</summary>
        public static byte[] New(string deviceType, params KeyValuePair<uint, byte[]>[] binaries)
        {
            var s = new MemoryStream();
            // The header is 0xBF, 1, 0 and the binary count as one byte.
            s.Write(new byte[] { 0xBF, 1, 0, (byte)binaries.Length }, 0, 4);
            byte[] type = new byte[12];
            // The type is written as ASCII and zero-padded to 12 bytes; a longer type makes CopyTo
            // throw.
            Encoding.ASCII.GetBytes(deviceType).CopyTo(type, 0);
            s.Write(type, 0, type.Length);
            foreach (var b in binaries)
            {
                // Each binary gets a 16-byte header of magic, zero, address and length, written by
                // BitConverter in this machine's byte order.
                foreach (uint v in new uint[] { 0xAA554433, 0, b.Key, (uint)b.Value.Length })
                    s.Write(BitConverter.GetBytes(v), 0, 4);
                s.Write(b.Value, 0, b.Value.Length);
            }
            // The 16-byte MD5 covers every byte written so far. For one 64-byte binary that is 4 +
            // 12 + 16 + 64 = 96 bytes, and 112 with the hash.
            byte[] md5 = MD5.Create().ComputeHash(s.ToArray());
            s.Write(md5, 0, md5.Length);
            return s.ToArray();
        }

        public static KeyValuePair<uint, byte[]> Binary(uint address, int length, int seed)
        {
            byte[] data = new byte[length];
            // A fixed seed gives the same bytes every time it is used, so data written and read
            // back can be compared.
            new Random(seed).NextBytes(data);
            return new KeyValuePair<uint, byte[]>(address, data);
        }

        public static string Save(byte[] data)
        {
            // GetTempFileName creates an empty file and returns its path, and that file is then
            // overwritten with the data.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }
    }
}
