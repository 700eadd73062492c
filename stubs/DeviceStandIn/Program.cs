/*
 * Stand-in for the devices and the firmware server, which this machine does not have.
 * It is not the real firmware: it answers, on loopback only, the finder query (UDP 3994), the
 * encrypted device protocol (TCP InterfaceProtocol.DEFAULT_PORT, one listener per device address)
 * and the firmware download POST that HttpUtils sends, as the project's own code reads them.
 *
 * Usage: DeviceStandIn.exe [settings file] [firmware server port] [firmware folder]
 *   defaults: standin.txt beside the stubs folder, 8089, the stubs/firmware folder.
 * Firmware files are looked up as <folder>/<device type>_<binary type>_<binary version>.bin.
 * The finder listens on OBVINIX_FINDER_ADDRESS when it is set, else on 127.0.0.1.
 */
using BINProtocol;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace DeviceStandIn
{
    public class Device
    {
        public string id, type, subtype, name, ip, mac, version, password, platform, config;
        public byte mode = 0x01;    // DeviceMode.APP
        public sbyte rssi = -48;
        public uint restarts;
        public byte[] configBlock;
        public Dictionary<uint, byte> flash = new Dictionary<uint, byte>();
        public DateTime started = DateTime.Now;

        public int ConfigKind { get { return config == "ETH" ? 128 : 268; } }

        public string FinderText()
        {
            return "BTFND=OK\r\nid=" + id + "\r\ntype=" + type + "\r\nsubtype=" + subtype + "\r\nname=" + name +
                "\r\nip=" + ip + "\r\nmac=" + mac + "\r\nversion=" + version + "\r\n";
        }

        public void ResetConfig()
        {
            configBlock = new byte[ConfigKind];
            if (config == "ETH")
            {
                configBlock[0] = 1;
                Put(4, "192.168.1.20", 16); Put(20, "255.255.255.0", 16); Put(36, "192.168.1.1", 16);
                Put(52, "192.168.1.1", 16); Put(68, password, 36); Put(104, name, 24);
            }
            else
            {
                Put(0, name, 32); Put(32, "RedeLocal", 32); Put(64, "senha-wifi", 64);
                CopyUtils.uint32ToBytes(configBlock, 128, 6);
                CopyUtils.uint32ToBytes(configBlock, 132, 1);
                CopyUtils.uint32ToBytes(configBlock, 136, 1);
                Put(140, "192.168.0.30", 16); Put(156, "255.255.255.0", 16); Put(172, "192.168.0.1", 16);
                Put(188, "192.168.0.1", 16); Put(204, password, 64);
            }
        }

        void Put(int offset, string value, int length)
        {
            CopyUtils.stringToBytes(configBlock, offset, value, length);
        }
    }

    public class StandIn
    {
        public const int DEVICE_PORT = 0xF9A;   // InterfaceProtocol.DEFAULT_PORT
        public const int FINDER_PORT = 3994;

        public List<Device> Devices = new List<Device>();
        public string user = "", userPass = "";
        string firmwareFolder;

        public static void Main(string[] args)
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            StandIn standIn = Start(
                args.Length > 0 ? args[0] : Path.Combine(stubs, "standin.txt"),
                args.Length > 1 ? int.Parse(args[1]) : 8089,
                args.Length > 2 ? args[2] : Path.Combine(stubs, "firmware"));
            foreach (Device d in standIn.Devices)
                Console.WriteLine("device " + d.id + " " + d.type + " at " + d.ip + ":" + DEVICE_PORT);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Reads the settings file and starts every listener; returns once they listen.</summary>
        public static StandIn Start(string settingsFile, int firmwarePort, string firmwareFolder)
        {
            StandIn s = new StandIn();
            s.firmwareFolder = firmwareFolder;
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                string[] f = line.Split(';');
                if (f[0] == "server" && f.Length == 3)
                {
                    s.user = f[1];
                    s.userPass = f[2];
                }
                else if (f[0] == "device" && f.Length == 11)
                {
                    Device d = new Device
                    {
                        id = f[1], type = f[2], subtype = f[3], name = f[4], ip = f[5], mac = f[6],
                        version = f[7], password = f[8], platform = f[9], config = f[10]
                    };
                    d.ResetConfig();
                    s.Devices.Add(d);
                }
            }

            string finderAddress = Environment.GetEnvironmentVariable("OBVINIX_FINDER_ADDRESS");
            UdpClient finder = new UdpClient(new IPEndPoint(IPAddress.Parse(string.IsNullOrEmpty(finderAddress) ? "127.0.0.1" : finderAddress), FINDER_PORT));
            Background(() => s.Finder(finder));

            foreach (Device d in s.Devices)
            {
                TcpListener listener = new TcpListener(IPAddress.Parse(d.ip), DEVICE_PORT);
                listener.Start();
                Background(() =>
                {
                    while (true)
                    {
                        Socket client = listener.AcceptSocket();
                        Background(() => s.Serve(d, client));
                    }
                });
            }

            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + firmwarePort + "/");
            http.Start();
            Background(() => { while (true) s.Firmware(http.GetContext()); });
            return s;
        }

        static void Background(ThreadStart work)
        {
            new Thread(() => { try { work(); } catch (Exception e) { Console.WriteLine(e.Message); } }) { IsBackground = true }.Start();
        }

        void Finder(UdpClient udp)
        {
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] query = udp.Receive(ref sender);
                if (Encoding.ASCII.GetString(query) != "BTFND?")
                    continue;
                foreach (Device d in Devices)
                {
                    byte[] answer = Encoding.UTF8.GetBytes(d.FinderText());
                    udp.Send(answer, answer.Length, sender);
                }
            }
        }

        // DEVICE PROTOCOL
        //----------------------------------------------------------------------
        void Serve(Device d, Socket client)
        {
            using (client)
            {
                byte[] random = new byte[4];
                new Random().NextBytes(random);
                CryptUtils crypt = new CryptUtils();
                crypt.RC4SetKey(d.password, CopyUtils.bytesToUint32(random, 0));
                client.Send(random);

                while (true)
                {
                    byte[] frame = ReadFrame(client);
                    if (frame == null)
                        return;
                    byte[] request = crypt.RC4Decrypt(frame, (ushort)frame.Length);
                    byte[] reply;
                    if (request == null || request.Length == 0)
                        reply = new byte[] { 0x00, 0x03 };      // CmdError.FRAME_INVALID
                    else
                        lock (d) { reply = Answer(d, request); }
                    byte[] data = crypt.RC4Encrypt(reply, (ushort)reply.Length);
                    client.Send(data);
                }
            }
        }

        /// <summary>Frames carry no length: read until the end byte 0x55 with nothing more arriving.</summary>
        static byte[] ReadFrame(Socket client)
        {
            List<byte> frame = new List<byte>();
            byte[] buffer = new byte[4096];
            do
            {
                int n = client.Receive(buffer);
                if (n <= 0)
                    return null;
                frame.AddRange(buffer.Take(n));
            }
            while (frame[frame.Count - 1] != 0x55 || (client.Poll(20000, SelectMode.SelectRead) && client.Available > 0));
            return frame.ToArray();
        }

        static byte[] Answer(Device d, byte[] rq)
        {
            byte cmd = rq[0];
            switch (cmd)
            {
                case 0x00:
                    // The signal strength in this reply is always the fixed rssi of -48 set on
                    // Device, whatever the link. A real device would report a measured value
                    // instead.
                    return new byte[] { 0x00, 0x00, d.mode, (byte)d.rssi, 0, 0 };
                case 0x01:
                    return SystemInfo(d);
                case 0x02:
                    {
                        byte[] r = new byte[6 + d.ConfigKind];
                        r[0] = 0x02;
                        CopyUtils.uint32ToBytes(r, 2, (uint)d.ConfigKind);
                        CopyUtils.bytesToBytes(r, 6, d.configBlock, 0, d.ConfigKind);
                        return r;
                    }
                case 0x03:
                    if (rq.Length != 5 + d.ConfigKind || CopyUtils.bytesToUint32(rq, 1) != d.ConfigKind)
                        return new byte[] { 0x03, 0x03 };
                    CopyUtils.bytesToBytes(d.configBlock, 0, rq, 5, d.ConfigKind);
                    return new byte[] { 0x03, 0x00 };
                case 0x04:
                    d.ResetConfig();
                    return new byte[] { 0x04, 0x00 };
                case 0x05:
                    {
                        byte[] text = Encoding.UTF8.GetBytes(d.FinderText());
                        byte[] r = new byte[6 + text.Length];
                        r[0] = 0x05;
                        CopyUtils.uint32ToBytes(r, 2, (uint)text.Length);
                        CopyUtils.bytesToBytes(r, 6, text, 0, text.Length);
                        return r;
                    }
                case 0xE1:
                case 0xE2:
                case 0xE3:
                    // A mode command here only changes mode and counts one restart. The stub keeps
                    // the same socket and RC4 state serving, and it never resets started, so the
                    // uptime in SystemInfo keeps counting. A device that really restarts would
                    // drop the connection and begin its uptime again.
                    d.mode = (byte)(cmd - 0xE1);    // UPDATER, APP, CONFIG
                    d.restarts++;
                    return new byte[] { cmd, 0x00 };
                case 0xF2:
                    {
                        uint addr = CopyUtils.bytesToUint32(rq, 1), len = CopyUtils.bytesToUint32(rq, 5);
                        if (rq.Length != 9 + len)
                            return new byte[] { cmd, 0xF3 };    // CmdError.LEN_RANGE
                        for (uint i = 0; i < len; i++)
                            d.flash[addr + i] = rq[9 + i];
                        return new byte[] { cmd, 0x00 };
                    }
                case 0xF3:
                    {
                        uint addr = CopyUtils.bytesToUint32(rq, 1), len = CopyUtils.bytesToUint32(rq, 5);
                        byte[] stored = new byte[len];
                        for (uint i = 0; i < len; i++)
                            stored[i] = d.flash.TryGetValue(addr + i, out byte b) ? b : (byte)0xFF;
                        byte[] md5 = MD5.Create().ComputeHash(stored);
                        bool same = rq.Length >= 25 && CopyUtils.cmpBytesToBytes(md5, 0, rq, 9, 16);
                        return new byte[] { cmd, (byte)(same ? 0x00 : 0xF8) };   // CmdError.FLASH_MD5
                    }
                default:
                    return new byte[] { cmd, 0x02 };            // CmdError.CMD_INVALID
            }
        }

        /// <summary>System info in the layout GetSystemInfo reads for the device's platform.</summary>
        static byte[] SystemInfo(Device d)
        {
            uint uptime = (uint)(DateTime.Now - d.started).TotalSeconds;
            byte[] r;
            if (d.platform == "RP2040")
            {
                r = new byte[26];
                r[2] = d.mode; r[3] = 0x02; r[4] = 0xFF; r[5] = (byte)d.restarts; r[6] = 0; r[7] = 1; r[8] = 0;
                CopyUtils.uint32ToBytes(r, 10, uptime);
                CopyUtils.uint32ToBytes(r, 14, 0x20041F00);
                CopyUtils.uint32ToBytes(r, 18, 0x10001A2C);
                CopyUtils.uint32ToBytes(r, 22, 0x10001A11);
            }
            else if (d.platform == "STM32F0")
            {
                r = new byte[22];
                r[2] = (byte)(0x04 << 4 | d.mode);   // reset reason SFTRST in the high nibble
                r[3] = (byte)d.restarts; r[4] = 0; r[5] = 1; r[6] = 0; r[7] = 0x11; r[8] = 0x22; r[9] = 3;
                CopyUtils.uint32ToBytes(r, 10, 0x20000FF0);
                CopyUtils.uint32ToBytes(r, 14, 0x08001234);
            }
            else
            {
                r = new byte[58];
                uint[] values = { 4, 0, 0x40100000, 0, 0, 0, 0, d.mode, 0, 0, 0, d.restarts, 0, 1 };
                for (int i = 0; i < values.Length; i++)
                    CopyUtils.uint32ToBytes(r, 2 + 4 * i, values[i]);
            }
            r[0] = 0x01;
            return r;
        }

        // FIRMWARE SERVER
        //----------------------------------------------------------------------
        void Firmware(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Dictionary<string, object> fields;
            try { fields = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body) ?? new Dictionary<string, object>(); }
            catch (ArgumentException) { fields = new Dictionary<string, object>(); }    // not JSON: no user, so refused
            Func<string, string> value = key => fields.TryGetValue(key, out object v) && v is string text ? text : "";
            string type = value("DEVICE_TYPE"), binaryType = value("BINARY_TYPE"), binaryVersion = value("BINARY_VERSION");
            string file = Path.Combine(firmwareFolder, type + "_" + binaryType + "_" + binaryVersion + ".bin");

            int status = 200;
            string answer;
            if (value("USER_NAME") != user || value("USER_PASS") != userPass)
            {
                status = 401;
                answer = "Usuario ou senha invalidos";
            }
            else if (!File.Exists(file))
            {
                status = 404;
                answer = "Firmware nao encontrado";
            }
            else
                answer = "{\"DEVICE_ID\":\"" + value("DEVICE_ID") + "\",\"DEVICE_TYPE\":\"" + type +
                    "\",\"DEVICE_SUBTYPE\":\"" + value("DEVICE_SUBTYPE") + "\",\"BINARY_TYPE\":\"" + binaryType +
                    "\",\"BINARY_VERSION\":\"" + binaryVersion + "\",\"BINARY_DATA\":\"" +
                    Convert.ToBase64String(File.ReadAllBytes(file)) + "\"}";

            byte[] data = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
