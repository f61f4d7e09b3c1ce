/*
 * Provides the shared test setup. FakeSource serves copies of its interface and process lists
 * under a lock. ServiceTest seeds it with one wired interface and two processes, resets settings
 * and the application container, and starts a Service on the client's default port. Pump drives
 * the client's tick, the container and organizer updates and the WinForms message loop until a
 * condition holds, and Field reads private fields by reflection. Tests run one at a time because
 * they share these singletons and one fixed port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NetworkManager.ServerAPI;
using NetworkManager.ServerAPI.BWC;
using QuaralorService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A machine with the interfaces and processes a test gives it.</summary>
    public class FakeSource : ISource
    {
        public readonly List<InterfaceSnapshot> Interfaces = new List<InterfaceSnapshot>();
        public readonly List<ProcessSnapshot> Processes = new List<ProcessSnapshot>();

        /// <summary>
        /// Copies are returned under the lock, so a test that changes the lists under lock(Source)
        /// never exposes a half-changed list.
        /// </summary>
        List<InterfaceSnapshot> ISource.Interfaces() { lock (this) return new List<InterfaceSnapshot>(Interfaces); }
        List<ProcessSnapshot> ISource.Processes() { lock (this) return new List<ProcessSnapshot>(Processes); }
    }

    /// <summary>The service stand-in on the port the client uses, and the client's singletons reset around each test.</summary>
    public abstract class ServiceTest : IDisposable
    {
        protected readonly FakeSource Source = new FakeSource();
        protected Service Service;

        static ServiceTest()
        {
            // Keeps WinForms from installing its synchronization context on the test thread when
            // the first control is created.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        protected ServiceTest()
        {
            // Sets the initial speed test flag for every test; TheSpeedTestResultBecomesTheLimits
            // clears it before checking that Apply sets it.
            NetworkManager.Utilities.Settings.SetRunInitialSpeedTest(true);
            AppContainer.Instance.ClearApplications();
            AppContainer.Instance.Update();
            // The one wired interface; its link speed shows as 1000 Mbps on the wired page.
            Source.Interfaces.Add(new InterfaceSnapshot { Name = "eth-test", Address = 0xC0A80105, Mask = 0xFFFFFF00, Gateway = 0xC0A80101, LinkMbps = 1000, BytesSent = 1000, BytesReceived = 2000 });
            Source.Processes.Add(new ProcessSnapshot { Key = "browser", Description = "Browser", BytesRead = 10, BytesWritten = 10 });
            Source.Processes.Add(new ProcessSnapshot { Key = "mail", Description = "Mail", BytesRead = 10, BytesWritten = 10 });
            StartService();
        }

        /// <summary>
        /// Also used after Stop to bring the service back on the same port.
        /// </summary>
        protected void StartService()
        {
            Service = new Service(Source);
            Service.Start(Service.DefaultPort);
        }

        public virtual void Dispose()
        {
            QUARALORInterface.Instance.Done();
            Service.Stop();
        }

        /// <summary>Runs the client's GUI tick, as the frame's timer does, until the condition holds.</summary>
        public static void Pump(Func<bool> _kUntil, string _sWhat, int _iSeconds = 15)
        {
            Stopwatch kWatch = Stopwatch.StartNew();
            // The condition is checked first, so one that already holds returns without a tick.
            // Each pass ticks the client, updates the app container and organizer, runs pending
            // window messages and sleeps 20 ms. After _iSeconds, a TimeoutException names what was
            // awaited.
            while (!_kUntil())
            {
                if (kWatch.Elapsed.TotalSeconds > _iSeconds) throw new TimeoutException(_sWhat);
                QUARALORInterface.Instance.OnTick();
                AppContainer.Instance.Update();
                NetworkManager.Applications.ApplicationOrganizer.Instance.Update();
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Field<T>(object _kTarget, string _sName)
        {
            // A Type target reads a static field. The walk climbs base types until the name is
            // found, and a name found nowhere ends in a NullReferenceException once the walk
            // passes object.
            Type kType = _kTarget as Type ?? _kTarget.GetType();
            FieldInfo kField = null;
            for (; kField == null; kType = kType.BaseType) kField = kType.GetField(_sName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)kField.GetValue(_kTarget is Type ? null : _kTarget);
        }
    }
}
