using DiscUtils;
using DiscUtils.Ntfs;
using System;
using System.Collections.Generic;
using System.IO;

namespace NTFSTraverser.Tests
{
	// A small NTFS image in a temp file, formatted with LTRData.DiscUtils.Ntfs:
	// top.txt, Users\bob\a.txt, Users\bob\old.txt (modified in 2000), Users\bob\docs\d.txt and the empty Users\alice.
	public sealed class NtfsImage : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates an empty file, which the constructor then overwrites with the
		/// image.
		/// </summary>
		public readonly string path = Path.GetTempFileName();

		public readonly Dictionary<string, ulong> fileIds = new Dictionary<string, ulong>();

		public NtfsImage()
		{
			using (FileStream stream = new FileStream(this.path, FileMode.Create))
			using (NtfsFileSystem fileSystem = NtfsFileSystem.Format(stream, "test", Geometry.FromCapacity(8 << 20), 0, (8 << 20) / 512))
			{
				fileSystem.CreateDirectory(@"Users\bob\docs");
				fileSystem.CreateDirectory(@"Users\alice");
				foreach (string file in new string[] { "top.txt", @"Users\bob\a.txt", @"Users\bob\old.txt", @"Users\bob\docs\d.txt" })
				{
					using (Stream content = fileSystem.OpenFile(file, FileMode.Create))
					{
						// Each file holds as many zero bytes as its path has characters, so
						// Users\bob\a.txt is 15 bytes and Users\bob\old.txt is 17.
						content.Write(new byte[file.Length]);
					}
					this.fileIds[file] = (ulong)fileSystem.GetFileId(file);
				}
				fileSystem.SetLastWriteTimeUtc(@"Users\bob\old.txt", new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc));
			}
		}

		// The path that the traverser gives to a path of the image, such as @"Users\bob".
		public string this[string file]
		{
			get
			{
				// The empty path stands for the root, which the traverser names by the image path
				// alone.
				return file.Length == 0 ? this.path : this.path + Path.DirectorySeparatorChar + file.Replace('\\', Path.DirectorySeparatorChar);
			}
		}

		public void Dispose()
		{
			File.Delete(this.path);
		}
	}
}
