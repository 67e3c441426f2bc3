/*
 * Runs the resetpermissions verb in a Sandbox, once as the test's own user and once as nobody,
 * then checks the exit code, stderr, and whether the program's key exists as a folder under the
 * sandbox registry.
 */
using System.IO;
using Xunit;

namespace PluginInstaller.Tests
{
  public class PermissionsTests
  {
    [Fact]
    public void AsRootNothingNeedsAResetAndNoHelperRuns()
    {
      using (var box = new Sandbox())
      {
        box.Run("resetpermissions");

        Assert.Equal(0, box.ExitCode);
        Assert.DoesNotContain("RegPermissions", box.Stderr);
        Assert.True(Directory.Exists(Path.Combine(box.Root, "registry/LocalMachine/software/plugininstaller")));
      }
    }

    [Fact]
    public void AUserWithoutRightsToTheKeyRunsTheHelper()
    {
      using (var box = new Sandbox())
      {
        // The test's own user creates the registry folder first, so the program running as nobody
        // finds a folder it does not own.
        Directory.CreateDirectory(Path.Combine(box.Root, "registry"));

        box.Run("resetpermissions", asNobody: true);

        Assert.Contains(@"RegPermissions: could not open HKEY_LOCAL_MACHINE\SOFTWARE\PluginInstaller", box.Stderr);
      }
    }
  }
}
