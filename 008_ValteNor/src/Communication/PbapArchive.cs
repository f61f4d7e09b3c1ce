/*
 * Maps phone-book categories to the paths of downloaded vCard files for one Bluetooth device.
 * GetDefaultArchive builds the standard layout under the device's archive folder and keeps only
 * files that already exist. Callers test a category with Contains or Exists and read its path
 * through the indexer. Clear deletes the files and empties the map.
 */
using ValteNor.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValteNor.Communication
{
	public class PbapArchive
	{
		#region Fields (1)

		/// <summary>
		/// Holds only entries added through Add or copied in by the second constructor; reading a
		/// category with no entry through the indexer throws KeyNotFoundException.
		/// </summary>
		private Dictionary<PbapCategory, string> _archive =
			new Dictionary<PbapCategory, string>(); //<category(cch), FullPath>

		#endregion Fields

		#region Constructors (2)

		public PbapArchive(byte[] raw8BluetoothAddress)
		{
			if (raw8BluetoothAddress == null)
			{
				throw new ArgumentNullException("raw8BluetoothAddress");
			}
			Raw8BlueToothAddress = raw8BluetoothAddress;
		}

		public PbapArchive(byte[] raw8BluetoothAddress, IDictionary<PbapCategory, string> archive)
		{
			if (raw8BluetoothAddress == null)
			{
				throw new ArgumentNullException("raw8BluetoothAddress");
			}
			Raw8BlueToothAddress = raw8BluetoothAddress;
			// Copies the given entries, so later changes to the caller's dictionary do not reach
			// this archive.
			_archive = new Dictionary<PbapCategory, string>(archive);
		}

		#endregion Constructors

		#region Properties (3)

		public byte[] Raw8BlueToothAddress
		{
			get;
			private set;
		}

		public string this[PbapCategory category]
		{
			get { return _archive[category]; }
			private set { _archive[category] = value; }
		}

		public bool IsEmpty
		{
			get { return _archive.Count == 0; }
		}

		/// <summary>
		/// Eight categories are tried, phone memory under telecom and SIM under SIM1\telecom; any
		/// category whose file is absent is skipped, so the result can be empty.
		/// </summary>
		public static PbapArchive GetDefaultArchive(byte[] raw8BluetoothAddress)
		{
			string archiveFolder = Folders.GetArchiveFolderForBluetooth(raw8BluetoothAddress);
			PbapArchive archive = new PbapArchive(raw8BluetoothAddress);
			archive.Add(PbapCategory.Contact, Path.Combine(archiveFolder, "telecom\\pb.vcf"));
			archive.Add(PbapCategory.DialedCall, Path.Combine(archiveFolder, "telecom\\och.vcf"));
			archive.Add(PbapCategory.MissedCall, Path.Combine(archiveFolder, "telecom\\mch.vcf"));
			archive.Add(PbapCategory.ReceivedCall, Path.Combine(archiveFolder, "telecom\\ich.vcf"));
			archive.Add(PbapCategory.SimContact, Path.Combine(archiveFolder, "SIM1\\telecom\\pb.vcf"));
			archive.Add(PbapCategory.SimDialedCall, Path.Combine(archiveFolder, "SIM1\\telecom\\och.vcf"));
			archive.Add(PbapCategory.SimMissedCall, Path.Combine(archiveFolder, "SIM1\\telecom\\mch.vcf"));
			archive.Add(PbapCategory.SimReceivedCall, Path.Combine(archiveFolder, "SIM1\\telecom\\ich.vcf"));
			return archive;
		}

		#endregion Properties

		#region Methods (4)

		public bool Exists(PbapCategory category)
		{
			string relativePath = string.Empty;
			// Unlike Contains, this also checks the disk, so it returns false for a category whose
			// file has gone since it was added.
			return _archive.TryGetValue(category, out relativePath)
				   && File.Exists(relativePath);
		}

		public bool Contains(PbapCategory category)
		{
			return _archive.ContainsKey(category);
		}

		public void Clear()
		{
			// A file that cannot be deleted is logged and skipped; its entry is still dropped by
			// the Clear below.
			foreach (var currFile in _archive)
			{
				try
				{
					File.Delete(currFile.Value);
				}
				catch (Exception)
				{
					Logging.Warn("Unable to delete the expected vCard file: {0}.", currFile.Value);
				}
			}
			_archive.Clear();
		}

		private bool Add(PbapCategory category, string path)
		{
			if (File.Exists(path))
			{
				this[category] = path;
				return true;
			}
			return false;
		}

		#endregion Methods
	}
}
