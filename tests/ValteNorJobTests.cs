/*
 * Drives the file-transfer service, the contact-saving tasks, the short-message and dial view
 * models, and the message-store model end to end against the stack's simulated phone. Each test
 * starts a background job, waits on it through Wait, then checks both the model's state and what
 * the phone recorded. Services and view models are built inside Make, and several commands are
 * also run inside Make. The transfer test sets a small static chunk size and restores 4096 at the
 * end. The message-page test reorders the phone's folders before syncing, and its later assertions
 * depend on that step running first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BluetoothStack;
using CommApiInterop;
using CommApiInterop.TelriRio;
using Pritebex.Contacts;
using ValteNor;
using ValteNor.Commands;
using ValteNor.Infrastructure;
using ValteNor.Infrastructure.Events;
using ValteNor.Services;
using ValteNor.Tasks;
using Xunit;
using Stack = BluetoothStack.Stack;

namespace Tests
{
    /// <summary>ValteNor's jobs through its services, tasks and proxies, against the stack stand-in.</summary>
    public class ValteNorJobTests : StackTest
    {
        /// <summary>
        /// Writes a file of size bytes under the test folder whose bytes count 0, 1, 2 and wrap at
        /// 256 through the byte cast, so a 640-byte file repeats the 0–255 run two and a half
        /// times. It returns the full path, which is what the service queues.
        /// </summary>
        private string MakeFile(string name, int size)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return path;
        }

        [Fact]
        public void QueuedFilesAreSentOverOppOrBipAndEndInTheHistory()
        {
            // With 64-byte chunks the 640-byte files take ten chunks and the 6400-byte ones a
            // hundred, so the larger transfers are still running when the test pauses or cancels
            // them.
            Stack.ChunkSize = 64;
            string text = MakeFile("notes.txt", 640), image = MakeFile("photo.jpg", 640), paused = MakeFile("long.txt", 6400), cancelled = MakeFile("drop.txt", 6400);
            FancyFileTransferService service = Make(() => new FancyFileTransferService());
            try
            {
                // Queue returns true when it accepts a file, and the first file starts at once.
                // The wait on CurrentOperation confirms that before the second file is added.
                Assert.True(service.Queue(text, Raw8, "Test Phone"));
                Wait(() => service.CurrentOperation != null, "first transfer started");
                Assert.True(service.Queue(image, Raw8, "Test Phone"));
                // Queueing the same path while it is still pending is refused, so the image is
                // sent only once.
                Assert.False(service.Queue(image, Raw8, "Test Phone"));
                Wait(() => service.CompletedOperations.Count == 2 && service.CurrentOperation == null, "both sent");
                Assert.All(service.CompletedOperations, o => Assert.Equal(FileTransferOperationStatus.Completed, o.Status));
                // The phone records the profile each file went over: the text file goes by OPP and
                // the image by BIP, in queue order.
                Assert.Equal(new[] { "OPP notes.txt", "BIP photo.jpg" }, Phone.ReceivedFiles.Select(f => f.Profile + " " + f.Name));

                // The long file is queued so that it is still in progress when pausing is tried.
                Assert.True(service.Queue(paused, Raw8, "Test Phone"));
                Wait(() => service.CurrentOperation != null && service.CurrentOperation.IsPausable, "pausable");
                // Pausing moves the current operation back to the pending list as Suspended
                // instead of into the history, which the unchanged count of two confirms.
                Assert.True(service.PauseCurrentOperation());
                Wait(() => service.PendingOperations.Count == 1 && service.PendingOperations[0].Status == FileTransferOperationStatus.Suspended, "paused");
                Assert.Equal(2, service.CompletedOperations.Count);
                // Queueing the paused path again is accepted and resumes it, and the phone ends up
                // with all 6400 bytes in one received file.
                Assert.True(service.Queue(paused, Raw8, "Test Phone"));
                Wait(() => service.CompletedOperations.Count == 3, "continued and sent");
                Assert.Equal(6400, Phone.ReceivedFiles.Last().Data.Length);

                // Cancelling mid-transfer ends the operation as Failed in the history, and the
                // phone keeps no file for it, so the received count stays at three.
                Assert.True(service.Queue(cancelled, Raw8, "Test Phone"));
                Wait(() => service.CurrentOperation != null && service.CurrentOperation.Status == FileTransferOperationStatus.Progressing, "sending");
                Assert.True(service.CancelCurrentOperation());
                Wait(() => service.CompletedOperations.Count == 4, "cancelled");
                Assert.Equal(FileTransferOperationStatus.Failed, service.CompletedOperations.Last().Status);
                Assert.Equal(3, Phone.ReceivedFiles.Count);

                // Two files queued at once while the UI thread is busy are each sent and listed once.
                SynchronizationContext saved = SynchronizationContext.Current;
                // Anything posted through a Windows Forms context runs only when this thread pumps
                // messages, so posted work waits until the DoEvents calls below.
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
                // This service is not built through Make. It is disposed by hand, and the saved
                // context is restored after it.
                FancyFileTransferService busy = new FancyFileTransferService();
                try
                {
                    Assert.True(busy.Queue(MakeFile("one.txt", 64), Raw8, "Test Phone"));
                    Assert.True(busy.Queue(MakeFile("two.txt", 64), Raw8, "Test Phone"));
                    // The sleep lets the work from both queue calls pile up while no messages are
                    // pumped, acting like a busy UI thread.
                    Thread.Sleep(300);
                    // Each poll pumps the message queue once before checking, so posted work runs
                    // only here.
                    Wait(() => { System.Windows.Forms.Application.DoEvents(); return busy.CompletedOperations.Count == 2 && busy.CurrentOperation == null; }, "both sent once");
                    Assert.Equal(new[] { "one.txt", "two.txt" }, busy.CompletedOperations.Select(o => Path.GetFileName(o.Path)));
                    // The first three received files came from the earlier part of this test, so
                    // only the files after them are compared.
                    Assert.Equal(new[] { "one.txt", "two.txt" }, Phone.ReceivedFiles.Skip(3).Select(f => f.Name));
                }
                finally
                {
                    busy.Dispose();
                    SynchronizationContext.SetSynchronizationContext(saved);
                }
            }
            finally
            {
                service.Dispose();
                // Restores the static chunk size so later tests see the usual value.
                Stack.ChunkSize = 4096;
            }
        }
        [Fact]
        public void AFileTheClientRefusesFailsAndTheQueueGoesOn()
        {
            FancyFileTransferService service = Make(() => new FancyFileTransferService());
            try
            {
                // The client refuses a target whose address is not a Bluetooth address.
                Assert.True(service.Queue(MakeFile("refused.txt", 64), new byte[5], "Nobody"));
                // The refused send still moves into the history as Failed and leaves no current
                // operation, so the queue is not held up by it.
                Wait(() => service.CompletedOperations.Count == 1 && service.CurrentOperation == null, "refused send ended");
                Assert.Equal(FileTransferOperationStatus.Failed, service.CompletedOperations[0].Status);
                Assert.True(service.Queue(MakeFile("next.txt", 64), Raw8, "Test Phone"));
                Wait(() => service.CompletedOperations.Count == 2 && service.CurrentOperation == null, "next sent");
                // Single also proves that the refused file never reached the phone.
                Assert.Equal("next.txt", Phone.ReceivedFiles.Single().Name);
            }
            finally
            {
                service.Dispose();
            }
        }

            [Fact]
        public void ContactsAreSavedAsVCardsReadBackAndSentAsOneFile()
        {
            // Two phone fields hold the same number, so the round trip must keep the duplicate in
            // its own field.
            VCardContact wei = new VCardContact { FirstName = "Wei", LastName = "Lin", PrimaryPhone = "+15550200", MobilePhone = "+15550201", BusinessPhone1 = "+15550202", HomePhone1 = "+15550200" };
            string phonebook = Path.Combine(Folder, "phone.vcf"), sim = Path.Combine(Folder, "sim.vcf");
            // Each task has written its vCard file by the time Execute returns, which is why the
            // parser can read it back straight away.
            new SaveVCardContactsAsPhonebookTask(new[] { wei }, phonebook).Execute();
            new SaveSimContactsAsPhonebookTask(new SimContactCollection { new SimContact { Name = "Sim Only", Number = "+15550400" } }, sim).Execute();
            VCardContact read = new VCardParser(phonebook).Read().Single();
            Assert.Equal(new[] { "Wei", "Lin", "+15550200", "+15550201", "+15550202", "+15550200" }, new[] { read.FirstName, read.LastName, read.PrimaryPhone, read.MobilePhone, read.BusinessPhone1, read.HomePhone1 });
            // A SIM contact comes back as a vCard whose ToString gives the SIM name and whose
            // primary phone holds the SIM number.
            Assert.Equal("Sim Only +15550400", new VCardParser(sim).Read().Select(c => c.ToString() + " " + c.PrimaryPhone).Single());

            // The task's result is a send command over a temporary vCard file that is flagged for
            // deletion after sending. Its private source list is read by reflection to get that
            // file.
            SendFilesCommand command = (SendFilesCommand)MakeSendVCardsCommandTask.FromSimContacts(new[] { new SimContact { Name = "Sim Only", Number = "+15550400" } }, Raw8).Execute();
            Assert.True(command.DeleteFilesAfterComplete);
            string vcards = ServiceTest.Field<System.Collections.Generic.IEnumerable<string>>(command, "_sources").Single();
            Assert.Equal("+15550400", new VCardParser(vcards).Read().Single().PrimaryPhone);
            FancyFileTransferService service = Make(() => new FancyFileTransferService());
            // The delete flag is passed on to Queue, so the file is gone once the send completes
            // and only its folder is left for the test to remove.
            Assert.True(service.Queue(vcards, Raw8, "Test Phone", command.DeleteFilesAfterComplete));
            Wait(() => service.CompletedOperations.Count == 1, "vCards sent");
            // On the phone the file arrives as Contacts.vcf over OPP.
            Assert.Equal("OPP Contacts.vcf", Phone.ReceivedFiles.Select(f => f.Profile + " " + f.Name).Single());
            Assert.False(File.Exists(vcards));
            Directory.Delete(Path.GetDirectoryName(vcards));
            service.Dispose();
        }
            [Fact]
        public void AShortMessageGoesToEachRecipientThePhonePageHandsOver()
        {
            // The stack service is started for this test and stopped in the finally block, so
            // other tests begin with it stopped.
            Assert.True(StackService.Start(CommApi.DispatcherPort));
            try
            {
                EventAggregator events = new EventAggregator();
                PhoneShortMessageViewModel model = Make(() => new PhoneShortMessageViewModel(events, new ValteNor.Communication.SppClient(Plain6), PhoneInfo));
                // With no recipients and no message, the send command is disabled.
                Assert.False(model.SendCommand.CanExecute(null));
                // Publishing the event hands the view model the phone and two recipients, as the
                // phone page does.
                events.GetEvent<SendShortMessageEvent>().Publish(new SendShortMessageEventArgs(PhoneText, new[] { "+15550100", "+15550101" }));
                model.Message = "On my way";
                Assert.True(model.SendCommand.CanExecute(null));
                Make(() => { model.SendCommand.Execute(null); return 0; });
                // One message is sent per number, in the order given. Once both are sent, the
                // status text names the last recipient.
                Wait(() => Phone.SentShortMessages.Count == 2 && model.StatusText == "Sent to +15550101.", "both sent");
                Assert.Equal(new[] { "+15550100 On my way", "+15550101 On my way" }, Phone.SentShortMessages.Select(m => m.Name + " " + m.Number));
                // A message one character over the SPP client's limit disables sending again.
                model.Message = new string('x', ValteNor.Communication.SppClient.MAX_SMS_DATA_LENGTH + 1);
                Assert.False(model.SendCommand.CanExecute(null));
            }
            finally
            {
                StackService.Stop();
            }
        }
            [Fact]
        public void ACallDialledOnTheDialPageIsHungUpAndLoggedWithTheContactsName()
        {
            CombineAgent.AnswerDelay = 50;
            BluetoothDeviceInfo device = PhoneInfo;
            // The archive folder for this address is fetched first so that it can be deleted once
            // the phonebook sync and the call log have written to it.
            string folder = Folders.GetArchiveFolderForBluetooth(Raw8);
            PhonebookProxy phonebook = Make(() => new PhonebookProxy(device));
            Make(() => { phonebook.Sync(); return 0; });
            // The dial model takes the synced phonebook, so the test waits for the read to finish
            // before building the model.
            Wait(() => phonebook.Contacts != null && !phonebook.IsBusy, "phonebook read");
            using (HandsfreeClient client = Make(() => new HandsfreeClient(Raw8)))
            {
                PhoneDialViewModel dial = Make(() => new PhoneDialViewModel(device, client, phonebook, null, new EventAggregator()));
                // The call command stays disabled until a number is typed.
                Assert.False(dial.CallPhoneCommand.CanExecute(null));
                dial.InputNumber = "+15550101";
                Assert.True(dial.CallPhoneCommand.CanExecute(null));
                Make(() => { dial.CallPhoneCommand.Execute(null); return 0; });
                Wait(() => client.Status == HandsfreeStatus.Talking && dial.EndPhoneCallCommand.CanExecute(null), "talking");
                // While talking, a typed digit reaches the phone as a tone and the talk time runs.
                dial.InputNumber = "+155501013";
                Wait(() => Phone.Dtmf == "3", "tone sent");
                Assert.NotEqual(TimeSpan.MinValue, dial.TalkingTime.ElapsedTime);
                Make(() => { dial.EndPhoneCallCommand.Execute(null); return 0; });
                Wait(() => !client.IsCommunicating, "hung up");
                // The dialled call lands first in the history as Called, named with the first name
                // of the synced contact that holds that number.
                Wait(() => phonebook.CallHistory.Count > 0 && phonebook.CallHistory[0].Category == PhoneCallCategory.Called, "dialled call logged");
                Assert.Equal("+15550101 Bob", phonebook.CallHistory[0].PhoneNumber + " " + phonebook.CallHistory[0].FirstName);

                // A ring is answered and hung up, another declined; the talk timer waits for the answer.
                CombineAgent.Ring(Phone, "+15550100");
                // Ringing is reported together with the caller's number, and the talk timer shows
                // TimeSpan.MinValue because it has not started yet.
                Wait(() => dial.Status == PhoneDialViewModel.WorkingStatus.Ringing && client.PhoneNumber == "+15550100", "ringing");
                Assert.Equal(TimeSpan.MinValue, dial.TalkingTime.ElapsedTime);
                client.AnswerCall();
                Wait(() => client.Status == HandsfreeStatus.Talking, "answered");
                client.HangUp();
                Wait(() => dial.Status == PhoneDialViewModel.WorkingStatus.Idle, "answered call ended");
                CombineAgent.Ring(Phone, "+15550101");
                Wait(() => client.Status == HandsfreeStatus.Ringing, "ringing again");
                // Hanging up while the phone is ringing declines the call: the client returns to
                // Waiting and the page returns to Idle.
                client.HangUp();
                Wait(() => dial.Status == PhoneDialViewModel.WorkingStatus.Idle && client.Status == HandsfreeStatus.Waiting, "declined");
            }
            Directory.Delete(folder, true);
        }
            /// <summary>
            /// Searches the folder tree depth first by display name. It returns the first match, or
            /// null when no node in the subtree has that name.
            /// </summary>
            private static MapNodeItem FindFolder(MapNodeItem node, string name)
        {
            return node.DisplayName == name ? node : node.ChildNodes.Select(c => FindFolder(c, name)).FirstOrDefault(f => f != null);
        }

        [Fact]
        public void TheMessagePageWalksTheFoldersListsReadsMarksAndDeletes()
        {
            // The message store lives under the user's Documents folder, a drive-qualified path.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").SetValue("Personal", Path.Combine(Folder, "C:Documents"));
            // A first folder with a folder of its own, ahead of the others.
            Dictionary<string, List<StoredMessage>> folders = Phone.Folders;
            // The new dictionary gets the nested folder first, and then each existing folder is
            // copied back into it.
            Phone.Folders = new Dictionary<string, List<StoredMessage>> { { "archive/old", new List<StoredMessage>() } };
            foreach (var folder in folders) Phone.Folders.Add(folder.Key, folder.Value);
            BluetoothDeviceInfo device = PhoneInfo;
            MapStoreProxy proxy = Make(() => new MapStoreProxy(device));
            MessageInboxViewModel model = Make(() => new MessageInboxViewModel(device, new EventAggregator(), proxy));
            // Sync reports busy at once and fills the tree in the background.
            Make(() => { model.SyncCommand.Execute(null); return 0; });
            Assert.True(model.IsBusy);
            Wait(() => !model.IsBusy, "folders walked");
            MapNodeItem inbox = FindFolder(model.RootNode, "inbox");
            // The inbox has no child folders, while the archive folder gets its own node with a
            // leaf named old under it.
            Assert.True(inbox.IsLeafNode);
            Assert.NotNull(FindFolder(model.RootNode, "deleted"));
            Assert.True(FindFolder(model.RootNode, "old").IsLeafNode);
            model.CurrentNode = inbox;
            // Listing the inbox gives its messages by subject, in the phone's order.
            model.UpdateMsgList();
            Assert.Equal(new[] { "Hello", "Meeting" }, model.MapMsgListCollectionItem.Select(m => m.subject));

            MapMsgListElement hello = model.MapMsgListCollectionItem[0], meeting = model.MapMsgListCollectionItem[1];
            // The list already holds the first message's body, and listing it has marked that
            // message read on the phone.
            Assert.Equal("Hello from Ann", hello.message);
            Assert.True(Phone.Folders["inbox"][0].Read);

            // Commands take the selection as an ArrayList of list elements.
            Make(() => { model.SetUnreadStatusCommand.Execute(new System.Collections.ArrayList { meeting }); return 0; });
            // Marking a message unread sets its list entry's read flag to 0 once the proxy
            // finishes.
            Wait(() => !model.IsBusy && model.MapMsgListCollectionItem.Single(m => m.subject == "Meeting").read == 0, "marked unread");
            Make(() => { model.DeleteMsgCommand.Execute(new System.Collections.ArrayList { hello }); return 0; });
            Wait(() => !model.IsBusy && Phone.Folders["inbox"].Count == 1, "deleted");
            // Deleting moves the message into the phone's deleted folder and drops it from the
            // listed inbox.
            Assert.Equal("Hello", Phone.Folders["deleted"].Single().Subject);
            Assert.Equal("Meeting", model.MapMsgListCollectionItem.Single().subject);

            // The selected message is read again on its own.
            model.CurMsg = model.MapMsgListCollectionItem.Single();
            // Clearing the body first proves that UpdateMsg fetches it again instead of keeping
            // the old text.
            model.CurMsg.message = null;
            model.UpdateMsg();
            Wait(() => !model.IsBusy, "message read");
            Assert.Equal(Phone.Folders["inbox"].Single().Body, model.CurMsg.message);
        }
    }
}
