using DiscUtils.Ntfs;
using DiscUtils.Ntfs.Internals;
using DiscUtils.Streams;
using System;
using System.Collections.Generic;
using System.IO;

namespace NTFSTraverser
{
	// The records of an NTFS volume, read through LTRData.DiscUtils.Ntfs in place of the native AxNTFS library.
	internal class NTFSVolumeData
	{
		public string name;

		public ulong recordCount;

		public Dictionary<long, NTFSRecord> records = new Dictionary<long, NTFSRecord>();

		public Dictionary<long, List<KeyValuePair<string, NTFSRecord>>> children = new Dictionary<long, List<KeyValuePair<string, NTFSRecord>>>();

		// Reads the volume at the path of an NTFS block device or image file; null when it can't be read.
		public static NTFSVolumeData Read(string volName)
		{
			try
			{
				// FileShare.ReadWrite lets a mounted volume, or an image still open elsewhere, be
				// read.
				using (FileStream stream = new FileStream(volName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					// A block device's stream has no length: the volume's comes from its boot sector.
					byte[] boot = new byte[512];
					stream.ReadExactly(boot, 0, boot.Length);
					// Total sectors at 0x28 times bytes per sector at 0x0B: 16384 sectors of 512
					// bytes give 8 MiB.
					long length = BitConverter.ToInt64(boot, 0x28) * BitConverter.ToUInt16(boot, 0x0B);
					// Ownership.None leaves the FileStream to the using above.
					using (NtfsFileSystem fileSystem = new NtfsFileSystem(new LengthWrappingStream(SparseStream.FromStream(stream, Ownership.None), length, Ownership.None)))
					{
						NTFSVolumeData volume = new NTFSVolumeData();
						volume.name = volName.TrimEnd(Path.DirectorySeparatorChar);
						// Only in-use entries are read, so record numbers can have gaps.
						foreach (MasterFileTableEntry entry in fileSystem.GetMasterFileTable().GetEntries(EntryStates.InUse))
						{
							volume.Add(entry);
						}
						// A negative byte means records of 2^-n bytes, so 0xF6 (-10) gives 1024; a
						// positive one counts clusters.
						int clustersPerRecord = (sbyte)boot[0x40];
						long recordSize = clustersPerRecord < 0 ? 1L << -clustersPerRecord : clustersPerRecord * fileSystem.ClusterSize;
						// Record 0 is $MFT; its data length over the record size gives every
						// record slot, used or not: 262144 / 1024 = 256.
						volume.recordCount = volume.records[0].size / (ulong)recordSize;
						return volume;
					}
				}
			}
			catch (Exception)
			{
				// Any failure to open or parse the volume counts as not NTFS.
				return null;
			}
		}

		private void Add(MasterFileTableEntry entry)
		{
			// Extension entries fold into their base record, so one NTFSRecord gathers every
			// attribute of a file.
			long number = entry.BaseRecordReference.RecordIndex == 0 ? entry.SelfIndex : entry.BaseRecordReference.RecordIndex;
			NTFSRecord record;
			if (!this.records.TryGetValue(number, out record))
			{
				record = new NTFSRecord();
				this.records.Add(number, record);
			}
			// Only the base entry sets the identity, so an extension read first leaves these at
			// their defaults until the base entry comes.
			if (number == entry.SelfIndex)
			{
				record.number = number;
				record.fileId = (ulong)entry.SequenceNumber << 48 | (ulong)number;
				record.isDirectory = (entry.Flags & MasterFileTableEntryFlags.IsDirectory) != 0;
				// Records below 16 are NTFS system files; of those, only the root is listed.
				record.isListed = (number >= 16 || number == MasterFileTable.RootDirectoryIndex) && (entry.Flags & MasterFileTableEntryFlags.IsMetaFile) == 0;
			}
			foreach (GenericAttribute attribute in entry.Attributes)
			{
				StandardInformationAttribute info = attribute as StandardInformationAttribute;
				FileNameAttribute fileName = attribute as FileNameAttribute;
				if (info != null)
				{
					record.created = (ulong)info.CreationTime.ToFileTimeUtc();
					record.modified = (ulong)info.ModificationTime.ToFileTimeUtc();
					record.attributes = (uint)info.FileAttributes;
					record.updateId = (ulong)info.JournalSequenceNumber;
				}
				else if (fileName != null && fileName.FileNameNamespace != NtfsNamespace.Dos)
				{
					long parent = fileName.ParentDirectory.RecordIndex;
					record.names.Add(new KeyValuePair<long, string>(parent, fileName.FileName));
					if (!this.children.ContainsKey(parent))
					{
						this.children.Add(parent, new List<KeyValuePair<string, NTFSRecord>>());
					}
					this.children[parent].Add(new KeyValuePair<string, NTFSRecord>(fileName.FileName, record));
				}
				else if (attribute.AttributeType == AttributeType.Data && string.IsNullOrEmpty(attribute.Name))
				{
					// Only the unnamed data stream counts; if it is met more than once, the
					// largest length is kept.
					record.size = Math.Max(record.size, (ulong)attribute.ContentLength);
				}
			}
		}

		// The directory that holds the record under its first name, or null for the root.
		public NTFSRecord GetParent(NTFSRecord record)
		{
			NTFSRecord parent = null;
			// The root names itself as its parent, so the climb stops here instead of looping.
			if (record.number != MasterFileTable.RootDirectoryIndex && record.names.Count > 0)
			{
				this.records.TryGetValue(record.names[0].Key, out parent);
			}
			return parent;
		}

		// The full path of a record: the volume name, then its names from the root down.
		public string GetPath(NTFSRecord record)
		{
			if (record.path == null)
			{
				NTFSRecord parent = this.GetParent(record);
				// The path is cached per record; a hard-linked file always gets the path of its
				// first name.
				record.path = parent == null ? this.name : this.GetPath(parent) + Path.DirectorySeparatorChar + record.names[0].Value;
			}
			return record.path;
		}

		public CWalkFileRec GetWalkFileRec(NTFSRecord record, string path)
		{
			CWalkFileRec rec = new CWalkFileRec();
			rec.fileId = record.fileId;
			rec.name = path;
			rec.created = record.created;
			rec.modified = record.modified;
			rec.size = record.size;
			rec.attributes = record.attributes;
			rec.updateId = record.updateId;
			return rec;
		}
	}

	/// <summary>
	/// One file or directory, merged from its base and extension MFT entries.
	/// </summary>
	internal class NTFSRecord
	{
		public long number;

		public ulong fileId;

		public bool isDirectory;

		public bool isListed;

		public ulong created;

		public ulong modified;

		public ulong size;

		public uint attributes;

		public ulong updateId;

		// The full path, once asked for.
		public string path;

		// Each name of the record but the DOS 8.3 ones, with the record number of its directory.
		public List<KeyValuePair<long, string>> names = new List<KeyValuePair<long, string>>();
	}
}
