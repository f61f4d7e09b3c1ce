/*
 * Tests ValteNor's non-WPF logic against the stack's simulated phone. It covers tray requests sent
 * over a TCP IPC stub and turned into commands by named makers, command-line parsing, the notice
 * manager's priority queue, permission grants with their expiry, the phonebook and SIM proxies,
 * and caller lookup. The class is itself a tray listener: the IPC service passes it each request,
 * it picks the maker by request name, and it collects the made command in _commands. The test
 * checks those commands after the stub is closed. Private fields and nested types are reached
 * through Field and reflection, so renaming any of them breaks these tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using BluetoothStack;
using CommApiInterop;
using Microsoft.Win32;
using Pritebex.Contacts;
using ValteNor;
using ValteNor.Commands;
using ValteNor.Tasks;
using ValteNor.Infrastructure;
using ValteNor.NotifyIcons;
using ValteNor.Remoting;
using Xunit;
using Stack = BluetoothStack.Stack;
using static Tests.ServiceTest;

namespace Tests
{
    /// <summary>ValteNor's logic that runs without WPF, against the stack stand-in.</summary>
    public class ValteNorTests : StackTest, ITrayRequestListener
    {
        /// <summary>
        /// Commands made from tray requests, in arrival order. Adds are made under a lock because
        /// the test thread reads the count while requests come in.
        /// </summary>
        private readonly List<IAppCommand> _commands = new List<IAppCommand>();
        /// <summary>
        /// One maker for each request the first test sends, keyed by request name. A name with no
        /// maker throws KeyNotFoundException.
        /// </summary>
        private readonly TrayRequestCommandMakerCollection _makers = new TrayRequestCommandMakerCollection
        {
            new SendFilesFromShellCommandMaker(), new DialPhoneCommandMaker(), new ProcessAudioCommandCommandMaker(), new RestoreCommandMaker(),
        };

        /// <summary>
        /// Accepts only requests aimed at the ValteNor service id.
        /// </summary>
        public bool CanProcessTrayRequest(Guid serviceId, string request, IntPtr data, uint dataSize)
        {
            return serviceId == ValteNorService.ServiceId;
        }

        /// <summary>Finds the maker by the request's name, as the tray's command factory does.</summary>
        public void ProcessTrayRequest(Guid serviceId, string request, IntPtr data, uint dataSize)
        {
            lock (_commands) _commands.Add(_makers[request].Process(data, dataSize));
        }

        /// <summary>
        /// Builds one unmanaged block holding an IPC command header (service id and request name)
        /// followed directly by the payload, sends it through the client stub, and frees it. For
        /// the 20-byte audio payload the block is the header size plus 20.
        /// </summary>
        private static void Send(IntPtr client, string request, byte[] payload)
        {
            var command = new CommApiInterop.Ipc.SafeNativeMethods.IPC_COMMAND { target = ValteNorService.ServiceId, functionName = request };
            int head = Marshal.SizeOf(command);
            IntPtr data = Marshal.AllocHGlobal(head + payload.Length);
            Marshal.StructureToPtr(command, data, false);
            // The payload starts right after the marshalled header, at offset head.
            Marshal.Copy(payload, 0, data + head, payload.Length);
            CommApiInterop.Ipc.SafeNativeMethods.SendIpcData(client, data, (uint)(head + payload.Length));
            Marshal.FreeHGlobal(data);
        }

        /// <summary>
        /// Builds one shell-transfer record of 261 UTF-16 characters (522 bytes), with the name at
        /// the start and zeros filling the rest.
        /// </summary>
        private static byte[] ShellFile(string name)
        {
            byte[] record = new byte[261 * 2];
            Encoding.Unicode.GetBytes(name).CopyTo(record, 0);
            return record;
        }

        [Fact]
        public void EachTrayRequestOverTcpBecomesItsCommand()
        {
            TrayIpcService service = new TrayIpcService();
            service.Listeners.Add(this);
            service.Run();
            // Opens a TCP client stub on port 6544 whose callback ignores anything sent back.
            IntPtr client = CommApiInterop.Ipc.SafeNativeMethods.CreateIpcStub(CommApiInterop.Ipc.SafeNativeMethods.PROTOCAL_TYPE.PROTOCAL_TCP, true, (d, s, c) => { }, IntPtr.Zero, 6544);
            try
            {
                // The shell-transfer payload is an address, then two file records, then ten
                // further zero bytes. The made command keeps just the two names.
                Send(client, ValteNorService.COPYDATA_ID_SHELL_TRANSFER, Plain6.Concat(ShellFile("/tmp/a.txt")).Concat(ShellFile("/tmp/b.jpg")).Concat(new byte[10]).ToArray());
                Send(client, ValteNorService.PROCESS_PHONE_COMMAND, Raw8);
                byte[] audio = new byte[20];
                // The audio payload is 20 bytes, with the operation 0x100 at offset 4 and the
                // address at offset 12.
                BitConverter.GetBytes(0x100u).CopyTo(audio, 4);
                Raw8.CopyTo(audio, 12);
                Send(client, ValteNorService.PROCESS_AUDIO_COMMAND, audio);
                Send(client, ValteNorService.COPYDATA_ID_RESTORE, Raw8);
                // Requests arrive asynchronously, so the test waits for all four commands before
                // closing the stub.
                Wait(() => _commands.Count == 4, "tray commands");
            }
            finally
            {
                CommApiInterop.Ipc.SafeNativeMethods.DestroyIpcStub(client);
                service.Dispose();
            }
            // The commands are checked in send order, each for its type and for the address or
            // data taken from its payload.
            SendFilesCommand send = Assert.IsType<SendFilesCommand>(_commands[0]);
            Assert.Equal(new[] { "/tmp/a.txt", "/tmp/b.jpg" }, Field<IEnumerable<string>>(send, "_sources"));
            Assert.Equal(Raw8, Field<byte[]>(send, "_raw8BluetoothAddress"));
            Assert.Equal(PhoneText, Assert.IsType<DialPhoneCommand>(_commands[1]).Address);
            Assert.Equal(0x100u, Field<AudioCmd>(Assert.IsType<AudioCommand>(_commands[2]), "_audioCmd").operation);
            Assert.Equal(PhoneText, Assert.IsType<RestoreCommand>(_commands[3]).Address);
        }

        [Fact]
        public void AWrongPayloadOrAnUnknownRequestMakesNoCommand()
        {
            IntPtr data = Marshal.AllocHGlobal(8);
            try
            {
                // Given a payload of the wrong size, or none at all, each maker returns null
                // instead of a command.
                Assert.Null(_makers[ValteNorService.PROCESS_PHONE_COMMAND].Process(data, 4));
                Assert.Null(_makers[ValteNorService.PROCESS_AUDIO_COMMAND].Process(data, 8));
                Assert.Null(_makers[ValteNorService.COPYDATA_ID_SHELL_TRANSFER].Process(IntPtr.Zero, 0));
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
            // Export has no maker in the collection, and a fresh tray context with no request
            // queued throws on GetRequest.
            Assert.Throws<KeyNotFoundException>(() => _makers[ValteNorService.COPYDATA_ID_EXPORT]);
            Assert.Throws<InvalidOperationException>(() => new TrayServiceContext().GetRequest());
        }

        /// <summary>
        /// Records posted callbacks without running them and hands back queued command lines in the
        /// order they were queued.
        /// </summary>
        private sealed class FakeCommandLineContext : ICommandLineContext
        {
            private readonly Queue<string[]> _queue = new Queue<string[]>();
            public readonly List<Action<object>> Posted = new List<Action<object>>();
            public void QueueCommand(string[] args) { _queue.Enqueue(args); }
            public string[] GetCommand() { return _queue.Dequeue(); }
            public void Post(Action<object> callback, object state) { Posted.Add(callback); }
        }

        [Fact]
        public void ACommandLineBecomesItsCommand()
        {
            FakeCommandLineContext context = new FakeCommandLineContext();
            ServiceLocator.Register<ICommandLineContext>(context);
            // Processing queues the arguments and posts exactly one callback to the context
            // instead of running the command at once.
            new CommandLineHandler().Process(new[] { "/shutdown" });
            Assert.Single(context.Posted);
            Assert.Equal("/shutdown", context.GetCommand()[0]);

            // Both - and / prefixes are accepted. /send with no arguments only shows help, and an
            // empty line makes no command.
            Assert.IsType<ShutdownCommand>(CommandLineHandler.MakeCommand(new[] { "-shutdown" }));
            Assert.IsType<DisplayHelpMessageCommand>(CommandLineHandler.MakeCommand(new[] { "/?" }));
            Assert.IsType<DisplayHelpMessageCommand>(CommandLineHandler.MakeCommand(new[] { "/send" }));
            Assert.Null(CommandLineHandler.MakeCommand(new string[0]));
            // /send takes the file list, and the address text after /to comes back as the same
            // bytes as Raw8.
            SendFilesCommand send = Assert.IsType<SendFilesCommand>(CommandLineHandler.MakeCommand(new[] { "/send", "/tmp/x.txt", "/to", PhoneText }));
            Assert.Equal(new[] { "/tmp/x.txt" }, Field<IEnumerable<string>>(send, "_sources"));
            Assert.Equal(Raw8, Field<byte[]>(send, "_raw8BluetoothAddress"));
        }

        /// <summary>
        /// Stands in for the system-event window, with a zero handle and registrations that do
        /// nothing.
        /// </summary>
        private sealed class FakeSystemEventHandler : ISystemEventHandler
        {
            public IntPtr Handle { get { return IntPtr.Zero; } }
            public void RegisterEventHandler(SystemEventHandleDelegate handler) { }
            public void DeregisterEventHandler(SystemEventHandleDelegate handler) { }
        }

        [Fact]
        public void NoticesQueueByPriorityAndAnEarlierOneWakesTheQueue()
        {
            ServiceLocator.Register<ISystemEventHandler>(new FakeSystemEventHandler());
            PriorityBasedNotifyIconManager manager = new PriorityBasedNotifyIconManager(1);
            // The notice thread does not keep the program alive after shutdown.
            Assert.True(Field<Thread>(manager, "m_NotifyThread").IsBackground);
            Type noticeType = typeof(PriorityBasedNotifyIconManager).GetNestedType("NotifyIcon", BindingFlags.NonPublic);
            MethodInfo insert = typeof(PriorityBasedNotifyIconManager).GetMethod("InsertNotify", BindingFlags.Instance | BindingFlags.NonPublic);
            AutoResetEvent wake = Field<AutoResetEvent>(manager, "m_newNotifyEvent");
            // Each notice gets the uuid priority × 10 plus the list length before insertion, so
            // priorities 2, 2, 4 and 3 give 20, 21, 42 and 33.
            foreach (int priority in new[] { 2, 2, 4, 3 })
            {
                object notice = Activator.CreateInstance(noticeType, true);
                noticeType.GetField("m_priority").SetValue(notice, priority);
                noticeType.GetField("m_uuid").SetValue(notice, (uint)priority * 10 + (uint)Field<IList>(manager, "m_notifyList").Count);
                insert.Invoke(manager, new[] { notice });
                // Every insert sets the wake event, and WaitOne(0) both checks it and resets it
                // for the next round.
                Assert.True(wake.WaitOne(0));
            }
            IList queue = Field<IList>(manager, "m_notifyList");
            // The list is ordered by falling priority and, within equal priority, by arrival: 42,
            // 33, 20, 21.
            Assert.Equal(new uint[] { 42, 33, 20, 21 }, queue.Cast<object>().Select(n => (uint)noticeType.GetField("m_uuid").GetValue(n)));
        }

        [Fact]
        public void ACompletedNoticeShortensTheFileAndPathBesideALongDeviceName()
        {
            // A name that just fits leaves no room for the file and the path.
            string name = new string('n', 128);
            // Registers a device with a 128-character name at the address the tray info carries,
            // so the notice looks up that name.
            Stack.AddPhone("00:11:22:33:44:77", name);
            CommApi.TrayInfo info = new CommApi.TrayInfo { addr = new CommApi.BD_ADDR { addr = new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x77 } }, fileName = @"C:\in\photo.jpg", pathName = @"C:\Users\me\Inbox" };
            // With the name taking up the room, the file name and the path are each cut down to an
            // ellipsis.
            Assert.Equal("Received the file ... from " + name + "." + Environment.NewLine + "Saved in ....", PermissionHelper.GetCompletedNotifyInfo(info, 0x1105));
        }

        [Fact]
        public void AGrantedPermissionIsKeptUntilItExpires()
        {
            ServiceLocator.Register<ISystemEventHandler>(new FakeSystemEventHandler());
            CommApi.BD_ADDR local = new CommApi.BD_ADDR { addr = Stack.LocalAddress };
            CommApi.BD_ADDR remote = new CommApi.BD_ADDR { addr = Plain6 };
            const uint opp = 0x1105;
            // The expiry is a UTC file time five minutes ahead.
            ulong expiry = (ulong)DateTime.UtcNow.AddMinutes(5).ToFileTimeUtc();
            PermissionHelper.WritePermissionTime(local, remote, opp, expiry);
            // A device the adapter does not know is named by its address.
            Assert.Equal("00:00:00:00:00:01", PermissionHelper.GetDeviceName(new CommApi.BD_ADDR { addr = new byte[] { 0, 0, 0, 0, 0, 1 } }));
            ulong stored = 0;
            // ReadPermission finds the stored grant and returns its expiry unchanged through the
            // ref argument.
            Assert.True(PermissionHelper.ReadPermission(local, remote, opp, ref stored));
            Assert.Equal(expiry, stored);

            Assert.True(StackService.Start(CommApi.DispatcherPort));
            try
            {
                PriorityBasedNotifyIconManager manager = new PriorityBasedNotifyIconManager(1);
                // A permission notice for a device with a live grant is answered straight away and
                // never queued.
                manager.DisplayNotifyIcon(new SystemTrayIcon(), 4, (int)NotifyInfoType.OPERATIONPOPMSGTYPE_PERMISSION, opp, new PermissionRequestExtension { localAddr = local, addr = remote });
                Assert.Empty(Field<IList>(manager, "m_notifyList"));
                Wait(() => StackService.PermissionFeedback.Any(f => f.Item3 == opp), "permission answer");
                // The answer sent back to the stack names the remote device.
                Assert.Equal(Plain6, StackService.PermissionFeedback.Last().Item2);
            }
            finally
            {
                StackService.Stop();
            }
            // The grant holds for this session; once expired, the next request resets it to denied.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn\Devices\00:1a:7d:da:71:0a\" + PhoneText);
            // The grant is recorded in the user's registry as trusted without saving, under the
            // service number as the value name.
            Assert.Equal((int)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_TRUSTED_WITHOUT_SAVE, (int)key.GetValue("1105"));
            // Moving the expiry a minute into the past makes the grant stale.
            PermissionHelper.WritePermissionTime(local, remote, opp, (ulong)DateTime.UtcNow.AddMinutes(-1).ToFileTimeUtc());
            PriorityBasedNotifyIconManager later = new PriorityBasedNotifyIconManager(1);
            try
            {
                later.DisplayNotifyIcon(new SystemTrayIcon(), 4, (int)NotifyInfoType.OPERATIONPOPMSGTYPE_PERMISSION, opp, new PermissionRequestExtension { localAddr = local, addr = remote });
            }
            catch (Exception e) when (!(e is Xunit.Sdk.XunitException))
            {
                // Showing the notice needs WPF's resources, which this machine lacks.
            }
            // The expired grant is reset to denied even though showing the notice may have thrown.
            Assert.Equal((int)CommApi.Device_Selection_Service_PERMISSION.DEVICE_SELECTION_SERVICE_DENIED, (int)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn\Devices\00:1a:7d:da:71:0a\" + PhoneText).GetValue("1105"));
        }

        [Fact]
        public void APhonebookSyncsFromThePhoneAndKeepsItsCallHistory()
        {
            string folder = Folders.GetArchiveFolderForBluetooth(Raw8);
            try
            {
                PhonebookProxy proxy = Make(() => new PhonebookProxy(PhoneInfo));
                int changes = 0;
                // Counts ContentChanged raises; each completed read raises it once.
                proxy.ContentChanged += delegate { changes++; };
                Make(() => { proxy.Sync(); return 0; });
                Wait(() => changes == 1 && !proxy.IsBusy, "phonebook read");
                Assert.Contains(proxy.Contacts, c => c.FirstName + " " + c.LastName == "Ann Example" && c.MobilePhone == "+15550100");
                // The call history comes from the same pull, including missed calls with their
                // times.
                Assert.Contains(proxy.CallHistory, c => c.Category == PhoneCallCategory.Missed && c.Time == new DateTime(2026, 12, 2, 12, 5, 0));

                // Three dialled numbers are logged, one of them twice. After the flush and
                // refresh, the latest dialled number comes first.
                proxy.UpdateHistory(new PhoneCallRecord { Category = PhoneCallCategory.Called, PhoneNumber = "+15550101" });
                proxy.UpdateHistory(new PhoneCallRecord { Category = PhoneCallCategory.Called, PhoneNumber = "+15550100" });
                proxy.UpdateHistory(new PhoneCallRecord { Category = PhoneCallCategory.Called, PhoneNumber = "+15550101" });
                bool flushed = false;
                // Flush writes the history and reports through the callback, which gets a null
                // error on success.
                Make(() => { proxy.Flush((r, e) => flushed = e == null); return 0; });
                Wait(() => flushed, "history written");
                Make(() => { proxy.Refresh(); return 0; });
                Wait(() => changes == 2 && !proxy.IsBusy, "phonebook read again");
                Assert.Equal(new[] { "+15550101", "+15550100" }, proxy.CallHistory.Where(c => c.Category == PhoneCallCategory.Called).Select(c => c.PhoneNumber).Take(2));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ARejectedPullLeavesTheProxiesFreeForTheNextSyncOfPhonebookAndSim()
        {
            // While the phone refuses pulls, both syncs must still end with IsBusy false so that
            // the next sync can start.
            Phone.RejectsPulls = true;
            PhonebookProxy phonebook = Make(() => new PhonebookProxy(PhoneInfo));
            SimStoreProxy sim = Make(() => new SimStoreProxy(PhoneInfo));
            Make(() => { phonebook.Sync(); sim.Sync(); return 0; });
            Wait(() => !phonebook.IsBusy && !sim.IsBusy, "pulls rejected");
            Phone.RejectsPulls = false;
            Make(() => { phonebook.Sync(); sim.Sync(); return 0; });
            Wait(() => phonebook.Contacts != null && sim.Contacts != null && !sim.IsBusy, "phonebook and SIM read");
            Assert.Contains(sim.Contacts, c => c.Name == "Carol Sim");
            // Removes the archive written by the successful sync.
            Directory.Delete(Folders.GetArchiveFolderForBluetooth(Raw8), true);
        }

        [Fact]
        public void ACallerIsNamedByAnyOfTheirNumbersAndVCardsComeFirst()
        {
            string path = Path.Combine(Folder, "pb.vcf");
            // Two vCards of different versions, the second with typed TEL parameters, check that
            // both forms are parsed.
            File.WriteAllText(path, "BEGIN:VCARD\r\nVERSION:2.1\r\nN:Lin;Wei\r\nTEL;HOME:+15550200\r\nTEL;CELL:+15550201\r\nEND:VCARD\r\n"
                + "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Example;Ann\r\nTEL;TYPE=WORK,VOICE:+15550300\r\nEND:VCARD\r\n");
            VCardContactCollection vcards = new VCardContactCollection();
            foreach (VCardContact contact in new VCardParser(path).Read()) vcards.Add(contact);
            // One SIM number is also a vCard number, so the lookup order decides which contact
            // comes back.
            SimContactCollection sim = new SimContactCollection { new SimContact { Name = "Wei SIM", Number = "+15550201" }, new SimContact { Name = "Sim Only", Number = "+15550400" } };

            // A number shared with a SIM entry still resolves to the vCard contact.
            Assert.Equal("Wei", ((VCardContact)new SearchContactWithPhoneNumberTask("+15550201", vcards, sim).Execute()).FirstName);
            Assert.Equal("Ann", ((VCardContact)new SearchContactWithPhoneNumberTask("+15550300", vcards, sim).Execute()).FirstName);
            // A number found only on the SIM resolves to the SIM contact.
            Assert.Equal("Sim Only", ((SimContact)new SearchContactWithPhoneNumberTask("+15550400", vcards, sim).Execute()).Name);
            // A null vCard list is accepted, and an unknown number gives null.
            Assert.Null(new SearchContactWithPhoneNumberTask("+15550999", null, sim).Execute());
        }
    }
}
