/*
 * Maps each MapCategory to a file path and handles those files as a group. GetArchive registers
 * the folder-listing and message-listing XML files in a folder. Exists checks both registration
 * and file presence. Clear deletes the files and forgets the entries. CurStatus and the three path
 * properties are stored separately and never touch the map.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace CommApiInterop.TelriRio
{
    public class MapArchive
    {
        /// <summary>
        /// The setters compare before assigning but raise nothing, so they behave like plain
        /// assignment.
        /// </summary>
        MapCategory _curStatus;

        public static MapArchive GetArchive(string archivePath)
        {
            MapArchive archive = new MapArchive();
            archive.Add(MapCategory.FolderList, Path.Combine(archivePath, "Mapgetfolderlisting.xml"));
            archive.Add(MapCategory.MessageList, Path.Combine(archivePath, "Mapgetmsglisting.xml"));
            return archive;
        }

        string _msgPath;
        string _fldlistPath;
        string _msglistPath;

        public MapArchive()
        {
        }

        /// <summary>
        /// The dictionary is copied, so later changes to the argument do not affect the archive.
        /// </summary>
        public MapArchive(IDictionary<MapCategory, string> archive)
        {
            _archive = new Dictionary<MapCategory, string>(archive);
        }

        public MapCategory CurStatus 
        {
            get { return _curStatus; }
            set
            {
                if (_curStatus != value)
                {
                    _curStatus = value;
                }
            }
        }
        public string MsgPath 
        { 
            get { return _msgPath; }
            set
            {
                if (_msgPath != value)
                {
                    _msgPath = value;
                }
            }
        }
        public string FldlistPath 
        { 
            get { return _fldlistPath; }
            set
            {
                if (_fldlistPath != value)
                {
                    _fldlistPath = value;
                }
            }
        }
        public string MsglistPath 
        { 
            get { return _msglistPath; }
            set
            {
                if (_msglistPath != value)
                {
                    _msglistPath = value;
                }
            }
        }

        /// <summary>
        /// The initializer runs before either constructor body; the copying constructor then
        /// replaces this empty map.
        /// </summary>
        Dictionary<MapCategory, string> _archive = new Dictionary<MapCategory, string>();

        /// <summary>
        /// Reading a category that was never added throws KeyNotFoundException; use Contains or
        /// Exists first.
        /// </summary>
        public string this[MapCategory category]
        {
            get { return _archive[category]; }
            private set { _archive[category] = value; }
        }

        /// <summary>
        /// Returns false for an unregistered category as well as for a registered path whose file
        /// is missing.
        /// </summary>
        public bool Exists(MapCategory category)
        {
            string path = string.Empty;
            return _archive.TryGetValue(category, out path)
                && File.Exists(path);
        }

        public bool Contains(MapCategory category)
        {
            return _archive.ContainsKey(category);
        }

        public bool IsEmpty
        {
            get { return _archive.Count == 0; }
        }

        /// <summary>
        /// Each delete failure is swallowed so the remaining files are still tried; the map is
        /// emptied in any case, so an undeleted file stays on disk but is forgotten.
        /// </summary>
        public void Clear()
        {
            foreach (var pair in _archive)
            {
                try
                {
                    File.Delete(pair.Value);
                }
                catch (Exception)
                {
                }
            }

            _archive.Clear();
        }

        /// <summary>
        /// Overwrites any path already registered for the category and always returns true.
        /// </summary>
        private bool Add(MapCategory category, string path)
        {
            this[category] = path;
            return true;
        }
    }
}
