/*
 * Runs the CommApiInterop clients against the simulated BluetoothStack and checks the events and
 * results they report. StackTest is the base for most test classes. Its constructor resets the
 * stack, adds one phone and creates a private temporary folder. Dispose resets the stack again and
 * clears CommApi's static dispatcher. Each test makes its clients through Make, so events arrive
 * on the stack's thread, and it polls with Wait until a handler has stored the expected result.
 * The classes cover address conversion, OPP and BIP sending, PBAP and SAP pulls, a MAP session,
 * handsfree calls, device queries, event clients and the IPC channels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using BluetoothStack;
using CommApiInterop;
using CommApiInterop.TelriRio;
using Ipc = CommApiInterop.Ipc;
using Xunit;

namespace Tests
{
    /// <summary>006's clients against the Bluetooth stack stand-in, with one simulated phone.</summary>
    public abstract class StackTest : IDisposable
    {
        /// <summary>
        /// PhoneText and Plain6 hold the same address, as text and as bytes in written order; Raw8
        /// and Address are both derived from Plain6.
        /// </summary>
        protected const string PhoneText = "00:11:22:33:44:55";
        protected readonly RemoteDevice Phone;
        protected readonly byte[] Plain6 = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every test instance gets a folder
        /// of its own; the constructor creates it and Dispose deletes it.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "stack-test-" + Guid.NewGuid().ToString("N"));

        static StackTest()
        {
            // The clients post their events to the context of the thread that makes them; a
            // window made by another test must not leave one behind that nothing pumps.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from a reset stack
        /// holding exactly this one phone.
        /// </summary>
        protected StackTest()
        {
            // The reset comes before AddPhone, so the phone is added to a fresh stack state.
            Stack.Reset();
            // Tests that must act while a transfer is still running raise this to 50 before they
            // start it.
            Stack.StepDelay = 5;
            Phone = Stack.AddPhone(PhoneText, "Test Phone");
            Directory.CreateDirectory(Folder);
        }

        public virtual void Dispose()
        {
            Stack.Reset();
            // The request channel is made once for the program's life; each test starts its own service.
            typeof(CommApi).GetField("_dispatcher", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Only IOException is swallowed; any other failure to delete the folder fails the
            // test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Makes a client on a thread with no synchronization context, so that it raises its
        /// events in order on the stack's thread.
        /// </summary>
        protected static T Make<T>(Func<T> create)
        {
            // The caller's context is put back in the finally block, even when create throws.
            SynchronizationContext saved = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try { return create(); }
            finally { SynchronizationContext.SetSynchronizationContext(saved); }
        }

        /// <summary>
        /// Computed from Plain6 on each read; as AddressTests shows, it is the six bytes reversed
        /// followed by two zero bytes.
        /// </summary>
        protected byte[] Raw8 { get { return CommApi.ToRaw8BloothAddress(Plain6); } }

        /// <summary>
        /// Built with a class of device of 0 and an empty service list.
        /// </summary>
        protected BluetoothDeviceInfo PhoneInfo { get { return new BluetoothDeviceInfo(Raw8, "Test Phone", 0, new int[0]); } }

        protected Win32.BLUETOOTH_ADDRESS Address { get { return new Win32.BLUETOOTH_ADDRESS { rgBytes = Raw8 }; } }

        /// <summary>
        /// The condition is checked before each 5 ms sleep, so one that is already true returns at
        /// once. Once more than 10 seconds have passed, it throws TimeoutException carrying the
        /// description.
        /// </summary>
        protected static void Wait(Func<bool> until, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until())
            {
                if (watch.Elapsed.TotalSeconds > 10) throw new TimeoutException(what);
                Thread.Sleep(5);
            }
        }

        protected string NewFile(string name, int size)
        {
            string path = Path.Combine(Folder, name);
            // Each byte is its index cast to byte, which wraps in the default unchecked context:
            // in a 300-byte file, byte 256 is 0 and byte 299 is 43.
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }
    }

    /// <summary>
    /// Does not derive from StackTest, so these checks use no stack reset or phone.
    /// </summary>
    public class AddressTests
    {
        [Fact]
        public void TextAndRawAddressesRoundTrip()
        {
            byte[] raw8 = CommApi.ToRaw8BloothAddress("00:11:22:33:44:55");
            // Raw form: the six written bytes in reverse order, padded with two zeros to eight.
            Assert.Equal(new byte[] { 0x55, 0x44, 0x33, 0x22, 0x11, 0x00, 0, 0 }, raw8);
            Assert.Equal("00:11:22:33:44:55", CommApi.ToBloothAddress(raw8));
            Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 }, CommApi.ToPlain6BluetoothAddress(raw8));
            // Converting to plain and back gives the same raw bytes.
            Assert.Equal(raw8, CommApi.ToRaw8BloothAddress(CommApi.ToPlain6BluetoothAddress(raw8)));
        }

        /// <summary>
        /// One input has only five groups; the other has a group that is not hex.
        /// </summary>
        [Theory]
        [InlineData("00:11:22:33:44")]
        [InlineData("00:11:22:33:44:zz")]
        public void ABadAddressIsRefused(string _sText)
        {
            Assert.Throws<ArgumentException>(() => CommApi.ToRaw8BloothAddress(_sText));
            // A byte array of the wrong length is refused in the same way as bad text.
            Assert.Throws<ArgumentException>(() => CommApi.ToRaw8BloothAddress(new byte[5]));
            // Disposed here: a client left to its finalizer would clear a later client's notification.
            using (OppClient client = new OppClient())
                Assert.Throws<ArgumentException>(() => client.SendFileAsync("x", new byte[8]));
        }

        [Fact]
        public void AServiceIsSupportedOnlyWhenListed()
        {
            // Only a UUID that appears in the service list counts as supported.
            Assert.False(new BluetoothDeviceInfo(new byte[8], "x", 0, new[] { 0x1105 }).IsServiceSupported(0));
            Assert.True(new BluetoothDeviceInfo(new byte[8], "x", 0, new[] { 0x1105 }).IsServiceSupported(0x1105));
        }
    }

    public class TransferTests : StackTest
    {
        [Fact]
        public void OppSendsAFileWithProgressAndCompletion()
        {
            List<int> progress = new List<int>();
            SendFileCompletedEventArgs done = null;
            using (OppClient client = Make(() => new OppClient()))
            {
                // Every progress report is kept, so the last one can be checked as 100.
                client.SendFileProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                client.SendFileCompleted += (s, e) => done = e;
                client.SendFileAsync(NewFile("a.txt", 10000), Plain6);
                // The wait stays inside the using block so the client is still alive when
                // completion arrives. The asserts below read only the captured arguments.
                Wait(() => done != null, "OPP completion");
            }
            Assert.Null(done.Error);
            Assert.False(done.Suspended);
            Assert.Equal(100, progress.Last());
            Assert.Equal(10000, Phone.ReceivedFiles.Single().Data.Length);
        }

        [Fact]
        public void OppCancelAndPauseEndTheTransfer()
        {
            // Slower steps leave time to see IsPausable and act before the 100000-byte file
            // finishes.
            Stack.StepDelay = 50;
            using (OppClient client = Make(() => new OppClient()))
            {
                SendFileCompletedEventArgs done = null;
                client.SendFileCompleted += (s, e) => done = e;
                client.SendFileAsync(NewFile("b.txt", 100000), Plain6);
                // Cancel is sent only once the client reports the transfer can be paused, so it
                // hits a running transfer.
                Wait(() => client.IsPausable, "pausable");
                client.CancelAsync();
                Wait(() => done != null, "cancelled");
                Assert.IsType<SendFileAbortedException>(done.Error);

                // done is cleared so the next wait sees the second transfer's completion. The same
                // client is reused after a cancel.
                done = null;
                client.SendFileAsync(NewFile("c.txt", 100000), Plain6);
                Wait(() => client.IsPausable, "pausable again");
                client.PauseAsync();
                Wait(() => done != null, "paused");
                // A pause completes with Suspended set and no error, unlike a cancel, which
                // carries SendFileAbortedException.
                Assert.True(done.Suspended);
                Assert.Null(done.Error);
            }
            // Neither the cancelled nor the paused file reaches the phone.
            Assert.Empty(Phone.ReceivedFiles);
        }

        [Fact]
        public void BipSendsAnImageWithProgress()
        {
            int progress = 0;
            AsyncCompletedEventArgs done = null;
            using (BipClient client = Make(() => new BipClient()))
            {
                // Only the latest percentage is kept.
                client.SendFileProgressChanged += (s, e) => progress = e.ProgressPercentage;
                client.SendFileCompleted += (s, e) => done = e;
                client.SendFileAsync(NewFile("p.jpg", 9000), Plain6);
                Wait(() => done != null, "BIP completion");
            }
            Assert.Null(done.Error);
            Assert.Equal(100, progress);
            // Profile tells this delivery apart from one sent over OPP.
            Assert.Equal("BIP", Phone.ReceivedFiles.Single().Profile);
        }

        [Fact]
        public void BipCancelEndsTheTransferAsCancelled()
        {
            Stack.StepDelay = 50;
            int progress = 0;
            AsyncCompletedEventArgs done = null;
            using (BipClient client = Make(() => new BipClient()))
            {
                client.SendFileProgressChanged += (s, e) => progress = e.ProgressPercentage;
                client.SendFileCompleted += (s, e) => done = e;
                client.SendFileAsync(NewFile("q.jpg", 100000), Plain6);
                // Waiting for the first progress ensures the cancel reaches a transfer already
                // under way.
                Wait(() => progress > 0, "BIP progress");
                client.CancelAsync();
                Wait(() => done != null, "BIP cancelled");
            }
            Assert.IsType<SendFileAbortedException>(done.Error);
            // Cancelled is true here; in the failure test below the same exception comes with
            // Cancelled false.
            Assert.True(done.Cancelled);
            Assert.Empty(Phone.ReceivedFiles);
        }

        [Fact]
        public void BipToADeviceWithoutImagingFails()
        {
            // Without the imaging service, the send fails instead of running.
            Phone.Services.Remove(RemoteDevice.Bip);
            AsyncCompletedEventArgs done = null;
            using (BipClient client = Make(() => new BipClient()))
            {
                client.SendFileCompleted += (s, e) => done = e;
                client.SendFileAsync(NewFile("p.jpg", 10), Plain6);
                Wait(() => done != null, "BIP failure");
            }
            Assert.IsType<SendFileAbortedException>(done.Error);
            Assert.False(done.Cancelled);
        }
    }

    public class PullTests : StackTest
    {
        [Fact]
        public void PbapPullsThePhonebookIntoTheFolder()
        {
            PullPbapArchiveCompletedEventArgs done = null;
            using (PbapClient client = Make(() => new PbapClient()))
            {
                // A second client of the agent, made and disposed, leaves the first one heard.
                Make(() => new PbapClient()).Dispose();
                client.PullArchiveCompleted += (s, e) => done = e;
                client.PullArchiveAsync(Plain6, Folder);
                // IsBusy is already true when PullArchiveAsync returns. A second pull while busy
                // throws InvalidOperationException at once rather than being queued.
                Assert.True(client.IsBusy);
                Assert.Throws<InvalidOperationException>(() => client.PullArchiveAsync(Plain6, Folder));
                Wait(() => done != null, "PBAP pull");
                Assert.False(client.IsBusy);
            }
            Assert.Null(done.Error);
            // Result is indexed by category and gives the path of the file written for that
            // category.
            Assert.True(done.Result.Exists(PbapCategory.Contact));
            Assert.Contains("TEL;CELL:+15550100", File.ReadAllText(done.Result[PbapCategory.Contact]));
            Assert.Contains("Carol Sim", File.ReadAllText(done.Result[PbapCategory.SimContact]));
        }

        [Fact]
        public void ARejectedPullEndsWithAnError()
        {
            // The flag makes both the PBAP and the SAP pull fail. Both run at the same time
            // against the one phone, and each reports its own rejection exception type.
            Phone.RejectsPulls = true;
            PullPbapArchiveCompletedEventArgs pbap = null;
            PullSapArchiveCompletedEventArgs sap = null;
            using (PbapClient client = Make(() => new PbapClient()))
            using (SapClient sim = Make(() => new SapClient()))
            {
                client.PullArchiveCompleted += (s, e) => pbap = e;
                sim.PullArchiveCompleted += (s, e) => sap = e;
                client.PullArchiveAsync(Plain6, Folder);
                sim.PullArchiveAsync(Plain6, Folder);
                Wait(() => pbap != null && sap != null, "rejections");
                // A rejected pull still clears IsBusy on both clients.
                Assert.False(client.IsBusy || sim.IsBusy);
            }
            Assert.IsType<PullPbapArchiveRejectedException>(pbap.Error);
            Assert.IsType<PullSapArchiveRejectedException>(sap.Error);
        }

        [Fact]
        public void SapPullsTheSimStore()
        {
            PullSapArchiveCompletedEventArgs done = null;
            using (SapClient client = Make(() => new SapClient()))
            {
                // As in the PBAP test, a second SAP client is made and disposed before the first
                // one pulls.
                Make(() => new SapClient()).Dispose();
                client.PullArchiveCompleted += (s, e) => done = e;
                client.PullArchiveAsync(Plain6, Folder);
                Wait(() => done != null, "SAP pull");
            }
            // Store is the path of a file holding one line per SIM entry; here there is exactly
            // one.
            Assert.True(done.Result.IsExsit);
            Assert.Equal("Carol Sim,+15550102", File.ReadAllLines(done.Result.Store).Single());
        }
    }

    public class MapTests : StackTest
    {
        private readonly string _documents;

        public MapTests()
        {
            // MapClient keeps its files under the user's Documents folder, which it finds as a
            // drive-qualified path in the registry.
            _documents = Path.Combine(Folder, "C:Documents");
            // The registry value is written in the constructor, so it is in place before the test
            // makes its MapClient.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").SetValue("Personal", _documents);
        }

        [Fact]
        public void MapWalksTheFoldersListsReadsMarksAndDeletes()
        {
            int connected = 0, folders = 0;
            PullMapArchiveCompletedEventArgs result = null;
            using (MapClient client = Make(() => new MapClient()))
            {
                client.ConnectMapCompleted += (s, e) => connected++;
                client.SetMapFolderCompleted += (s, e) => folders++;
                client.PullMapArchiveCompleted += (s, e) => result = e;
                // Connecting comes first; the folder steps are sent only after one
                // ConnectMapCompleted.
                client.ConnectMapAsync(new ConnectMapPara { plain6BluetoothAddress = Plain6 });
                Wait(() => connected == 1, "connect");

                // Each step names a folder and its parent, going from Root down to inbox. The loop
                // waits for one more SetMapFolderCompleted before the next step, so the changes
                // reach the phone in order.
                foreach (var step in new[] { Tuple.Create("telecom", "Root"), Tuple.Create("msg", "telecom"), Tuple.Create("inbox", "msg") })
                {
                    // before is declared inside the loop, so each wait compares against that
                    // step's own starting count.
                    int before = folders;
                    client.SetMapFolderAsync(new SetFolderPara { plain6BluetoothAddress = Plain6, currentnodeName = step.Item1, parentnodeName = step.Item2 });
                    Wait(() => folders == before + 1, "folder " + step.Item1);
                }
                // The agent's current folder is the walked path joined with slashes.
                Assert.Equal("telecom/msg/inbox", MapAgent.CurrentFolder);

                Phone.Folders["inbox"][1].HighPriority = true;
                client.UpdateMsgListAsync(new UpdateMsgListPara { plain6BluetoothAddress = Plain6, currentnodeName = "inbox" });
                Wait(() => result != null, "listing");
                Assert.Equal(MapCategory.MAP_MSGLIST_NORMAL, result.Result.CurStatus);
                // LoadXmlObject returns a native handle that must be released with
                // DestroyXmlObject once the reads below are done.
                IntPtr listing = UtilsMethods.LoadXmlObject(result.Result.MsglistPath, "");
                Assert.Equal("MAP-msg-listing", Marshal.PtrToStringAuto(UtilsMethods.GetXmlElementName(listing)));
                // Two children, one for each message in the inbox.
                Assert.Equal(2u, UtilsMethods.GetXmlChildernNumber(listing));
                IntPtr first = UtilsMethods.GetXmlChildByIndex(listing, 0);
                Assert.Equal("handle", Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeNameByIndex(first, 0)));
                // The first child's first attribute is the handle used by the next requests.
                Assert.Equal("20000100001", Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(first, 0)));
                UtilsMethods.DestroyXmlObject(listing);

                // Listing, message fetch, status change and delete all report through
                // PullMapArchiveCompleted, so result is cleared before each request.
                result = null;
                client.UpdateMsgAsync(new UpdateMsgPara { plain6BluetoothAddress = Plain6, currentmsghandle = "20000100001" });
                Wait(() => result != null, "message");
                Assert.Equal(MapCategory.CATEGORY_INBOX_MSG, result.Result.CurStatus);
                Assert.Equal("Hello from Ann", Marshal.PtrToStringAuto(MapObjectParseLibMethods.ParseMapMessage(result.Result.MsgPath)));
                // Fetching message 20000100001, the first inbox entry, marks it read on the phone.
                Assert.True(Phone.Folders["inbox"][0].Read);

                // The status sent is the inverse of the current one: a read message becomes unread.
                result = null;
                client.SetMsgStatusAsync(new SetMsgStatusPara { plain6BluetoothAddress = Plain6, currentmsghandle = "20000100001", currentstatus = 1 });
                Wait(() => result != null, "status");
                Assert.False(Phone.Folders["inbox"][0].Read);

                result = null;
                // Deleting the second message leaves one in inbox and moves one to deleted. The
                // completion reports opcode 6.
                client.DeleteMsgAsync(new DeleteMsgPara { plain6BluetoothAddress = Plain6, currentmsghandle = "20000100002" });
                Wait(() => result != null, "delete");
                Assert.Equal(6, result.Opcode);
                Assert.Single(Phone.Folders["inbox"]);
                Assert.Single(Phone.Folders["deleted"]);
            }
        }
    }

    public class HandsfreeTests : StackTest
    {
        [Fact]
        public void ADialledCallIsTalkedAndHungUp()
        {
            // States are collected, so that after the call reaches Talking the test can check it
            // passed through Setupping.
            CombineAgent.AnswerDelay = 50;
            using (HandsfreeClient client = Make(() => new HandsfreeClient(Raw8)))
            {
                List<HandsfreeStatus> states = new List<HandsfreeStatus>();
                // Events arrive on the stack's thread while the test thread reads the list, so
                // both sides lock it.
                client.StatusChanged += (s, e) => { lock (states) states.Add(e.NewStatus); };
                client.DialPhoneNumber("5550199");
                Wait(() => client.Status == HandsfreeStatus.Talking, "talking");
                Assert.Equal("5550199", client.PhoneNumber);
                Assert.Contains(HandsfreeStatus.Setupping, states);

                client.SendDtmf((byte)'7');
                // Checked with no Wait: the phone already holds the digit when SendDtmf returns.
                Assert.Equal("7", Phone.Dtmf);
                // Dialling during a call throws rather than starting a second one.
                Assert.Throws<InvalidOperationException>(() => client.DialPhoneNumber("1"));

                client.HangUp();
                Wait(() => client.Status == HandsfreeStatus.Connected, "hung up");
                // After hanging up, the number is an empty string, not null.
                Assert.Equal("", client.PhoneNumber);
            }
        }

        [Fact]
        public void AFailedDialLeavesTheClientFreeToDialAgain()
        {
            // With no handsfree gateway on the phone, DialPhoneNumber throws at once and the
            // status stays Pending.
            Phone.Services.Remove(RemoteDevice.HandsfreeGateway);
            using (HandsfreeClient client = Make(() => new HandsfreeClient(Raw8)))
            {
                Assert.Throws<CombineAgentException>(() => client.DialPhoneNumber("5550199"));
                Assert.Equal(HandsfreeStatus.Pending, client.Status);
                // The second attempt throws the same CombineAgentException, not
                // InvalidOperationException, so the failed dial left the client free.
                Assert.Throws<CombineAgentException>(() => client.DialPhoneNumber("5550199"));
            }
        }

        [Fact]
        public void AnIncomingCallRingsAndIsAnswered()
        {
            using (HandsfreeClient client = Make(() => new HandsfreeClient(Raw8)))
            {
                List<HandsfreeStatus> states = new List<HandsfreeStatus>();
                client.StatusChanged += (s, e) => { lock (states) states.Add(e.NewStatus); };
                // The call starts from the phone's side. The status and the caller number are
                // awaited separately, as they may arrive one after the other.
                CombineAgent.Ring(Phone, "5550142");
                Wait(() => client.Status == HandsfreeStatus.IncomingCall, "ringing");
                Wait(() => client.PhoneNumber == "5550142", "caller number");
                // An incoming call never passes through Calling.
                lock (states) Assert.DoesNotContain(HandsfreeStatus.Calling, states);
                client.AnswerCall();
                Wait(() => client.Status == HandsfreeStatus.Talking, "answered");
                client.HangUp();
                // A hang-up after an answered incoming call ends in Waiting, whereas the dialled
                // call above ended in Connected.
                Wait(() => client.Status == HandsfreeStatus.Waiting, "hung up");
            }
        }

        [Fact]
        public void ThePhonesPropertiesAreReported()
        {
            // Set on the phone before the client exists, so the values are read from the phone
            // when requested.
            Phone.BatteryLevel = 3;
            Phone.NetworkOperator = "Carrier";
            using (HandsfreeClient client = Make(() => new HandsfreeClient(Raw8)))
            {
                List<HandsfreeProperty> changed = new List<HandsfreeProperty>();
                client.PropertyChanged += (s, e) => { lock (changed) changed.Add(e.Property); };
                client.RetrieveBatteryLevel();
                client.RetrieveSignalLevel();
                client.RetrieveNetworkOperator();
                // The signal level of 4 is not set by this test; it comes from the phone as added
                // by the base constructor.
                Wait(() => client.NetworkOperator == "Carrier" && client.BatteryLevel == 3 && client.SignalLevel == 4, "properties");
                Assert.Equal(HandsfreeServiceStatus.On, client.ServiceStatus);
                Assert.Contains(HandsfreeProperty.BatteryLevel, changed);

                CombineAgent.Disconnect(Phone);
                // Once the link drops, the operator becomes null and the battery level -1.
                Wait(() => client.Status == HandsfreeStatus.Disconnected && client.NetworkOperator == null, "link down");
                Assert.Equal(-1, client.BatteryLevel);
            }
        }

        [Fact]
        public void EventsOfAnotherPhoneAreIgnored()
        {
            // This phone differs from the test phone only in its last byte.
            RemoteDevice other = Stack.AddPhone("00:11:22:33:44:66", "Other");
            using (HandsfreeClient client = Make(() => new HandsfreeClient(Raw8)))
            {
                CombineAgent.Ring(other, "1");
                // Nothing will change if the event is correctly ignored, so a fixed sleep is used
                // instead of Wait.
                Thread.Sleep(100);
                Assert.Equal(HandsfreeStatus.Pending, client.Status);
            }
        }

        [Fact]
        public void TheListenerOpensForAPhoneThatAsks()
        {
            HandsfreeOpenEventArgs opened = null;
            using (HandsfreeListener listener = Make(() => new HandsfreeListener()))
            {
                listener.Open += (s, e) => opened = e;
                CombineAgent.OpenWindow(Phone);
                Wait(() => opened != null, "open");
            }
            // The address in the open event converts back to the test phone's text form.
            Assert.Equal(PhoneText, CommApi.ToBloothAddress(opened.Raw8BluetoothAddress));
        }
    }

    public class DeviceQueryTests : StackTest
    {
        [Fact]
        public void TheWindowsDeviceQueriesAnswerFromTheStack()
        {
            BluetoothDeviceInfo info = CommApi.GetBluetoothDeviceInfo(PhoneText);
            Assert.Equal("Test Phone", info.Name);
            Assert.True(info.IsServiceSupported(RemoteDevice.Opp));
            Assert.True(CommApi.IsBluetoothDeviceExist());
            // An address the stack does not know throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => CommApi.GetBluetoothDeviceInfo("00:00:00:00:00:01"));

            // A HID device is added beside the phone. Filtering by OPP finds only the phone; an
            // empty filter returns both devices.
            Stack.Add(new RemoteDevice { Address = Stack.Parse("00:aa:bb:cc:dd:ee"), Name = "Mouse", ClassOfDevice = 0x2580, Services = { RemoteDevice.Hid } });
            Assert.Equal(new[] { "Test Phone" }, CommApi.SearchBluetoothDevice(new[] { RemoteDevice.Opp }).Select(d => d.Name));
            Assert.Equal(2, CommApi.SearchBluetoothDevice(new int[0]).Count);
        }

        [Fact]
        public void ThePickerReturnsNoDeviceWhenNoneIsChosen()
        {
            // No owner window is given; with nothing chosen, Show returns false and DeviceInfo
            // stays null.
            SelectBluetoothDeviceDialog dialog = new SelectBluetoothDeviceDialog(IntPtr.Zero);
            Assert.False(dialog.Show());
            Assert.Null(dialog.DeviceInfo);
        }
    }

    public class EventTests : StackTest
    {
        [Fact]
        public void HidCommandsComeBackAsEvents()
        {
            Stack.Add(new RemoteDevice { Address = Stack.Parse("00:aa:bb:cc:dd:ee"), Name = "Mouse", ClassOfDevice = 0x2580, Services = { RemoteDevice.Hid } });
            List<int> events = new List<int>();
            using (HidClient client = Make(() => new HidClient()))
            {
                client.OnHidEvent += (type, data, size) =>
                {
                    // Each event's payload is converted to HidEvt, and only its event code is
                    // kept.
                    CommApi.HidEvt evt = CommApi.ToStructure<CommApi.HidEvt>(data, size);
                    lock (events) events.Add(evt.Event.btEvent);
                };
                Win32.BLUETOOTH_ADDRESS mouse = new Win32.BLUETOOTH_ADDRESS { rgBytes = CommApi.ToRaw8BloothAddress("00:aa:bb:cc:dd:ee") };
                // Commands 1 and 2010 are answered by events 2005 and 2011; only their presence is
                // checked, not their order.
                client.SendHidCommand(1, mouse);
                client.SendHidCommand(2010, mouse);
                Wait(() => events.Count == 2, "HID events");
            }
            Assert.Contains(2005, events);
            Assert.Contains(2011, events);
        }

        [Fact]
        public void LeCommandsKeepTheirSettingsAndAlertsArrive()
        {
            using (LeClient client = Make(() => new LeClient()))
            {
                uint range = 0;
                // Command 1214 stores the value 100, which 1212 then reads back through the ref
                // argument.
                Assert.Equal(0, client.SendLeCommand(1214, Address, 100));
                Assert.Equal(0, client.SendLeCommand(1212, Address, ref range));
                Assert.Equal(100u, range);
                // Command 1210 returns non-zero until 1202 has been sent, and 0 after it.
                Assert.NotEqual(0, client.SendLeCommand(1210, Address));
                Assert.Equal(0, client.SendLeCommand(1202, Address));
                Assert.Equal(0, client.SendLeCommand(1210, Address));

                byte[] alert = null;
                // The alert payload is 10 bytes: an Int32 level, followed by the device's six-byte
                // plain address.
                client.OnLeEvent += data => { byte[] copy = new byte[10]; Marshal.Copy(data, copy, 0, 10); alert = copy; };
                LeAgent.Alert(Phone, 3);
                Wait(() => alert != null, "LE alert");
                Assert.Equal(3, BitConverter.ToInt32(alert, 0));
                Assert.Equal(Plain6, alert.Skip(4).ToArray());
            }
        }

        [Fact]
        public void TheSignalIconFollowsTheWatchedDevice()
        {
            // This client is set up with Initialize and torn down with Uninitialize, not through
            // using.
            IconClient client = Make(() => new IconClient());
            int center = -1, rss = -1;
            client.OnIconEvent += (c, r) => { center = c; rss = r; };
            client.Initialize(Address);
            IconAgent.SetSignal(Phone, 2, 5);
            // rss is assigned after center in the handler, so once rss is 5 center has been set as
            // well.
            Wait(() => rss == 5, "icon");
            Assert.Equal(2, center);
            client.Uninitialize();
        }

        [Fact]
        public void TheAppServerReportsDevicesRadioAndNotices()
        {
            List<string> seen = new List<string>();
            CommApi.NotifyInfo notice = default(CommApi.NotifyInfo);
            Win32.BLUETOOTH_ADDRESS removed = default(Win32.BLUETOOTH_ADDRESS);
            using (AppSvrClient client = Make(() => new AppSvrClient()))
            {
                client.OnDeviceAdded += (p, s, c) => { lock (seen) seen.Add("added"); };
                client.OnRadioOff += (p, s, c) => { lock (seen) seen.Add("radio off"); };
                client.OnNotifyRequest += (ref CommApi.NotifyInfo info, IntPtr c) => { notice = info; lock (seen) seen.Add("notice"); };
                // Win7UI reads the removed device as a BLUETOOTH_ADDRESS.
                client.OnDeviceRemoved += (p, s, c) => { removed = (Win32.BLUETOOTH_ADDRESS)Marshal.PtrToStructure(p, typeof(Win32.BLUETOOTH_ADDRESS)); lock (seen) seen.Add("removed"); };
                // Adding and then removing a phone raises both the added and the removed events.
                // Together with radio off and the notice, four entries are expected.
                Stack.Remove(Stack.AddPhone("00:11:22:33:44:77", "Another"));
                Stack.SetRadio(false);
                AppSvrAgent.RaiseNotify(0, 0x1105, Phone, "photo.jpg", "/tmp");
                Wait(() => seen.Count == 4, "app server events");
                Assert.True(new AppSvrClient()._bDeviceDisable);
            }
            Assert.Equal(0x1105u, notice.uuid);
            Assert.Equal("photo.jpg", notice.trayInfo.fileName);
            // The notice carries the address in plain order, while the removed event below carries
            // the raw eight-byte form.
            Assert.Equal(Plain6, notice.trayInfo.addr.addr);
            Assert.Equal(CommApi.ToRaw8BloothAddress("00:11:22:33:44:77"), removed.rgBytes);
        }

        [Fact]
        public void AnAudioCommandIsAnsweredWithItsState()
        {
            using (AudioClient client = Make(() => new AudioClient()))
            {
                List<AudioCmd> replies = new List<AudioCmd>();
                client.OnAudioEvent += (data, size) => { lock (replies) replies.Add(CommApi.ToStructure<AudioCmd>(data, size)); };
                // Four commands are sent in order, and each reply reports the state reached:
                // connect and status give connected; disconnect and the later status give
                // disconnected.
                foreach (uint operation in new[] { AudioUtil.AUDIO_CONNECT, AudioUtil.AUDIO_GETSTATUS, AudioUtil.AUDIO_DISCONNECT, AudioUtil.AUDIO_GETSTATUS })
                    client.SendAudioCommand(new AudioCmd { flag = AudioUtil.AUDIO_FLAG_UI, operation = operation, audioId = AudioUtil.AUDIO_SINK, addr = Address });
                Wait(() => replies.Count == 4, "audio events");
                Assert.Equal(new[] { AudioUtil.AUDIO_CONNTECTED, AudioUtil.AUDIO_CONNTECTED, AudioUtil.AUDIO_DISCONNECTED, AudioUtil.AUDIO_DISCONNECTED }, replies.Select(r => r.operation));
                // Replies carry the address in raw eight-byte form.
                Assert.Equal(Raw8, replies[0].addr.rgBytes);
            }
        }
    }

    /// <summary>
    /// The test instance itself is the observer handed to the IPC server, which calls
    /// OnReceiveIpcRequest for each request it accepts.
    /// </summary>
    public class IpcTests : StackTest, IPodIpcObserver
    {
        private readonly List<string> _requests = new List<string>();

        public void OnReceiveIpcRequest(Guid serviceId, string request, IntPtr data, uint dataSize)
        {
            // Each request is recorded as name, size and last address byte; the address is read
            // only when at least six bytes came. With Plain6 the last byte is 0x55, giving
            // "PROCESS_AUDIO_COMMAND:6:85". The lock is needed because the server calls this on
            // its own thread.
            lock (_requests) _requests.Add(request + ":" + dataSize + ":" + (dataSize >= 6 ? CommApi.ToStructure<CommApi.BD_ADDR>(data).addr[5] : 0));
        }

        [Fact]
        public void ATrayRequestArrivesAndAnEventGoesBack()
        {
            // Server and client stub use the same TCP port.
            using (PodIpc server = PodIpc.CreateTcpIpc(16544, false, this))
            {
                List<uint> events = new List<uint>();
                Ipc.SafeNativeMethods.IpcAction onEvent = (data, size, ctx) =>
                {
                    var e = CommApi.ToStructure<Ipc.SafeNativeMethods.IpcEvent>(data);
                    // Type and length are packed into one number: event type 7 with a six-byte
                    // BD_ADDR gives 7 * 1000 + 6 = 7006.
                    lock (events) events.Add(e.eventType * 1000 + e.bufLen);
                };
                // The stub is destroyed in the finally block even if an assert fails.
                IntPtr client = Ipc.SafeNativeMethods.CreateIpcStub(Ipc.SafeNativeMethods.PROTOCAL_TYPE.PROTOCAL_TCP, true, onEvent, IntPtr.Zero, 16544);
                try
                {
                    Send(client, ValteNorService.ServiceId, ValteNorService.PROCESS_AUDIO_COMMAND, Plain6);
                    // A request shorter than its header is dropped.
                    IntPtr shortData = Marshal.AllocHGlobal(4);
                    // Four bytes are fewer than an IPC_COMMAND header, so the server drops this
                    // request and only two are counted.
                    Ipc.SafeNativeMethods.SendIpcData(client, shortData, 4);
                    Marshal.FreeHGlobal(shortData);
                    Send(client, ValteNorService.ServiceId, ValteNorService.HID_NOTIFY_ICON, Plain6);
                    Wait(() => _requests.Count == 2, "requests");
                    Assert.Equal("PROCESS_AUDIO_COMMAND:6:85", _requests[0]);

                    Assert.True(server.FireEvent(ValteNorService.ServiceId, 7, new CommApi.BD_ADDR { addr = Plain6 }));
                    Wait(() => events.Count == 1, "event");
                    Assert.Equal(7006u, events[0]);
                }
                finally
                {
                    Ipc.SafeNativeMethods.DestroyIpcStub(client);
                }
            }
        }

        private static void Send(IntPtr client, Guid service, string function, byte[] payload)
        {
            // The buffer is the IPC_COMMAND header, naming the target service and function,
            // followed directly by the payload bytes.
            var command = new Ipc.SafeNativeMethods.IPC_COMMAND { target = service, functionName = function };
            // Marshal.SizeOf gives the unmanaged size of the header, which is where the payload
            // starts.
            int head = Marshal.SizeOf(command);
            IntPtr data = Marshal.AllocHGlobal(head + payload.Length);
            // fDeleteOld is false because the memory is freshly allocated and holds no earlier
            // structure to free.
            Marshal.StructureToPtr(command, data, false);
            Marshal.Copy(payload, 0, data + head, payload.Length);
            Assert.True(Ipc.SafeNativeMethods.SendIpcData(client, data, (uint)(head + payload.Length)));
            Marshal.FreeHGlobal(data);
        }

        [Fact]
        public void ADispatcherRequestIsAnsweredWithEvents()
        {
            // Dispose cleared the static dispatcher, so CommApi.Dispatcher connects to the service
            // started here. The service is stopped in the finally block.
            Assert.True(StackService.Start(CommApi.DispatcherPort));
            try
            {
                List<CommApi.phoneIPC2UIMSGBase> replies = new List<CommApi.phoneIPC2UIMSGBase>();
                // Subscribe returns a disposable, ending the subscription with the inner using
                // block. Only events from the SPP service are kept.
                using (CommApi.Dispatcher.Subscribe((service, type, data, size) =>
                {
                    if (service == CommApi.SppServiceId) lock (replies) replies.Add(CommApi.ToStructure<CommApi.phoneIPC2UIMSGBase>(data, size));
                }))
                {
                    CommApi.Dispatcher.InvokeSppConnect(Raw8);
                    CommApi.Dispatcher.InvokeSppSendShortMessage("+15550100", "On my way", Raw8);
                    Wait(() => replies.Count == 2, "SPP replies");
                }
                Assert.Equal(CommApi.ADV_PHONE_EVENT.SPP_CONNECT_COMPLETED, replies[0].phoneEvent);
                Assert.Equal(CommApi.ADV_PHONE_EVENT.SPP_SEND_MESSAGE_SUCCEEDED, replies[1].phoneEvent);
                Assert.Equal(Raw8, replies[1].btaddr);
                Assert.Equal("On my way", Phone.SentShortMessages.Single().Number);
                // Calling the extension method with a null dispatcher throws
                // ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => CommApiDispatcherExtensions.InvokeSppConnect(null, Raw8));
            }
            finally
            {
                StackService.Stop();
            }
        }
    }
}
