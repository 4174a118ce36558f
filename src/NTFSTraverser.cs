/*
 * Wraps native access to an NTFS volume for managed callers. NTFSTraverser stores a volume name, a
 * date filter, start paths, whitelisted directories and three filter delegates. It loads volume
 * data through Module1 when constructed and releases it once on Dispose. Each GetEnumerator call
 * passes those settings to a new NTFSEnumerator, which turns the whitelisted directories into IDs
 * and splits the start paths into elements before enumeration. NTFSInfo separately holds native
 * library and volume pointers, which start null before Init runs and are freed through
 * ReleaseResources. CWalkFileRec and CWalkResult are plain record holders, and the remaining types
 * support module unload and native exception handling.
 */
using NTFSTraverser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace NTFSTraverser
{
	[Serializable]
	public partial class NTFSInfo : IDisposable
	{
		/// <summary>
		/// Passes true for bUseWinAPI.
		/// </summary>
		public NTFSInfo(string volName)
			: this(volName, true)
		{
		}

		public unsafe NTFSInfo(string volName, [MarshalAs(UnmanagedType.U1)] bool bUseWinAPI)
		{
			// These fields are set before Init(volName), so Init runs with null native pointers
			// and a zero record count; isValid keeps its default of false here.
			this.isDisposed = false;
			this.m_pLib = null;
			this.m_pVol = null;
			this.m_ullFRSCount = 0UL;
			this.m_bUseWinAPI = bUseWinAPI;
			this.Init(volName);
		}

		public bool IsValid
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.isValid;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.isValid = value;
			}
		}

		/// <summary>
		/// Forwards to the two-argument overload with null as the second argument.
		/// </summary>
		public virtual ulong GetUpdateId(ulong ullFileId)
		{
			return this.GetUpdateId(ullFileId, null);
		}

		/// <summary>
		/// Only an explicit Dispose reaches ReleaseResources; with disposing false nothing is
		/// freed.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseResources();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool isValid;

		private bool isDisposed;

		private string volumeName;

		private unsafe IAxNTFSLib* m_pLib;

		private unsafe IAxNTFSVolume* m_pVol;

		private ulong m_ullFRSCount;

		private bool m_bUseWinAPI;

		/// <summary>
		/// Callback that takes one file name; its bool return is marshaled as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool BackupFileNamesDelegate(string fileName);
	}

	public class NTFSException : Exception
	{
		public NTFSException(string message)
			: base(message)
		{
		}
	}
}

namespace std
{
	/// <summary>
	/// Opaque 16-byte holder; Copy and Destroy hand its storage to Module1, so managed code never
	/// reads the bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct exception_ptr
	{
		[SpecialName]
		public unsafe static void Copy(exception_ptr* ptr, exception_ptr* other)
		{
			Module1.__ExceptionPtrCopy(ptr, other);
		}

		[SpecialName]
		public unsafe static void Destroy(exception_ptr* ptr)
		{
			Module1.__ExceptionPtrDestroy(ptr);
		}

		private long storage;
	}
}

namespace NTFSTraverser
{

	/// <summary>
	/// Traverses the NTFS table of a given volume.
	/// </summary>
	public partial class NTFSEnumerator : IEnumerator
	{
		/// <summary>
		/// Delegate used to filter individual files.
		/// </summary>
		/// <param name="filePath">Path to the file</param>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool FileFilterDelegate(string filePath);

		/// <summary>
		/// Delegate used to filter directories.
		/// </summary>
		/// <param name="directoryPath">Path to the directory</param>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool DirectoryFilterDelegate(string directoryPath);

		/// <summary>
		/// Should the traversal cancel?
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public delegate bool ShouldCancelDelegate();

