using System.IO;
using System.Linq;
using Xunit;
using static PluginInstaller.Tests.Sandbox;

namespace PluginInstaller.Tests
{
  public class InstallerTests
  {
    [Fact]
    public void ListGivesEachCurrentInstanceWithArtifacts()
    {
      using (var box = new Sandbox())
      {
        PlugIn(box.PackagedPlugIn("a.8bf"), "2.0");
        box.Host("adobe photoshop 2024");
        PlugIn(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf"), "1.0");

        // Only current instances with artifacts are listed: 2023 is obsolete and 2022 has none,
        // leaving 2024 then 2025.
        var json = box.Run("list", Photoshop(
          Instance("Adobe Photoshop 2024", Artifact("a.8bf")),
          Instance("Adobe Photoshop 2025", Artifact("a.8bf")),
          Instance("Adobe Photoshop 2023", Artifact("a.8bf"), obsolete: true),
          Instance("Adobe Photoshop 2022", "")));

        var plugins = json["results"]["plugins"];
        Assert.Equal(2, plugins.Count());
        Assert.True((bool)plugins[0]["installed"]);
        // installedVersion comes from the copy already in the host's plug-ins folder (1.0),
        // latestVersion from the packaged file (2.0).
        Assert.Equal("1.0", (string)plugins[0]["installedVersion"]);
        Assert.Equal("2.0", (string)plugins[0]["latestVersion"]);
        Assert.True((bool)plugins[0]["hostAppInstalled"]);
        Assert.Equal(box.HostPath("adobe photoshop 2024", "plug-ins"), (string)plugins[0]["path"]);
        Assert.Equal(box.HostPath("adobe photoshop 2024"), (string)plugins[0]["appRoot"]);
        Assert.Equal("PS2024", (string)plugins[0]["shortName"]);
        // 2025 has no host folder, so it is listed with no path and stays out of
        // installedHostApps.
        Assert.False((bool)plugins[1]["hostAppInstalled"]);
        Assert.Null((string)plugins[1]["path"]);
        Assert.Equal(new[] { "Adobe Photoshop 2024" }, json["installStatus"]["installedHostApps"].Values<string>());
        Assert.Equal(new[] { "Adobe Photoshop 2024" }, json["installStatus"]["installedPlugins"].Values<string>());
      }
    }

    [Fact]
    public void InstallCopiesFilesAndFoldersIntoANewPluginFolderAndUninstallRemovesThem()
    {
      using (var box = new Sandbox())
      {
        PlugIn(box.PackagedPlugIn("a.8bf"));
        PlugIn(box.PackagedPlugIn("res/sub/b.txt"));
        box.Host("adobe photoshop 2024");
        // "res" is a FOLDER artifact, copied with its whole subtree; the 2025 entry has no host,
        // so nothing is created for it and the install still succeeds.
        string config = Photoshop(
          Instance("Adobe Photoshop 2024", Artifact("a.8bf") + "," + Artifact("res", "FOLDER")),
          Instance("Adobe Photoshop 2025", Artifact("a.8bf")));

        var json = box.Run("install", config);

        Assert.True((bool)json["results"]["succeeded"]);
        Assert.True(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf")));
        Assert.True(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/res/sub/b.txt")));
        Assert.False(Directory.Exists(box.HostPath("adobe photoshop 2025")));
        Assert.Equal(new[] { "Adobe Photoshop 2024" }, json["installStatus"]["installedPlugins"].Values<string>());

        json = box.Run("uninstall");

        Assert.True((bool)json["results"]["succeeded"]);
        // Uninstall empties the plug-ins folder but leaves the folder itself.
        Assert.Empty(Directory.GetFileSystemEntries(box.HostPath("adobe photoshop 2024", "plug-ins")));
        Assert.Empty(json["installStatus"]["installedPlugins"]);
      }
    }

    [Fact]
    public void InstallReplacesAPluginWhosePrivateBuildDiffers()
    {
      using (var box = new Sandbox())
      {
        PlugIn(box.PackagedPlugIn("a.8bf"), "2.0");
        box.Host("adobe photoshop 2024");
        PlugIn(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf"), "1.0");

        // The host copy differs in version from the packaged one, so install overwrites it with
        // the packaged bytes.
        box.Run("install", Photoshop(Instance("Adobe Photoshop 2024", Artifact("a.8bf"))));

        Assert.Equal(File.ReadAllBytes(box.PackagedPlugIn("a.8bf")), File.ReadAllBytes(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf")));
      }
    }

    [Fact]
    public void InstallSweepsAnObsoleteInstanceButKeepsWhatAnInstalledHostShares()
    {
      using (var box = new Sandbox())
      {
        box.Host("adobe photoshop 2024");
        PlugIn(box.HostPath("adobe photoshop 2024", "plug-ins/old.8bf"));
        PlugIn(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf"));

        // The obsolete entry finds the same host under another name.
        box.Run("install", Photoshop(
          Instance("Adobe Photoshop", Artifact("old.8bf") + "," + Artifact("a.8bf"), obsolete: true, hints: Hint("programFilesPath", "adobe photoshop 2024")),
          Instance("Adobe Photoshop 2024", Artifact("a.8bf"))));

        // old.8bf is listed only by the obsolete entry and is removed; a.8bf is also listed by the
        // current entry for the same host and stays.
        Assert.False(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/old.8bf")));
        Assert.True(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf")));
      }
    }

    [Fact]
    public void InstallFailsWhenAnArtifactIsMissingFromThePackage()
    {
      using (var box = new Sandbox())
      {
        box.Host("adobe photoshop 2024");

        // No packaged a.8bf exists, so the install fails and records no installed plugin.
        var json = box.Run("install", Photoshop(Instance("Adobe Photoshop 2024", Artifact("a.8bf"))));

        Assert.False((bool)json["results"]["succeeded"]);
        Assert.Empty(json["installStatus"]["installedPlugins"]);
      }
    }

    [Theory]
    [InlineData(null)]
    [InlineData("[{name:'Adobe Photoshop'")]
    public void AMissingOrMalformedPluginsJsonIsLoggedAndListsNothing(string config)
    {
      using (var box = new Sandbox())
      {
        // With a null config no plugins.json exists at all; the other case gives JSON that is cut
        // off and cannot parse.
        File.Delete(Path.Combine(box.App, "plugins.json"));

        var json = box.Run("list", config);

        Assert.Contains("Failed to load plugin data", box.Stderr);
        Assert.Empty(json["results"]["plugins"]);
      }
    }

    [Fact]
    public void AnUnknownVerbPrintsUsageAndExitsWithOne()
    {
      using (var box = new Sandbox())
      {
        // Run gives null when the process writes no JSON.
        Assert.Null(box.Run("frobnicate"));
        Assert.Contains("usage:", box.Stderr);
        Assert.Equal(1, box.ExitCode);
      }
    }
  }
}
