/*
 * Checks NTFSInfo.GetUpdateId against the shared NtfsImage fixture. A patched update ID and the
 * paths of a hard-linked file are read back, and lookups that are unused, disposed or on non-NTFS
 * data throw NTFSException.
 */
using DiscUtils.Ntfs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace NTFSTraverser.Tests
{
	public class NTFSInfoTests : IClassFixture<NtfsImage>
	{
		private readonly NtfsImage image;

		public NTFSInfoTests(NtfsImage image)
		{
			this.image = image;
		}

		[Fact]
		public void GetUpdateIdReadsTheUsnAndNamesOfTheRecord()
		{
			const ulong usn = 0x123456789;
			long offset;
			ulong fileId;
			using (FileStream stream = new FileStream(this.image.path, FileMode.Open))
			{
				using (NtfsFileSystem fileSystem = new NtfsFileSystem(stream))
				{
					// A file plus a hard link gives one record with two names, both under the same
					// record number.
					fileSystem.OpenFile(@"Users\Quarterly report.text", FileMode.Create).Dispose();
					fileSystem.CreateHardLink(@"Users\Quarterly report.text", @"Users\bob\report copy.text");
					fileId = (ulong)fileSystem.GetFileId(@"Users\bob\report copy.text");
					// Locates the record in the image, assuming the first $MFT extent holds it and
					// that records are 1024 bytes.
					offset = fileSystem.PathToExtents("$MFT").First().Start + (long)(fileId & 0xFFFFFFFFFFFF) * 1024;
				}
				byte[] record = new byte[1024];
				stream.Position = offset;
				stream.ReadExactly(record);
				// The record header gives the first attribute's offset. After its type is checked,
				// the value is written at a fixed place in that attribute's content, outside the
				// file system, so only a fresh read can return it.
				int attribute = BitConverter.ToUInt16(record, 0x14);
				Assert.Equal(0x10, BitConverter.ToInt32(record, attribute));
				stream.Position = offset + attribute + BitConverter.ToUInt16(record, attribute + 0x14) + 0x40;
				stream.Write(BitConverter.GetBytes(usn));
			}
			using (NTFSInfo info = new NTFSInfo(this.image.path))
			{
				List<string> names = new List<string>();
				Assert.Equal(usn, info.GetUpdateId(fileId, name => { names.Add(name); return true; }));
				Assert.Equal(new string[] { this.image[@"Users\bob\report copy.text"], this.image[@"Users\Quarterly report.text"] }, names.OrderBy(name => name));
				names.Clear();
				info.GetUpdateId(fileId, name => { names.Add(name); return false; });
				// Returning false stops the walk after the first name.
				Assert.Single(names);
			}
		}

		[Fact]
		public void GetUpdateIdThrowsForRecordsNotInUse()
		{
			NTFSInfo info = new NTFSInfo(this.image.path);
			Assert.Throws<NTFSException>(() => info.GetUpdateId(1000));
			Assert.Throws<NTFSException>(() => info.GetUpdateId(20));
			info.Dispose();
			Assert.Throws<NTFSException>(() => info.GetUpdateId(this.image.fileIds["top.txt"]));
			NTFSInfo noNtfs = new NTFSInfo(typeof(NTFSInfoTests).Assembly.Location);
			Assert.False(noNtfs.IsValid);
			Assert.Throws<NTFSException>(() => noNtfs.GetUpdateId(5));
		}
	}
}
