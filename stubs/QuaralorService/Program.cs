// Stand-in for the bandwidth-control service NetworkManager is a client of: a console program
// that serves this machine's network interfaces and processes on TCP localhost (port 7790 unless
// an argument gives another) until it is stopped.
using System;
using System.Threading;

namespace QuaralorService
{
    public static class Program
    {
        public static int Main(string[] _asArgs)
        {
            int iPort = Service.DefaultPort;
            bool bWifi = false;
            foreach (string sArg in _asArgs)
            {
                if (sArg == "--simulate-wifi") bWifi = true;
                else if (!int.TryParse(sArg, out iPort))
                {
                    Console.Error.WriteLine("usage: QuaralorService.exe [port] [--simulate-wifi]");
                    return 2;
                }
            }

            using (Service kService = new Service(new MachineSource()))
            {
                if (bWifi) kService.AddSimulatedDevice("Simulated Wi-Fi", true);
                kService.Start(iPort);
                Console.WriteLine("Service stand-in listening on localhost:" + iPort);
                ManualResetEvent kStop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; kStop.Set(); };
                kStop.WaitOne();
            }
            return 0;
        }
    }
}
