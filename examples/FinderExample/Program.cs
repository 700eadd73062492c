/*
 * Example of ObviNix: searches the network with FinderProtocol_ and prints each device found.
 * The query goes to OBVINIX_FINDER_ADDRESS when it is set, else to the broadcast address.
 */
using ObviNix;
using System;
using System.Threading;

namespace FinderExample
{
    class Program
    {
        static int Main()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            int result = 0;
            FinderProtocol_ finder = new FinderProtocol_();

            bool started = finder.searchDevices(
                (devices) =>
                {
                    Console.WriteLine(devices.Count + " dispositivo(s) encontrado(s)");
                    foreach (FinderDevice d in devices)
                        Console.WriteLine("id=" + d.id + " type=" + d.type + " subtype=" + d.subtype + " name=" + d.name +
                            " ip=" + d.ip + " mac=" + d.mac + " version=" + d.version);
                    done.Set();
                },
                (error) =>
                {
                    Console.WriteLine("Erro: " + error);
                    result = 1;
                    done.Set();
                });

            if (!started)
            {
                Console.WriteLine("Erro: a busca nao iniciou");
                return 1;
            }
            done.WaitOne();
            return result;
        }
    }
}
