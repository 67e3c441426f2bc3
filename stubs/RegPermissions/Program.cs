// Stand-in for the maker's RegPermissions.exe helper: creates the program's registry key for
// writing when it can, says on standard error what it did, and exits 0 when it could, 1 when not.
using System;
using Quavavan.CoreServices;

namespace RegPermissions
{
  public static class Program
  {
    public static int Main()
    {
      if (RegistryUtils.PermissionsNeedReset())
      {
        Console.Error.WriteLine(@"RegPermissions: could not open HKEY_LOCAL_MACHINE\{0} for writing", RegistryUtils.ProgramKeyName);
        return 1;
      }
      Console.Error.WriteLine(@"RegPermissions: HKEY_LOCAL_MACHINE\{0} is open for writing", RegistryUtils.ProgramKeyName);
      return 0;
    }
  }
}
