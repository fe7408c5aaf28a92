namespace IWshRuntimeLibrary
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Embedded COM interop type: the GUID must match the shell's shortcut interface, or casting
    /// the created shortcut object to this interface fails.
    /// </summary>
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), TypeIdentifier]
    [DefaultMember("FullName")]
    [ComImport]
    // Declared as a dispatch interface: calls go by the DispIds below, since this copy does not
    // list the shell interface's other members in their vtable order.
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(1001)]
        string Description { [DispId(1001)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][DispId(1001)] set; }
        [DispId(1005)]
        string TargetPath { [DispId(1005)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In][param: MarshalAs(UnmanagedType.BStr)][DispId(1005)] set; }
        /// <summary>
        /// Nothing is written to disk until Save is called.
        /// </summary>
        [DispId(2001)]
        void Save();
    }
}
