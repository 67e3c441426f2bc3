// Stand-in for the maker's core-services library: only RegistryUtils.PermissionsNeedReset, which
// the program calls. Mono keeps Microsoft.Win32.Registry in files.
using System;
using Microsoft.Win32;

namespace Quavavan.CoreServices
{
  public static class RegistryUtils
  {
    /// <summary>
    /// The program's key under HKEY_LOCAL_MACHINE.
    /// </summary>
    public const string ProgramKeyName = @"SOFTWARE\PluginInstaller";

    /// <summary>
    /// True when the current user cannot open the program's key for writing, creating it if it
    /// is missing.
    /// </summary>
    public static bool PermissionsNeedReset()
    {
      try
      {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProgramKeyName))
        {
          return key == null;
        }
      }
      catch (Exception)
      {
        return true;
      }
    }
  }
}
