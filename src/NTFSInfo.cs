/*
 * Answers per-file questions about a volume that Init reads once: GetUpdateId maps a file ID to
 * its record's update sequence number and can also report the file's full paths.
 */
using System.Collections.Generic;
using System.IO;

namespace NTFSTraverser
{
	public partial class NTFSInfo
	{
		/// <summary>
		/// Returns the update sequence number (USN) of the file, handing each of its full paths to backupFileNames until it returns false.
		/// </summary>
		public virtual ulong GetUpdateId(ulong ullFileId, NTFSInfo.BackupFileNamesDelegate backupFileNames)
		{
			// The low 48 bits hold the record number, as NTFSVolumeData builds file IDs from
			// sequence number and record number; for example, 0x0003000000000028 gives record 40.
			long number = (long)(ullFileId & 0xFFFFFFFFFFFF);
			NTFSRecord record = null;
			// After ReleaseResources the count is zero, so this test throws before the nulled
			// volumeData is touched.
			if ((ulong)number >= this.m_ullFRSCount || !this.volumeData.records.TryGetValue(number, out record))
			{
				throw new NTFSException("Record " + number + " of " + this.volumeName + " is not in use.");
			}
			if (backupFileNames != null)
			{
				foreach (KeyValuePair<long, string> name in record.names)
				{
					if (!backupFileNames(this.volumeData.GetPath(this.volumeData.records[name.Key]) + Path.DirectorySeparatorChar + name.Value))
					{
						break;
					}
				}
			}
			return record.updateId;
		}

		private void Init(string volName)
		{
			this.volumeName = volName;
			this.volumeData = NTFSVolumeData.Read(volName);
			this.IsValid = this.volumeData != null;
			if (this.IsValid)
			{
				this.m_ullFRSCount = this.volumeData.recordCount;
			}
		}

		private void ReleaseResources()
		{
			this.volumeData = null;
			this.m_ullFRSCount = 0UL;
			this.isDisposed = true;
		}

		private NTFSVolumeData volumeData;
	}
}
