using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pritebex.Contacts;
using ValteNor.Commands;
using ValteNor.Infrastructure;
using ValteNor.Services;

namespace ValteNor.Tasks
{
    /// <summary>
    /// Writes the contacts to a temporary vCard file and makes the command that sends it to the
    /// device; the file is deleted once it is sent.
    /// </summary>
    public class MakeSendVCardsCommandTask : UserTask<IAppCommand>
    {
        private readonly IEnumerable<VCardContact> _contacts;
        private readonly byte[] _raw8BluetoothAddress;

        public MakeSendVCardsCommandTask(IEnumerable<VCardContact> contacts, byte[] raw8BluetoothAddress)
        {
            _contacts = contacts;
            _raw8BluetoothAddress = raw8BluetoothAddress;
        }

        public static MakeSendVCardsCommandTask FromVCardContacts(IList contacts, byte[] raw8BluetoothAddress)
        {
            return new MakeSendVCardsCommandTask(contacts.Cast<VCardContact>().ToList(), raw8BluetoothAddress);
        }

        public static MakeSendVCardsCommandTask FromSimContacts(IList contacts, byte[] raw8BluetoothAddress)
        {
            return new MakeSendVCardsCommandTask(contacts.Cast<SimContact>().Select(c => new VCardContact { FirstName = c.Name, PrimaryPhone = c.Number }).ToList(), raw8BluetoothAddress);
        }

        public override IAppCommand Execute()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ValteNor-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Contacts.vcf");
            new VCardFormatter(path).Write(_contacts);
            return new SendFilesCommand(new[] { path }, _raw8BluetoothAddress) { DeleteFilesAfterComplete = true };
        }
    }

    public enum FolderListEleType
    {
        FOLDER_LIST_ELE_FOLDERTYPE,
        FOLDER_LIST_ELE_FILETYPE,
    }

    /// <summary>An entry of a MAP folder listing: a folder, or a message file with its extension.</summary>
    public class FolerListElement
    {
        public string name;
        public string ext;
        public FolderListEleType type;
    }
}
