/*
 * Send task for a vCard file. The path is parsed with VCardParser while the base-constructor
 * argument is evaluated, so parse errors surface from this constructor. The contacts and the
 * device address then go to the base send task, and the path is kept for callers.
 */
using System.Collections.Generic;
using Pritebex.Contacts;
using CommApiInterop;

namespace ValteNor.Tasks
{
    class MakeSendPhonebookCommandTask : MakeSendVCardsCommandTask
    {
        public MakeSendPhonebookCommandTask(string path, byte[] raw8BluetoothAddress)
            : base(ToEnumerableVCards(path), raw8BluetoothAddress)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        private static IEnumerable<VCardContact> ToEnumerableVCards(string path)
        {
            var parser = new VCardParser(path);
            var contacts = parser.Read();
            return contacts;
        }
    }
}
