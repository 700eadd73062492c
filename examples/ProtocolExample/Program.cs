/*
 * Example of BINProtocol: connects to a device, reads its identity with GetFinderInfo,
 * downloads its firmware from a firmware server, parses it with BinaryUtils.getBinariesNew and
 * flashes it with FirmwareUpdate, printing the progress and the result.
 *
 * Usage: ProtocolExample.exe <device ip> <device password> <server url> <user> <user password> <binary type> <binary version>
 */
using BINProtocol;
using System;
using System.Threading;

namespace ProtocolExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 7)
            {
                Console.WriteLine("Uso: ProtocolExample <ip> <senha> <servidor> <usuario> <senha do usuario> <tipo do binario> <versao>");
                return 2;
            }

            InterfaceProtocol protocol = new InterfaceProtocol();
            // This one AutoResetEvent serves every step. Each step's callbacks set it, and the
            // main thread's WaitOne consumes that signal, so connect, identity, download and flash
            // run strictly one after another.
            AutoResetEvent step = new AutoResetEvent(false);
            // This flag lets only the first status report release the wait. Later reports would
            // otherwise leave the event signalled, and the next WaitOne would return before its
            // own step finished.
            bool statusSeen = false;
            // This holds the message from whichever failure callback fired. It stays null on
            // success, which is how the checks after each wait tell the outcome.
            string error = null;

            // The fifth callback ignores a null message, so only a real error ends the wait. The
            // sixth records whatever it receives.
            protocol.Connect(args[0], args[1],
                () => Console.WriteLine("Conectado a " + args[0]),
                () => Console.WriteLine("Reconectando..."),
                (status) =>
                {
                    if (!statusSeen)
                    {
                        statusSeen = true;
                        Console.WriteLine("Status: modo " + status.deviceMode + ", RSSI " + status.wifiRssi + " dBm");
                        step.Set();
                    }
                },
                (e) => { if (e != null) { error = e; step.Set(); } },
                (e) => { error = e; step.Set(); });
            step.WaitOne();
            if (error != null)
                return Fail(protocol, error);

            // info stays null unless the success callback ran, so null after the wait means the
            // error callback fired instead.
            GetFinderInfo.OutputData info = null;
            protocol.Run(new GetFinderInfo((data) => { info = data; step.Set(); }, (e) => { error = e; step.Set(); }));
            step.WaitOne();
            if (info == null)
                return Fail(protocol, error);
            Console.WriteLine("Dispositivo id=" + info.id + " type=" + info.type + " subtype=" + info.subtype + " version=" + info.version);

            // The request pairs the command-line credentials and the wanted binary with the type
            // and subtype the device itself reported.
            HttpUtils.JsonRequest request = new HttpUtils.JsonRequest
            {
                userName = args[3], userPass = args[4], deviceId = info.id, deviceType = info.type,
                deviceSubType = info.subtype, binaryType = args[5], binaryVersion = args[6]
            };
            HttpUtils.JsonResponse response = HttpUtils.getSelnotixFile(args[2], request);
            // A non-null message is taken as the server's failure text; otherwise binaryData holds
            // the firmware bytes.
            if (response.message != null)
                return Fail(protocol, "servidor: " + response.message);
            Console.WriteLine("Firmware " + response.binaryType + " " + response.binaryVersion + " recebido: " + response.binaryData.Length + " bytes");

            BinaryUtils.FileResult file = BinaryUtils.getBinariesNew(response.binaryData, info.type);
            if (file.fileError != BinaryUtils.FileError.FILE_OK)
                return Fail(protocol, "arquivo " + file.fileError);

            // updated is set only by the success callback, in the same way as info above.
            bool updated = false;
            FirmwareUpdate.InputData input = new FirmwareUpdate.InputData();
            input.fileResult = file;
            // For example, writingNum 1, binariesNum 2 and binaryAddr 0x10000 print "Binario 1 de
            // 2 (0x00010000): ..."
            protocol.Run(new FirmwareUpdate(input,
                () => { updated = true; step.Set(); },
                (p) => Console.WriteLine("Binario " + p.writingNum + " de " + p.binariesNum + " (0x" + p.binaryAddr.ToString("X8") + "): " + p.percent + "%"),
                (e) => { error = e; step.Set(); }));
            step.WaitOne();
            if (!updated)
                return Fail(protocol, error);

            Console.WriteLine("Firmware atualizado");
            protocol.Disconnect();
            return 0;
        }

        /// <summary>
        /// Every failure path comes through here, so the connection is closed before the program
        /// exits with 1.
        /// </summary>
        static int Fail(InterfaceProtocol protocol, string error)
        {
            Console.WriteLine("Erro: " + error);
            protocol.Disconnect();
            return 1;
        }
    }
}
