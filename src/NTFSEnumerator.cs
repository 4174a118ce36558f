/*
 * Enumerates the directories of the volume held in Module1.volumeData, producing one CWalkResult
 * per MoveNext, and MoveNext reads that shared data on each call. Each path filter gets its own
 * scan in record-number order. IsWalked picks the directories at or below the current filter, and
 * Walk gathers their listed files that are modified at or after filterDate and accepted by
 * FileFilter.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NTFSTraverser
{
	public partial class NTFSEnumerator
	{
		/// <summary>
		/// The directory walked last, with its files.
		/// </summary>
		public virtual object Current
		{
			get
			{
				return this.current;
			}
		}

		/// <summary>
		/// Moves to the next directory to walk: for each path to traverse in turn, the directories at or below it in record order.
		/// </summary>
		public virtual bool MoveNext()
		{
			NTFSVolumeData volume = Module1.volumeData;
			if (volume == null || (this.ShouldCancel != null && this.ShouldCancel()))
			{
				return false;
			}
			// With no paths, Math.Max still runs one pass, filtering on the volume name, which is
			// the root's path.
			while (this.curPathFilter < Math.Max(1, this.pathElements.Count))
			{
				this.cur++;
				NTFSRecord record;
				if (this.cur >= volume.recordCount)
				{
					// Set to ulong.MaxValue so the next increment wraps to 0 and the next path's
					// scan starts again at record 0. A directory matched by two paths is therefore
					// walked once for each.
					this.cur = ulong.MaxValue;
					this.curPathFilter++;
				}
				else if (volume.records.TryGetValue((long)this.cur, out record) && this.IsWalked(volume, record))
				{
					this.current = this.Walk(volume, record);
					return true;
				}
			}
			return false;
		}

		private bool IsWalked(NTFSVolumeData volume, NTFSRecord record)
		{
			if (!record.isDirectory || !record.isListed)
			{
				return false;
			}
			string pathFilter = this.pathElements.Count == 0 ? volume.name : string.Join(Path.DirectorySeparatorChar, this.pathElements[this.curPathFilter]);
			List<NTFSRecord> directories = new List<NTFSRecord>();
			// Climbs from the directory toward the root, collecting the chain until a step's path
			// equals the filter. It only goes past the directory itself when subfolders are
			// traversed.
			for (NTFSRecord directory = record; directory != null; directory = this.traverseSubFolders ? volume.GetParent(directory) : null)
			{
				directories.Add(directory);
				if (string.Equals(volume.GetPath(directory), pathFilter, StringComparison.OrdinalIgnoreCase))
				{
					// Checks the chain from the directory upward: the first whitelisted entry
					// walks it and the first rejected one skips it. So a whitelisted directory
					// under a rejected parent is walked, but a rejected directory under a
					// whitelisted parent is not.
					foreach (NTFSRecord walked in directories)
					{
						if (this.whitelistIDs.Contains(walked.fileId))
						{
							return true;
						}
						if (this.FilterDirectory != null && !this.FilterDirectory(volume.GetPath(walked)))
						{
							return false;
						}
					}
					return true;
				}
			}
			return false;
		}

		private CWalkResult Walk(NTFSVolumeData volume, NTFSRecord directory)
		{
			string path = volume.GetPath(directory);
			List<CWalkFileRec> files = new List<CWalkFileRec>();
			List<KeyValuePair<string, NTFSRecord>> children;
			if (volume.children.TryGetValue(directory.number, out children))
			{
				foreach (KeyValuePair<string, NTFSRecord> child in children)
				{
					string filePath = path + Path.DirectorySeparatorChar + child.Key;
					if (!child.Value.isDirectory && child.Value.isListed && child.Value.modified >= this.filterDate && (this.FilterFile == null || this.FilterFile(filePath)))
					{
						files.Add(volume.GetWalkFileRec(child.Value, filePath));
					}
				}
			}
			CWalkResult result = new CWalkResult();
			result.name = volume.GetWalkFileRec(directory, path);
			result.files = files.ToArray();
			return result;
		}

		// The file ID of the directory at the given path, or ulong.MaxValue when there is none.
		private ulong GetDirectoryID(string path)
		{
			NTFSVolumeData volume = Module1.volumeData;
			if (volume != null)
			{
				foreach (NTFSRecord record in volume.records.Values)
				{
					if (record.isDirectory && string.Equals(volume.GetPath(record), path, StringComparison.OrdinalIgnoreCase))
					{
						return record.fileId;
					}
				}
			}
			return ulong.MaxValue;
		}

		private CWalkResult current;
	}
}
