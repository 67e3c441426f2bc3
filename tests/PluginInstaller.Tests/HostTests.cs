using System.Diagnostics;
using System.IO;
using Xunit;
using static PluginInstaller.Tests.Sandbox;

namespace PluginInstaller.Tests
{
  public class HostTests
  {
    /// <summary>
    /// The path keeps doubled backslashes for the hint; Replace collapses them to single ones for
    /// the sandbox registry key.
    /// </summary>
    private const string AppPaths = @"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\photoshop.exe";

    /// <summary>
    /// The cases cover a quoted path, a quoted path followed by an argument, and an executable
    /// whose case differs from the key name.
    /// </summary>
    [Theory]
    [InlineData("\"{0}\"", "photoshop.exe")]
    [InlineData("\"{0}\" \"%1\"", "photoshop.exe")]
    [InlineData("\"{0}\"", "Photoshop.exe")]
    public void ARegKeyHintFindsTheHostFromTheKeysDefaultValue(string value, string exeOnDisk)
    {
      using (var box = new Sandbox())
      {
        string exe = box.Host("b/adobe photoshop 2024", name: exeOnDisk);
        box.Registry(AppPaths.Replace(@"\\", @"\"), string.Format(value, exe));

        // appRoot must be the executable's folder, whatever the value's quoting or trailing
        // argument.
        var json = box.Run("list", Photoshop(Instance("Adobe Photoshop 2024", Artifact("a.8bf"), hints: Hint("regKey", AppPaths))));

        Assert.Equal(box.HostPath("b/adobe photoshop 2024"), (string)json["results"]["plugins"][0]["appRoot"]);
      }
    }

    [Fact]
    public void AHintThatFindsNothingFallsThroughAndTheFirstThatFindsWins()
    {
      using (var box = new Sandbox())
      {
        box.Host("adobe photoshop 2024");
        // The App Paths key names a different folder, so the asserted root shows the
        // programFilesPath hint won before the later regKey was tried.
        box.Registry(AppPaths.Replace(@"\\", @"\"), box.Host("b/adobe photoshop 2024"));

        var json = box.Run("list", Photoshop(Instance("Adobe Photoshop 2024", Artifact("a.8bf"), hints:
          Hint("regKey", AppPaths.Replace("photoshop.exe", "none.exe")) + ","
          + Hint("programFilesPath", "adobe photoshop 2024") + "," + Hint("regKey", AppPaths))));

        Assert.Equal(box.HostPath("adobe photoshop 2024"), (string)json["results"]["plugins"][0]["appRoot"]);
      }
    }

    [Fact]
    public void ARunningHostKeepsItsPluginUntilItExits()
    {
      using (var box = new Sandbox())
      {
        PlugIn(box.PackagedPlugIn("a.8bf"));
        // Starting exe with "60" keeps a process alive under the host's path long enough for
        // install and uninstall to see it.
        string exe = box.Host("adobe photoshop 2024", "/bin/sleep");
        string config = Photoshop(Instance("Adobe Photoshop 2024", Artifact("a.8bf")));
        box.Run("install", config);

        using (Process host = Process.Start(exe, "60"))
        {
          Assert.True((bool)box.Run("install")["results"]["runningApplications"]);
          Assert.False((bool)box.Run("uninstall")["results"]["succeeded"]);
          Assert.True(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf")));
          // Waiting for exit keeps the final uninstall from seeing a host that is still closing.
          host.Kill();
          host.WaitForExit();
        }

        Assert.True((bool)box.Run("uninstall")["results"]["succeeded"]);
        Assert.False(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf")));
      }
    }
  }
}