		/// <summary>
		/// Each whitelisted directory is trimmed of all trailing separators before GetDirectoryID,
		/// so "C:\Data\" and "C:\Data" give the same input; every whitelist entry must be non-null
		/// for TrimEnd.
		/// </summary>
		public NTFSEnumerator(ulong requiredFilterDate, IEnumerable<string> pathsToTraverse, [MarshalAs(UnmanagedType.U1)] bool traverseSubFolders, IEnumerable<string> whitelistDirectories, NTFSEnumerator.FileFilterDelegate fileFilterDelegate, NTFSEnumerator.DirectoryFilterDelegate directoryFilterDelegate, NTFSEnumerator.ShouldCancelDelegate shouldCancelDelegate)
		{
			this.filterDate = requiredFilterDate;
			this.traverseSubFolders = traverseSubFolders;
			this.FilterFile = fileFilterDelegate;
			this.FilterDirectory = directoryFilterDelegate;
			this.ShouldCancel = shouldCancelDelegate;
			this.whitelistIDs = new List<ulong>();
			foreach (string item in whitelistDirectories)
			{
				this.whitelistIDs.Add(this.GetDirectoryID(item.TrimEnd(Path.DirectorySeparatorChar)));
			}
			// pathsToTraverse is enumerated twice, once to copy it and once to split it, so the
			// sequence must yield the same items on both passes.
			this.pathsToTraverse = new List<string>(pathsToTraverse);
			this.pathElements = new List<string[]>();
			foreach (string path in pathsToTraverse)
			{
				// Null or empty paths stay in pathsToTraverse but get no entry here, so the two
				// lists can differ in length. On Windows, "C:\Temp\" splits into "C:", "Temp" and
				// a trailing empty element.
				if (!string.IsNullOrEmpty(path))
				{
					this.pathElements.Add(path.Split(Path.DirectorySeparatorChar));
				}
			}
			// A new enumerator starts in the same state as a reset one: cur at ulong.MaxValue and
			// curPathFilter at 0.
			this.Reset();
		}

		public virtual void Reset()
		{
			this.cur = ulong.MaxValue;
			this.curPathFilter = 0;
		}

		private ulong cur;

		private int curPathFilter;

		private ulong filterDate;

		private List<string> pathsToTraverse;

		private List<string[]> pathElements;

		/// <summary>
		/// One ID per whitelist entry, in input order, with duplicates kept.
		/// </summary>
		private List<ulong> whitelistIDs;

		private bool traverseSubFolders;

		private NTFSEnumerator.FileFilterDelegate FilterFile;

		private NTFSEnumerator.DirectoryFilterDelegate FilterDirectory;

		private NTFSEnumerator.ShouldCancelDelegate ShouldCancel;
	}

	/// <summary>
	/// Class to wrap volume access to the NTFS.
	/// </summary>
	/// <remarks>
	/// Class for traversing the NTFS volume, for more information look at NTFSEnumerator.cs
	/// </remarks>
	/// <see cref="NTFSTraverser.NTFSEnumerator"/>
	public class NTFSTraverser : INTFSTraverser, IEnumerable
	{
		public NTFSTraverser(string volName, System.DateTime filterDate, IEnumerable<string> pathsToTraverse, [MarshalAs(UnmanagedType.U1)] bool traverseSubFolders, IEnumerable<string> whitelistDirectories, NTFSEnumerator.FileFilterDelegate fileFilterDelegate, NTFSEnumerator.DirectoryFilterDelegate directoryFilterDelegate, NTFSEnumerator.ShouldCancelDelegate shouldCancelDelegate)
		{
			this.isDisposed = false;
			this.Initialise(volName, filterDate, pathsToTraverse, traverseSubFolders, whitelistDirectories, fileFilterDelegate, directoryFilterDelegate, shouldCancelDelegate);
		}

		/// <summary>
		/// Default traverser: no date filter, no paths, subfolders on, no whitelist, no file or
		/// directory filter, and Module1.DefaultShouldCancel as the cancel check.
		/// </summary>
		public NTFSTraverser(string volName)
		{
			this.isDisposed = false;
			this.Initialise(volName, System.DateTime.MinValue, new List<string>(), true, new List<string>(), null, null, new NTFSEnumerator.ShouldCancelDelegate(Module1.DefaultShouldCancel));
		}

