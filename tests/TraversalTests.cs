/*
 * Exercises NTFSTraverser on the shared NtfsImage fixture: whole-volume walks, path lists with and
 * without subfolders, the date, file and directory filters, the whitelist, cancellation and a
 * non-NTFS path. Expected paths pass through the fixture's indexer so that they match the full
 * paths the traverser reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace NTFSTraverser.Tests
{
	public class TraversalTests : IClassFixture<NtfsImage>
	{
		private readonly NtfsImage image;

		public TraversalTests(NtfsImage image)
		{
			this.image = image;
		}

		private List<CWalkResult> Walk(string[] paths, bool traverseSubFolders = true, DateTime filterDate = default, string[] whitelist = null, NTFSEnumerator.FileFilterDelegate fileFilter = null, NTFSEnumerator.DirectoryFilterDelegate directoryFilter = null, NTFSEnumerator.ShouldCancelDelegate shouldCancel = null)
		{
			using (NTFSTraverser traverser = new NTFSTraverser(this.image.path, filterDate, paths.Select(path => this.image[path]), traverseSubFolders, (whitelist ?? new string[0]).Select(path => this.image[path]), fileFilter, directoryFilter, shouldCancel))
			{
				// The list is built inside the using block because enumeration yields nothing
				// after disposal, as the first test checks.
				return traverser.Cast<CWalkResult>().ToList();
			}
		}

		private string[] Names(IEnumerable<CWalkFileRec> records)
		{
			return records.Select(record => record.name).ToArray();
		}

		[Fact]
		public void WalksEveryDirectoryOfTheVolumeWithItsFiles()
		{
			NTFSTraverser traverser = new NTFSTraverser(this.image.path);
			Assert.True(traverser.IsValid);
			List<CWalkResult> results = traverser.Cast<CWalkResult>().ToList();
			// Results follow record-number order, which here is creation order. So System Volume
			// Information, created by the format, comes second, and the nested docs directory
			// precedes the second directory under Users.
			Assert.Equal(new string[] { "", "System Volume Information", "Users", @"Users\bob", @"Users\bob\docs", @"Users\alice" }.Select(path => this.image[path]), this.Names(results.Select(result => result.name)));
			Assert.Equal(new string[] { this.image["top.txt"] }, this.Names(results[0].files));
			CWalkFileRec[] bob = results[3].files;
			Assert.Equal(new string[] { this.image[@"Users\bob\a.txt"], this.image[@"Users\bob\old.txt"] }, this.Names(bob));
			// Each fixture file holds one byte per character of its relative path, so these two
			// report 15 and 17.
			Assert.Equal(new ulong[] { 15, 17 }, bob.Select(file => file.size));
			Assert.Equal(new ulong[] { this.image.fileIds[@"Users\bob\a.txt"], this.image.fileIds[@"Users\bob\old.txt"] }, bob.Select(file => file.fileId));
			Assert.Equal(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToFileTimeUtc(), (long)bob[1].modified);
			Assert.Empty(results[5].files);
			traverser.Dispose();
			Assert.False(traverser.GetEnumerator().MoveNext());
		}

		[Fact]
		public void WalksEachPathInTurnWithOrWithoutSubFolders()
		{
			// Matching is case-insensitive, and each path is walked in turn, with the first
			// bringing its nested directory along.
			Assert.Equal(new string[] { @"Users\bob", @"Users\bob\docs", @"Users\alice" }.Select(path => this.image[path]), this.Names(this.Walk(new string[] { @"USERS\Bob", @"Users\alice" }).Select(result => result.name)));
			// The empty path maps to the volume name, which is the root's path; without subfolders
			// each path yields only itself.
			Assert.Equal(new string[] { "", @"Users\bob" }.Select(path => this.image[path]), this.Names(this.Walk(new string[] { "", @"Users\bob" }, false).Select(result => result.name)));
			Assert.Empty(this.Walk(new string[] { @"Users\nobody", "top.txt" }));
		}

		[Fact]
		public void LeavesOutFilesModifiedBeforeTheDateOrRejected()
		{
			List<CWalkResult> recent = this.Walk(new string[] { @"Users\bob" }, false, new DateTime(2010, 1, 1));
			Assert.Equal(new string[] { this.image[@"Users\bob\a.txt"] }, this.Names(recent.Single().files));
			List<CWalkResult> filtered = this.Walk(new string[] { @"Users\bob" }, false, fileFilter: path => !path.EndsWith("a.txt"));
			Assert.Equal(new string[] { this.image[@"Users\bob\old.txt"] }, this.Names(filtered.Single().files));
		}

		[Fact]
		public void WalksWhitelistedDirectoriesBelowRejectedOnes()
		{
			List<string> asked = new List<string>();
			NTFSEnumerator.DirectoryFilterDelegate filter = path =>
			{
				asked.Add(path);
				return !path.EndsWith("Users") && !path.EndsWith("docs");
			};
			// Users is rejected, yet its whitelisted child is walked; the other whitelist entry
			// names no directory and changes nothing.
			List<CWalkResult> results = this.Walk(new string[] { "Users" }, whitelist: new string[] { @"Users\bob\", @"Users\nobody" }, directoryFilter: filter);
			Assert.Equal(new string[] { this.image[@"Users\bob"] }, this.Names(results.Select(result => result.name)));
			// The nested docs directory is still offered to the filter and rejected there, since
			// the check starts at the directory itself.
			Assert.Contains(this.image[@"Users\bob\docs"], asked);
		}

		[Fact]
		public void StopsWhenCancelled()
		{
			int calls = 0;
			// The delegate is asked once per MoveNext, so the third call cancels after two
			// results.
			Assert.Equal(2, this.Walk(new string[] { "" }, shouldCancel: () => ++calls > 2).Count);
		}

		[Fact]
		public void APathThatHoldsNoNtfsIsNotValid()
		{
			using (NTFSTraverser traverser = new NTFSTraverser(typeof(TraversalTests).Assembly.Location))
			{
				Assert.False(traverser.IsValid);
				Assert.False(traverser.GetEnumerator().MoveNext());
			}
		}
	}
}
