/*
 * Reads one MAP archive into a MapFile. Archive.CurStatus picks one of three readers: the folder
 * listing, the message listing, or a single inbox message. The two listing readers walk an XML
 * handle from UtilsMethods in a fixed order: load, check the root name, visit children by index,
 * read each child's attributes by index, then destroy the handle. Both are iterators, so nothing
 * is loaded until Execute's foreach starts pulling elements. The handle is released only once
 * enumeration runs past the last child. The single-message reader goes through the MAP parse
 * library instead and keeps only the first CRLF-delimited line.
 */
namespace ValteNor.Tasks
{
    using System;
    using System.Collections.Generic;
    using ValteNor.Infrastructure;
    using ValteNor.Services;
    using CommApiInterop.TelriRio;
    using CommApiInterop;
    using System.Runtime.InteropServices;
    using System.ComponentModel;

    /// <summary>
    /// 读取地图的文件夹列表任务
    /// </summary>
    internal class ReadMapArchiveTask : UserTask<MapFile>
    {
        /// <summary>
        /// Upper bound, exclusive, for folder names, file types and message handles: a
        /// 255-character value is kept, a 256-character one is dropped.
        /// </summary>
        public const int MAX_PATH_NAME_LEN = 256;
        /// <summary>
        /// Exclusive upper bound for the remaining message-list text fields: subject, datetime,
        /// sender, reply-to and recipient values.
        /// </summary>
        public const int MAX_STRING_FIELD_LEN = 256;

        /// <summary>
        /// Initializes a new instance of the ReadMapArchiveTask class.
        /// </summary>
        public ReadMapArchiveTask(MapArchive archive)
        {
            // The archive supplies both the branch selector (CurStatus) and the paths each reader
            // opens.
            Archive = archive;
        }

        /// <summary>
        /// Gets the archive to read.
        /// </summary>
        public MapArchive Archive { get; private set; }

        #region Service

        /// <summary>
        /// Reads the archive according to its current status.
        /// </summary>
        /// <returns>A MapFile object holding the data read.</returns>
        public override MapFile Execute()
        {
            // Starts empty, so a status matching none of the three branches returns a MapFile with
            // nothing filled in.
            MapFile mapFile = new MapFile();

            // Only one category is read per call. CurStatus must be set on the archive before
            // Execute runs.
            if (Archive.CurStatus == MapCategory.CATEGORY_FLODLER_LIST)
            {
                // Enumerating this sequence is what actually loads and parses the folder-listing
                // XML.
                IEnumerable<FolerListElement> foldersList = ReadFolderCategory(MapCategory.CATEGORY_FLODLER_LIST);

                foreach (var item in foldersList)
                {
                    // Folder and file entries both become node items here. The element type is not
                    // copied, so folders and files are told apart only by Ext, which file entries
                    // may carry and folder entries never set.
                    MapNodeItem nodeItem = new MapNodeItem();
                    nodeItem.DisplayName = item.name;
                    nodeItem.Ext = item.ext;
                    nodeItem.IsLeafNode = false;
                    nodeItem.HasExtended = false;
                    mapFile.FolderList.Add(nodeItem);
                }
            }
            else if(Archive.CurStatus == MapCategory.CATEGORY_MSG_LIST)
            {
                // Message-list elements are copied into MsgList as parsed, with no mapping step.
                IEnumerable<MapMsgListElement> msgListEle = ReadMsgListCategory(MapCategory.CATEGORY_MSG_LIST);

                foreach (var item in msgListEle)
                {
                    mapFile.MsgList.Add(item);
                }
            }
            else if (Archive.CurStatus == MapCategory.CATEGORY_INBOX_MSG)
            {
                // The message text comes from ReadMsgCategory and is null if parsing threw.
                MsgData mapMsg = new MsgData();
                mapMsg.message = this.ReadMsgCategory();

                // A fresh envelope and content object are built on every call, so any earlier
                // message under MapMsg is replaced rather than added to.
                mapFile.MapMsg.envelope = new Envelope();
                mapFile.MapMsg.envelope.content = new MsgContent();
                mapFile.MapMsg.envelope.content.messages.Add(mapMsg);
            }

            // The same object is returned for all three branches. Only the part that matches the
            // status is populated.
            return mapFile;
        }

