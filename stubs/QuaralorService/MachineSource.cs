// Part of the stand-in for the bandwidth-control service: reads this machine's network
// interfaces (addresses, link speed, byte counters, Wi-Fi signal) and its running processes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace QuaralorService
{
    public class InterfaceSnapshot
    {
        public string Name;
        public bool Wireless;
        public uint Address, Mask, Gateway;
        public int LinkMbps;
        public int Signal;
        public ulong BytesSent, BytesReceived;
    }

    public class ProcessSnapshot
    {
        public string Key;
        public string Description;
        public ulong BytesRead, BytesWritten;
    }

    /// <summary>Where the service's devices and applications come from.</summary>
    public interface ISource
    {
        List<InterfaceSnapshot> Interfaces();
        List<ProcessSnapshot> Processes();
    }

    /// <summary>
    /// This machine: every non-loopback interface that is up, and the running processes grouped by
    /// name. A process's traffic is its read and written bytes from /proc, where they can be read.
    /// </summary>
    public class MachineSource : ISource
    {
        public List<InterfaceSnapshot> Interfaces()
        {
            var kResult = new List<InterfaceSnapshot>();
            foreach (NetworkInterface kInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (kInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback || kInterface.OperationalStatus != OperationalStatus.Up) continue;
                var kSnap = new InterfaceSnapshot { Name = kInterface.Name };
                kSnap.Wireless = kInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || Directory.Exists("/sys/class/net/" + kInterface.Name + "/wireless");
                Try(() =>
                {
                    IPInterfaceProperties kProps = kInterface.GetIPProperties();
                    UnicastIPAddressInformation kV4 = kProps.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (kV4 != null)
                    {
                        kSnap.Address = ToUInt32(kV4.Address);
                        Try(() => kSnap.Mask = ToUInt32(kV4.IPv4Mask));
                    }
                    GatewayIPAddressInformation kGateway = kProps.GatewayAddresses.FirstOrDefault(g => g.Address.AddressFamily == AddressFamily.InterNetwork);
                    if (kGateway != null) kSnap.Gateway = ToUInt32(kGateway.Address);
                });
                Try(() => kSnap.LinkMbps = (int)Math.Max(0, kInterface.Speed / 1000000));
                kSnap.BytesSent = ReadCounter(kInterface.Name, "tx_bytes");
                kSnap.BytesReceived = ReadCounter(kInterface.Name, "rx_bytes");
                kSnap.Signal = kSnap.Wireless ? ReadSignal(kInterface.Name) : 0;
                kResult.Add(kSnap);
            }
            return kResult;
        }

        public List<ProcessSnapshot> Processes()
        {
            var kByName = new Dictionary<string, ProcessSnapshot>();
            foreach (Process kProcess in Process.GetProcesses())
            {
                try
                {
                    string sName = kProcess.ProcessName;
                    if (string.IsNullOrEmpty(sName) || IsKernelThread(kProcess.Id)) continue;
                    string sKey = sName.ToLowerInvariant();
                    ProcessSnapshot kSnap;
                    if (!kByName.TryGetValue(sKey, out kSnap)) kByName[sKey] = kSnap = new ProcessSnapshot { Key = sKey, Description = sName };
                    ulong uRead, uWritten;
                    ReadProcessIo(kProcess.Id, out uRead, out uWritten);
                    kSnap.BytesRead += uRead;
                    kSnap.BytesWritten += uWritten;
                }
                catch (InvalidOperationException) { }
                finally { kProcess.Dispose(); }
            }
            return kByName.Values.ToList();
        }

        /// <summary>An IPv4 address as the client reads it: the first octet in the high byte.</summary>
        public static uint ToUInt32(IPAddress _kAddress)
        {
            byte[] kBytes = _kAddress.GetAddressBytes();
            return ((uint)kBytes[0] << 24) | ((uint)kBytes[1] << 16) | ((uint)kBytes[2] << 8) | kBytes[3];
        }

        private static ulong ReadCounter(string _sInterface, string _sCounter)
        {
            ulong uValue = 0;
            Try(() => uValue = ulong.Parse(File.ReadAllText("/sys/class/net/" + _sInterface + "/statistics/" + _sCounter).Trim()));
            return uValue;
        }

        /// <summary>The link quality of /proc/net/wireless (out of 70) in percent.</summary>
        private static int ReadSignal(string _sInterface)
        {
            int iSignal = 0;
            Try(() =>
            {
                foreach (string sLine in File.ReadAllLines("/proc/net/wireless"))
                {
                    string[] asParts = sLine.Trim().Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (asParts.Length > 2 && asParts[0] == _sInterface)
                    {
                        iSignal = Math.Min(100, (int)(double.Parse(asParts[2].TrimEnd('.'), System.Globalization.CultureInfo.InvariantCulture) * 100 / 70));
                    }
                }
            });
            return iSignal;
        }

        /// <summary>A kernel thread has no command line; it is no program of the machine's.</summary>
        private static bool IsKernelThread(int _iPid)
        {
            bool bKernel = false;
            Try(() => bKernel = File.Exists("/proc/" + _iPid + "/cmdline") && File.ReadAllText("/proc/" + _iPid + "/cmdline").Length == 0);
            return bKernel;
        }

        private static void ReadProcessIo(int _iPid, out ulong _uRead, out ulong _uWritten)
        {
            ulong uRead = 0, uWritten = 0;
            Try(() =>
            {
                foreach (string sLine in File.ReadAllLines("/proc/" + _iPid + "/io"))
                {
                    if (sLine.StartsWith("rchar:")) uRead = ulong.Parse(sLine.Substring(6).Trim());
                    else if (sLine.StartsWith("wchar:")) uWritten = ulong.Parse(sLine.Substring(6).Trim());
                }
            });
            _uRead = uRead;
            _uWritten = uWritten;
        }

        private static void Try(Action _kAction)
        {
            try { _kAction(); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is NotImplementedException || e is NotSupportedException || e is FormatException || e is NetworkInformationException || e is OverflowException) { }
        }
    }
}
