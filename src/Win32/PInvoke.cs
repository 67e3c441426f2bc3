using System;
using System.Runtime.InteropServices;

namespace Win32
{
  /// <summary>
  /// Registry functions of advapi32.dll. CharSet.Unicode binds the W entry points, so REG_SZ data
  /// comes back as UTF-16.
  /// </summary>
  public static class PInvoke
  {
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegOpenKeyExW")]
    public static extern int RegOpenKeyEx(IntPtr hive, string subKey, int options, int samDesired, ref IntPtr hKey);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "RegQueryValueExW")]
    public static extern int RegQueryValueEx(IntPtr hKey, string valueName, IntPtr reserved, ref int type, byte[] data, ref int dataLength);

    [DllImport("advapi32.dll")]
    public static extern int RegCloseKey(IntPtr hKey);
  }

  public static class RegistryConstants
  {
    /// <summary>
    /// Predefined hive handles are sign-extended 32-bit values; unchecked lets 0x80000000 wrap
    /// negative so IntPtr holds the same value on 64-bit.
    /// </summary>
    public static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
    public static readonly IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((int)0x80000002));
    public const int QUERY_VALUE = 0x0001;
    public const int ENUMERATE_SUBKEYS = 0x0008;
    /// <summary>
    /// Added to samDesired, it opens the 32-bit registry view from a 64-bit process.
    /// </summary>
    public const int WOW64_32KEY = 0x0200;
  }

  public static class Win32Errors
  {
    public const int ERROR_SUCCESS = 0;
    /// <summary>
    /// RegQueryValueEx returns this when the buffer is too small, leaving the needed size in
    /// dataLength.
    /// </summary>
    public const int ERROR_MORE_DATA = 234;
  }

  public static class RegistryValueTypes
  {
    public const int REG_SZ = 1;
  }
}
