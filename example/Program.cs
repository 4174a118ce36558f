/*
 * Walks an NTFS volume named on the command line and prints each directory, then each of its files
 * with size, modification time and update sequence number. The traverser yields the directories,
 * and a separate NTFSInfo over the same volume looks up each file's update ID by its file ID. Exit
 * codes are 2 for usage, 1 for an invalid volume and 0 when done.
 */
using NTFSTraverser;
using System;
using System.Collections.Generic;
using System.Linq;

// Lists the directories and files of an NTFS volume: dotnet run --project example -- VOLUME [PATH...]
internal static class Program
{
	private static int Main(string[] args)
	{
		if (args.Length == 0)
		{
			Console.Error.WriteLine("usage: example VOLUME [PATH...]");
			return 2;
		}
		string volume = args[0];
		IEnumerable<string> paths = args.Skip(1);
		using (NTFSTraverser.NTFSTraverser traverser = args.Length == 1 ? new NTFSTraverser.NTFSTraverser(volume) : new NTFSTraverser.NTFSTraverser(volume, DateTime.MinValue, paths, true, new List<string>(), null, null, null))
		using (NTFSInfo info = new NTFSInfo(volume))
		{
			if (!traverser.IsValid)
			{
				Console.Error.WriteLine(volume + " is not a valid NTFS volume.");
				return 1;
			}
			foreach (CWalkResult directory in traverser)
			{
				Console.WriteLine(directory.name.name);
				foreach (CWalkFileRec file in directory.files)
				{
					Console.WriteLine("  {0}  {1} bytes  modified {2:u}  update ID {3}", file.name, file.size, DateTime.FromFileTimeUtc((long)file.modified), info.GetUpdateId(file.fileId));
				}
			}
		}
		return 0;
	}
}
