using NTFSTraverser;
using System;
using System.Runtime.InteropServices;

// The global functions of the C++/CLI module.
internal static class Module1
{
	// The data of the volume that the traverser loaded last.
	internal static NTFSVolumeData volumeData;

	/// <summary>
	/// Every traverser shares this one slot, so loading a volume replaces the data that any earlier
	/// traverser walks.
	/// </summary>
	internal static bool LoadVolumeData(string volName)
	{
		Module1.volumeData = NTFSVolumeData.Read(volName);
		return Module1.volumeData != null;
	}

	internal static void DeleteVolumeData()
	{
		Module1.volumeData = null;
	}

	internal static bool DefaultShouldCancel()
	{
		return false;
	}

	internal unsafe static void __ExceptionPtrCopy(void* ptr, void* other)
	{
		Buffer.MemoryCopy(other, ptr, sizeof(std.exception_ptr), sizeof(std.exception_ptr));
	}

	internal unsafe static void __ExceptionPtrDestroy(void* ptr)
	{
		new Span<byte>(ptr, sizeof(std.exception_ptr)).Clear();
	}

	/// <summary>
	/// The pointer must come from the HGlobal heap.
	/// </summary>
	internal unsafe static void DeleteNative(void* ptr)
	{
		Marshal.FreeHGlobal((IntPtr)ptr);
	}
}