        #endregion

        /// <summary>
        /// Yields one element per "folder" or "file" child of a "folder-listing" root. It yields
        /// nothing when the category does not exist, the XML fails to load, or the root has another
        /// name.
        /// </summary>
        private IEnumerable<FolerListElement> ReadFolderCategory(MapCategory category)
        {
            MapArchive mapArchive = Archive as MapArchive;
            IntPtr xmlObjHandle = IntPtr.Zero;
            // This existence check runs on the first MoveNext, not when the method is called.
            if (mapArchive.Exists(category))
            {
                string filePath = this.Archive.FldlistPath;
                // A zero handle means the load failed. In that case nothing is yielded and there
                // is nothing to destroy.
                xmlObjHandle = UtilsMethods.LoadXmlObject(filePath, "");
                if (xmlObjHandle != IntPtr.Zero)
                {
                    // get flodler list name
                    IntPtr xmlEleNamePtr = UtilsMethods.GetXmlElementName(xmlObjHandle);
                    string strXmlType = Marshal.PtrToStringAuto(xmlEleNamePtr);

                    // CompareTo returning 0 is used as an equality test. It compares under the
                    // current culture, not ordinally.
                    if (0 == strXmlType.CompareTo("folder-listing"))
                    {
                        uint childCount = 0;
                        uint i = 0;
                        childCount = UtilsMethods.GetXmlChildernNumber(xmlObjHandle);
                        // The children are read by index from 0 to count minus 1. With a count of
                        // 0 the loop is skipped and only the destroy call runs.
                        for (i = 0; i < childCount; ++i)
                        {
                            IntPtr subXmlObjHandle = IntPtr.Zero;
                            string strXmlSubType = string.Empty;

                            // A zero child handle is skipped silently, and the loop moves on to
                            // the next index.
                            subXmlObjHandle = UtilsMethods.GetXmlChildByIndex(xmlObjHandle, i);
                            if (IntPtr.Zero != subXmlObjHandle)
                            {
                                IntPtr xmlSubEleNamePtr = UtilsMethods.GetXmlElementName(subXmlObjHandle);

                                strXmlSubType = Marshal.PtrToStringAuto(xmlSubEleNamePtr);

                                // Children named anything other than "folder" or "file" produce no
                                // element.
                                if (0 == strXmlSubType.CompareTo("folder"))
                                {
                                    FolerListElement folderListEle = new FolerListElement();
                                    uint attrCount = 0;

                                    folderListEle.type = FolderListEleType.FOLDER_LIST_ELE_FOLDERTYPE;
                                    attrCount = UtilsMethods.GetXmlAttributeNumber(subXmlObjHandle);
                                    // For a folder, the scan stops at the first "name" attribute
                                    // whether or not its value passes the checks. A later
                                    // duplicate "name" is never seen, and an invalid first one
                                    // leaves the name unset.
                                    for (uint j = 0; j < attrCount; ++j)
                                    {
                                        string strXmlAttrName = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeNameByIndex(subXmlObjHandle, j));
                                        // Attribute names are matched exactly, so "Name" or "NAME"
                                        // is ignored.
                                        if (strXmlAttrName != string.Empty && 0 == strXmlAttrName.CompareTo("name"))
                                        {
                                            string strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            // The value is accepted only if it is non-empty and
                                            // shorter than 256 characters. For example, a
                                            // 300-character name leaves folderListEle.name at its
                                            // default.
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_PATH_NAME_LEN)
                                            {
                                                folderListEle.name = strXmlAttrValue;
                                                break;
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // The element is yielded even when no usable name was found,
                                    // so callers can receive entries with an unset name.
                                    yield return folderListEle;
                                }
                                else if (0 == strXmlSubType.CompareTo("file"))
                                {
                                    // File entries scan every attribute with no early break. If an
                                    // attribute repeats, the last valid value wins.
                                    FolerListElement folderListEle = new FolerListElement();
                                    uint attrCount = 0;

                                    folderListEle.type = FolderListEleType.FOLDER_LIST_ELE_FILETYPE;
                                    attrCount = UtilsMethods.GetXmlAttributeNumber(subXmlObjHandle);
                                    // Only the "name" and "type" attributes are read. Every other
                                    // attribute on a file element is ignored.
                                    for (uint j = 0; j < attrCount; ++j)
                                    {
                                        string strXmlAttrName = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeNameByIndex(subXmlObjHandle, j));
                                        if (strXmlAttrName != string.Empty && 0 == strXmlAttrName.CompareTo("name"))
                                        {
                                            string strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_PATH_NAME_LEN)
                                            {
                                                folderListEle.name = strXmlAttrValue;
                                            }
                                        }
                                        else if (strXmlAttrName != string.Empty && 0 == strXmlAttrName.CompareTo("type"))
                                        {
                                            // The "type" attribute fills ext. For example,
                                            // name="a.vcf" type="text/x-vcard" gives name "a.vcf"
                                            // and ext "text/x-vcard".
                                            string strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_PATH_NAME_LEN)
                                            {
                                                folderListEle.ext = strXmlAttrValue;
                                            }
                                        }
                                    }

                                    // Yielding pauses the loop with the XML handle still open.
                                    // Enumeration has to resume and finish for the destroy call
                                    // below to run.
                                    yield return folderListEle;
                                }
                            }
                        }
                    }
                    // This runs whether or not the root name matched, once the child loop has
                    // finished, and frees the handle loaded above.
                    UtilsMethods.DestroyXmlObject(xmlObjHandle);
                }
            }
        }

        /// <summary>
        /// Yields one element per "msg" child of a "MAP-msg-listing" root. It uses the same load,
        /// walk and destroy sequence as the folder reader, reading from MsglistPath.
        /// </summary>
        private IEnumerable<MapMsgListElement> ReadMsgListCategory(MapCategory category)
        {
            MapArchive mapArchive = Archive as MapArchive;

            IntPtr xmlObjHandle = IntPtr.Zero;
            if (mapArchive.Exists(category))
            {
                string filePath = this.Archive.MsglistPath;

                // The message listing is a separate file from the folder listing. Each reader
                // opens and frees its own handle.
                xmlObjHandle = UtilsMethods.LoadXmlObject(filePath, "");
                if (xmlObjHandle != IntPtr.Zero)
                {
                    IntPtr xmlEleNamePtr = UtilsMethods.GetXmlElementName(xmlObjHandle);
                    string strXmlType = Marshal.PtrToStringAuto(xmlEleNamePtr);

                    // A listing with any other root name yields nothing, but its handle is still
                    // destroyed below.
                    if (0 == strXmlType.CompareTo("MAP-msg-listing"))
                    {
                        uint childCount = 0;
                        uint i = 0;

                        childCount = UtilsMethods.GetXmlChildernNumber(xmlObjHandle);
                        // Children are visited in document order, so MsgList keeps the order of
                        // the listing file.
                        for (i = 0; i < childCount; ++i)
                        {
                            IntPtr subXmlObjHandle = IntPtr.Zero;
                            string strXmlSubType = string.Empty;

                            subXmlObjHandle = UtilsMethods.GetXmlChildByIndex(xmlObjHandle, i);
                            if (IntPtr.Zero != subXmlObjHandle)
                            {
                                IntPtr xmlSubEleNamePtr = UtilsMethods.GetXmlElementName(subXmlObjHandle);

                                strXmlSubType = Marshal.PtrToStringAuto(xmlSubEleNamePtr);
                                // Only "msg" children become elements. Any other child element is
                                // skipped.
                                if (0 == strXmlSubType.CompareTo("msg"))
                                {
                                    MapMsgListElement mapMsgListEle = new MapMsgListElement();
                                    uint attrCount = 0;
                                    string strXmlAttrName = string.Empty;

                                    attrCount = UtilsMethods.GetXmlAttributeNumber(subXmlObjHandle);
                                    // Every attribute is examined. If a field name repeats, the
                                    // last valid value overwrites the earlier ones.
                                    for (uint j = 0; j < attrCount; ++j)
                                    {
                                        strXmlAttrName = string.Empty;
                                        strXmlAttrName = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeNameByIndex(subXmlObjHandle, j));

                                        // Attributes with an empty name are skipped before any
                                        // comparison.
                                        if (strXmlAttrName == string.Empty)
                                        {
                                            continue;
                                        }

                                        if (0 == strXmlAttrName.CompareTo("handle"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            // The handle uses the 256 bound, while the other text
                                            // fields use MAX_STRING_FIELD_LEN. Both values are
                                            // currently 256.
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_PATH_NAME_LEN)
                                            {
                                                mapMsgListEle.handle = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("subject"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            // An empty or overlong subject leaves the field at its
                                            // default instead of storing a truncated value.
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.subject = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("datetime"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.datetime = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("sender_name"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.sendername = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("sender_addressing"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.senderaddress = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("replyto_addressing"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.replytoaddress = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("recipient_name"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.recipientname = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("recipient_addressing"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty && strXmlAttrValue.Length < MAX_STRING_FIELD_LEN)
                                            {
                                                mapMsgListEle.recipientaddress = strXmlAttrValue;
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("type"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            // The message type becomes a number: EMAIL is 1,
                                            // SMS_GSM is 2, SMS_CDMA is 3, MMS is 4. Any other
                                            // value, or a lowercase spelling, leaves type
                                            // unchanged.
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty)
                                            {
                                                if (0 == strXmlAttrValue.CompareTo("EMAIL"))
                                                {
                                                    mapMsgListEle.type = 1;
                                                }
                                                else if (0 == strXmlAttrValue.CompareTo("SMS_GSM"))
                                                {
                                                    mapMsgListEle.type = 2;
                                                }
                                                else if (0 == strXmlAttrValue.CompareTo("SMS_CDMA"))
                                                {
                                                    mapMsgListEle.type = 3;
                                                }
                                                else if (0 == strXmlAttrValue.CompareTo("MMS"))
                                                {
                                                    mapMsgListEle.type = 4;
                                                }
                                            }
                                        }
                                        else if (0 == strXmlAttrName.CompareTo("read"))
                                        {
                                            string strXmlAttrValue = string.Empty;
                                            // "yes" sets read to 1. Any other non-empty value,
                                            // such as "no" or "YES", sets it to 0. An empty value
                                            // leaves read at its default.
                                            strXmlAttrValue = Marshal.PtrToStringAuto(UtilsMethods.GetXmlAttributeValueByIndex(subXmlObjHandle, j));
                                            if (strXmlAttrValue != string.Empty)
                                            {
                                                if (0 == strXmlAttrValue.CompareTo("yes"))
                                                {
                                                    mapMsgListEle.read = 1;
                                                }
                                                else
                                                {
                                                    mapMsgListEle.read = 0;
                                                }
                                            }
                                        }
                                    }

                                    // The element is yielded even if none of its attributes
                                    // matched, so it may carry only default values.
                                    yield return mapMsgListEle;
                                }
                            }
                        }
                    }
                    // The handle is released only after the last child has been yielded, so
                    // stopping enumeration early skips this call.
                    UtilsMethods.DestroyXmlObject(xmlObjHandle);
                }
            }
        }

        /// <summary>
        /// Returns the first line of the parsed message at MsgPath, or null if any exception is
        /// thrown along the way.
        /// </summary>
        private string ReadMsgCategory()
        {
            try
            {
                // The parse library returns a pointer to the message text, which is read with
                // PtrToStringAuto.
                IntPtr msgData = CommApiInterop.TelriRio.MapObjectParseLibMethods.ParseMapMessage(this.Archive.MsgPath);
                string content = Marshal.PtrToStringAuto(msgData);

                // remove the disposition table head
                string[] result = content.Split(new string[] {"\r\n"}, StringSplitOptions.None);
                // Only the text before the first CRLF is kept. For example,
                // "BEGIN:BMSG\r\nVERSION:1.0" returns "BEGIN:BMSG". Text with no CRLF is returned
                // whole.
                return result[0];
            }
            catch (Exception ex)
            {
                // The failure is logged as a warning instead of being rethrown, so Execute still
                // returns a MapFile whose single message text is null.
                Logging.Warn("Error happened in ReadMsgCategory(MapMessage mapMsg) with {0}.", ex.Message);
                return null;
            }
        }
    }
}
