/*
 * Maps phonebook categories to vCard file paths. GetArchive fills a fixed set of eight: four under
 * the folder's telecom directory and four under SIM1. The public constructors start empty or copy
 * a caller's dictionary. Exists also checks the file on disk, and Clear deletes every mapped file
 * before emptying the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace CommApiInterop.TelriRio
{
    public class PbapArchive
    {
        public static PbapArchive GetArchive(string archiveFolderPath)
        {
            var archive = new PbapArchive();

            archive.Add(PbapCategory.Contact, Path.Combine(archiveFolderPath, @"telecom\pb.vcf"));
            archive.Add(PbapCategory.DialedCall, Path.Combine(archiveFolderPath, @"telecom\och.vcf"));
            archive.Add(PbapCategory.MissedCall, Path.Combine(archiveFolderPath, @"telecom\mch.vcf"));
            archive.Add(PbapCategory.ReceivedCall, Path.Combine(archiveFolderPath, @"telecom\ich.vcf"));

            // for SIM 1
            archive.Add(PbapCategory.SimContact, Path.Combine(archiveFolderPath, @"SIM1\telecom\pb.vcf"));
            archive.Add(PbapCategory.SimDialedCall, Path.Combine(archiveFolderPath, @"SIM1\telecom\och.vcf"));
            archive.Add(PbapCategory.SimMissedCall, Path.Combine(archiveFolderPath, @"SIM1\telecom\mch.vcf"));
            archive.Add(PbapCategory.SimReceivedCall, Path.Combine(archiveFolderPath, @"SIM1\telecom\ich.vcf"));

            return archive;
        }

        private Dictionary<PbapCategory, string> _archive = new Dictionary<PbapCategory,string>();

        public PbapArchive()
        {
        }

        public PbapArchive(IDictionary<PbapCategory, string> archive)
        {
            // Copies the entries, so later changes to the caller's dictionary do not affect this
            // archive.
            _archive = new Dictionary<PbapCategory,string>(archive);
        }

        /// <returns>phonebook path, DO NOT delete it</returns>
        public string this[PbapCategory category]
        {
            get
            {
                // Throws KeyNotFoundException for a category with no entry; Contains or Exists can
                // check first.
                return _archive[category];
            }
            private set
            {
                _archive[category] = value;
            }
        }

        public bool Exists(PbapCategory category)
        {
            var path = string.Empty;
            // True only when the category is mapped and its file is present, so an archive whose
            // files were deleted reports false.
            return _archive.TryGetValue(category, out path) && File.Exists(path);
        }

        public bool Contains(PbapCategory category)
        {
            return _archive.ContainsKey(category);
        }

        public bool IsEmpty
        {
            get
            {
                return _archive.Count == 0;
            }
        }

        public void Clear()
        {
            foreach (var file in _archive)
            {
                try
                {
                    // A file that cannot be deleted, such as a locked one, does not stop the loop,
                    // and the map is emptied anyway.
                    File.Delete(file.Value);
                }
                catch (Exception)
                {
                	// nothing to do
                }
            }

            _archive.Clear();
        }

        private bool Add(PbapCategory category, string path)
        {
            // Goes through the indexer setter, so adding a category twice overwrites its path; the
            // result is always true.
            this[category] = path;
            return true;
        }
    }
}
