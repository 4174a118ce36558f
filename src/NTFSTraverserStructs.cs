/*
 * Fixed-size opaque value types that let managed code hold, pass and point to native data without
 * seeing its layout. StructLayout Size sets each type's byte count, and the single private storage
 * field is the only member, so no contents are readable from managed code. NativeCppClass marks
 * each type as a native class. UnsafeValueType flags some of them as buffers that might overrun.
 * NTFSInfo uses IAxNTFSLib and IAxNTFSVolume through pointers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The SizedBlock run from 32 to 52 bytes differs only in Size, and each is a separate type, so a
/// 33-byte block cannot be passed where a 32-byte one is expected.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock32
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 33)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock33
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 34)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock34
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 35)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock35
{
    private long storage;
}

/// <summary>
/// The A suffix separates this 36-byte block from SizedBlock36B, which has int storage and no
/// UnsafeValueType; the two have the same size but are different types.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock36A
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock37
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock38
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 39)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock39
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock40
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 41)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock41
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 42)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock42
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 43)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock43
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock44A
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock47
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 49)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock49
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 50)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock50
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 51)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock51
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
[UnsafeValueType]
[NativeCppClass]
internal struct SizedBlock52
{
    private long storage;
}

/// <summary>
/// At 22 bytes, this is the smallest of the long-storage blocks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 22)]
[NativeCppClass]
[UnsafeValueType]
internal struct SizedBlock22
{
    private long storage;
}

/// <summary>
/// These int-storage sized blocks carry no UnsafeValueType, unlike the long-storage run above.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct SizedBlock20A
{
    private int storage;
}

/// <summary>
/// Same 44-byte size as SizedBlock44A and SizedBlock44C, yet the three are not interchangeable.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
internal struct SizedBlock44B
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct SizedBlock20B
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct SizedBlock28
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct SizedBlock36B
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
internal struct SizedBlock44C
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
[NativeCppClass]
internal struct SizedBlock52B
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct SizedBlock12
{
    private int storage;
}

/// <summary>
/// A 64-byte record with a 32-byte nested parameter block; both are opaque.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
internal struct EHExceptionRecord
{
    [CLSCompliant(false)]
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    public struct EHParameters
    {
        private long storage;
    }

    private long storage;
}

/// <summary>
/// 4-byte opaque body holding one int of storage.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HDC__
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HINSTANCE__
{
    private int storage;
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
    private int storage;
}

/// <summary>
/// 24-byte opaque native object; IAxExtents and the IAxNTFS types below share this size.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct IAxBuffer
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct IAxExtents
{
    private long storage;
}

/// <summary>
/// 8-byte types the size of one long, like IAxObject and IUnknown below.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IAxIO
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IAxIOWithOffset
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct IAxNTFSAttribute
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct IAxNTFSDirectory
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct IAxNTFSFile
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct IAxNTFSFileName
{
    private long storage;
}

/// <summary>
/// NTFSInfo.m_pLib points to this type and is set to null in the NTFSInfo constructor before Init.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct IAxNTFSLib
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct IAxNTFSStandardInfo
{
    private long storage;
}

/// <summary>
/// NTFSInfo.m_pVol points to this type and is also nulled before Init.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct IAxNTFSVolume
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IAxObject
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ICLRRuntimeHost
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ICorRuntimeHost
{
    private long storage;
}

[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IUnknown
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct Sorter
{
    private long storage;
}

/// <summary>
/// 40-byte entry flagged with UnsafeValueType, like the long-storage sized blocks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct TreeRecursionStackEntry
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _Collvec
{
    private long storage;
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct _Ctypevec
{
    private long storage;
}

/// <summary>
/// 44 bytes with int storage but, unlike the int-storage sized blocks, flagged with
/// UnsafeValueType.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 44)]
[UnsafeValueType]
[NativeCppClass]
internal struct _Cvtvec
{
    private int storage;
}
