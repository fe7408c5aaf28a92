/*
 * COM interface for a shell shortcut, exposing its description and target path as BSTR strings
 * plus Save.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [TypeIdentifier]
    [DefaultMember("FullName")]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// Getter and setter share dispatch ID 1001, which must match the COM type library.
        /// </summary>
        string Description { [DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1001)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        string TargetPath { [DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1005)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(2001)]
        void Save();
    }
}
