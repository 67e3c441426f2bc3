using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
  /// <summary>
  /// For some reason, when the IWshRuntimeLibrary.dll is inserted into
  /// the Installer project, some of the APIs stop working. It seems like
  /// there is some initialization that is missing.
  /// 
  /// Adding this declaration to the wrapper will fix this problem
  /// and allow us to call GetTargetPath and other APIs that require the
  /// missing initialization.
  /// </summary>

  [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), TypeIdentifier, DefaultMember("FullName")]
  public interface IWshShortcut
  {
    /// <summary>
    /// DispId values must match the COM interface. Calls go through the vtable, so each member
    /// must also sit in its own slot.
    /// </summary>
    [DispId(0)]
    string FullName { [return: MarshalAs(UnmanagedType.BStr)][MethodImpl(MethodImplOptions.InternalCall)][DispId(0)]get; }

    /// <summary>
    /// Keeps the nine vtable slots of Arguments, Description, Hotkey, IconLocation and RelativePath,
    /// which lie between FullName and TargetPath, so TargetPath is called through its own slot.
    /// </summary>
    void _VtblGap1_9();

    [DispId(1005)]
    string TargetPath { 
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1005)]
        get;

        [MethodImpl(MethodImplOptions.InternalCall)]
        [param: MarshalAs(UnmanagedType.BStr)]
        [param: In]
        [DispId(1005)]
        set;
    }
  }


}
