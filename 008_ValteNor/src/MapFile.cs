/*
 * Groups a folder collection, a message-list collection and a single message into one object,
 * which is either built empty or assembled from parts the caller supplies.
 */
using System;
using System.Net.NetworkInformation;

using CommApiInterop;
using CommApiInterop.TelriRio;
using System.Xml.Serialization;

namespace ValteNor
{
    internal class MapFile
    {
        public MapFile() 
        {
            FolderList = new MapFolderCollection();
            MsgList = new MapMsgListCollection();
            MapMsg = new MapMessage();
        }

        /// <summary>
        /// Only the two collections are checked for null, so mapMsg may be null and MapMsg can end
        /// up null here, unlike after the parameterless constructor.
        /// </summary>
        public MapFile(MapFolderCollection folderList, MapMsgListCollection msgList, MapMessage mapMsg)
        {
            if (folderList == null) { throw new ArgumentNullException("folderList"); }
            if (msgList == null) { throw new ArgumentNullException("msgList"); }

            this.FolderList = folderList;
            this.MsgList = msgList;
            this.MapMsg = mapMsg;
        }

        public MapFolderCollection FolderList { get; set; }
        public MapMsgListCollection MsgList { get; set; }
        public MapMessage MapMsg { get; set; }
    }
}