		/// <summary>
		/// A bool indicating if the NTFS volume is valid.
		/// </summary>
		public bool IsValid
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.valid;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.valid = value;
			}
		}

		/// <summary>
		/// Returns an enumerator for usage in foreach expressions.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			// Each call builds a fresh enumerator from the stored settings, so enumerations are
			// independent and each one repeats the whitelist ID lookups; Initialise copied the
			// lists, so later changes to the caller's collections are not seen.
			return new NTFSEnumerator(this.filterDate, this.pathsToTraverse, this.traverseSubFolders, this.whitelistDirectories, this.fileFilterDelegate, this.directoryFilterDelegate, this.shouldCancelDelegate);
		}

		private void Initialise(string volName, System.DateTime filterDate, IEnumerable<string> pathsToTraverse, [MarshalAs(UnmanagedType.U1)] bool traverseSubFolders, IEnumerable<string> whitelistDirectories, NTFSEnumerator.FileFilterDelegate fileFilterDelegate, NTFSEnumerator.DirectoryFilterDelegate directoryFilterDelegate, NTFSEnumerator.ShouldCancelDelegate shouldCancelDelegate)
		{
			this.fileFilterDelegate = fileFilterDelegate;
			this.directoryFilterDelegate = directoryFilterDelegate;
			this.shouldCancelDelegate = shouldCancelDelegate;
			// Validity comes only from the Module1 load result; Initialise still stores every
			// setting when it is false.
			this.valid = Module1.LoadVolumeData(volName);
			// DateTime.MinValue means no filter and becomes 0. It is checked first because
			// ToFileTime throws for dates before the file-time epoch. Other dates become Windows
			// file time in 100-nanosecond ticks, and ToFileTime treats an unspecified Kind as
			// local time.
			if (filterDate == System.DateTime.MinValue)
			{
				this.filterDate = 0UL;
			}
			else
			{
				this.filterDate = (ulong)filterDate.ToFileTime();
			}
			this.volumeName = volName;
			this.pathsToTraverse = new List<string>(pathsToTraverse);
			this.traverseSubFolders = traverseSubFolders;
			this.whitelistDirectories = new List<string>(whitelistDirectories);
		}

		/// <summary>
		/// isDisposed makes DeleteVolumeData run at most once per instance, however often Dispose
		/// is called; DeleteVolumeData takes no volume argument.
		/// </summary>
		private void Cleanup()
		{
			if (!this.isDisposed)
			{
				Module1.DeleteVolumeData();
				this.isDisposed = true;
			}
		}

		/// <summary>
		/// With disposing false nothing is released.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.Cleanup();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool valid;

		private bool isDisposed;

		private ulong filterDate;

		private string volumeName;

		private List<string> pathsToTraverse;

		private List<string> whitelistDirectories;

		private bool traverseSubFolders;

		private NTFSEnumerator.FileFilterDelegate fileFilterDelegate;

		private NTFSEnumerator.DirectoryFilterDelegate directoryFilterDelegate;

		private NTFSEnumerator.ShouldCancelDelegate shouldCancelDelegate;
	}

	/// <summary>
	/// Plain record with an ID, a name, two ulong times, a size, attribute bits and an update ID,
	/// all public and unchecked.
	/// </summary>
	public class CWalkFileRec
	{
		public ulong fileId;

		public string name;

		public ulong created;

		public ulong modified;

		public ulong size;

		public uint attributes;

		public ulong updateId;
	}

	/// <summary>
	/// Holds an array of file records plus one separate record in name.
	/// </summary>
	public class CWalkResult
	{
		public CWalkFileRec[] files;

		public CWalkFileRec name;
	}
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// A stack of EventHandlers that run when the app domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// A single lock guards both pushing handlers and running them.
        /// </summary>
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter with lockTaken lets finally release the lock only if it was taken;
            // PrepareDelegate readies the handler ahead of time so it can run during unload.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(ModuleUninitializer.@lock);
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the singleton, so it exists before any AddHandler call.
            ModuleUninitializer.@lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // The same handler is attached to both events, so either trigger runs the stored
            // handlers.
            EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Stack enumeration runs handlers newest first, the reverse of AddHandler order,
                // and does not pop them.
                IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                        ((EventHandler)enumerator.Current)(source, arguments);
                }
                finally
                {
                    (enumerator as IDisposable)?.Dispose();
                }
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(ModuleUninitializer.@lock);
            }
        }
    }

    /// <summary>
    /// Serializable exception with only a default constructor and a deserialization constructor, so
    /// it carries no custom message.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public OpenMPWithMultipleAppdomainsException()
        {
        }
    }
}
