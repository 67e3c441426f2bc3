using System;

namespace Suitcase
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      // With no arguments the verb is null, which only the default case matches, so usage is
      // printed and 1 returned.
      string verb = args.Length > 0 ? args[0] : null;
      switch (verb)
      {
        case "list":
          PluginInstallManager.Instance.ListPlugins();
          break;
        case "install":
          PluginInstallManager.Instance.InstallAllPlugins();
          break;
        case "uninstall":
          PluginInstallManager.Instance.UninstallAllPlugins();
          break;
        case "resetpermissions":
          RegistryProcess.Instance.ResetRegistryPermissions();
          // Returns straight away, so ExitInstallerProcess runs only after list, install and
          // uninstall.
          return 0;
        default:
          Console.Error.WriteLine("usage: PluginInstaller.exe list|install|uninstall|resetpermissions");
          return 1;
      }

      PluginInstallManager.Instance.ExitInstallerProcess();
      return 0;
    }
  }
}
