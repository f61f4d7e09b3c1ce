/*
 * Plain data classes forming a message tree: MapMessage holds originators and an Envelope, the
 * Envelope holds recipients, an optional nested Envelope and a MsgContent, and the content holds
 * MsgData parts. The collections are public fields created with each object, so they start empty
 * rather than null; the other members are properties that start null or zero.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace CommApiInterop.TelriRio
{
    public class MsgContact
    {
        public string version { get; set; }
        public string name { get; set; }
        public string formatname { get; set; }            
        public string telephone { get; set; }            
        public string email { get; set; }
    }

    public class MsgData
    {
        public string message { get; set; }
        public int length { get; set; }
    }

    public class MsgContent
    {
        public string partid { get; set; }
        public string encoding { get; set; }
        public string charset { get; set; }
        public string language { get; set; }
        /// <summary>
        /// Stored as text here, whereas MsgData.length is an int.
        /// </summary>
        public string length { get; set; }
        public ObservableCollection<MsgData> messages = new ObservableCollection<MsgData>();
    }

    public class Envelope
    {
        public Envelope nested { get; set; }
        public ObservableCollection<MsgContact> vecRecipient = new ObservableCollection<MsgContact>();
        public MsgContent content { get; set; }
    }

    public class MapMessage
    {
        public string version { get; set; }
        public string readstatus { get; set; }
        public string type { get; set; }
        public string folder { get; set; }
        public ObservableCollection<MsgContact> vecOriginator = new ObservableCollection<MsgContact>();
        public Envelope envelope { get; set; }
    }
}
