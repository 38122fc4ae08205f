/*
 * A COM interface for a Script Host shortcut: string properties for arguments, description and
 * target path, plus Save to persist them; callers set the properties before calling Save.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier plus Guid lets the runtime match this local declaration to the COM type with
    /// that identity; ComImport means COM supplies the implementation.
    /// </summary>
    [CompilerGenerated, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), TypeIdentifier]
    [DefaultMember("FullName"), ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// Getter and setter carry one DispId, so both reach the same COM property; strings cross
        /// as BSTR.
        /// </summary>
        [DispId(0x3e8)]
        string Arguments { [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3e8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }

        [DispId(0x3e9)]
        string Description { [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(0x3ed)]
        string TargetPath { [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)] [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] set; }

        [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Save();
    }
}
