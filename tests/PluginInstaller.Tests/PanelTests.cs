using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static PluginInstaller.Tests.Sandbox;

namespace PluginInstaller.Tests
{
  public class PanelTests
  {
    private static string WithPanel(string extra = "")
    {
      // dest ADOBE_UPIA sends panel.zxp to the panel agent rather than the plug-ins folder; extra
      // must begin with a comma because it is appended to the artifact's fields.
      return Artifact("a.8bf") + "," + Artifact("panel.zxp", dest: "ADOBE_UPIA", extra: ",bundleName:'Panel'" + extra);
    }

    private static Sandbox TwoHostsWithPanel(params string[] listed)
    {
      var box = new Sandbox();
      PlugIn(box.PackagedPlugIn("a.8bf"));
      box.Panel("Panel", "1.0.0");
      // Each listed entry is "name\tversion", as the agent reports installed panels.
      box.InstallAgent(listed);
      box.Host("adobe photoshop 2024");
      box.Host("adobe photoshop 2025");
      return box;
    }

    private static readonly string TwoHosts = Photoshop(Instance("Adobe Photoshop 2024", WithPanel()), Instance("Adobe Photoshop 2025", WithPanel()));

    [Fact]
    public void InstallPutsASharedPanelInOnceAndUninstallRemovesItOnce()
    {
      using (var box = TwoHostsWithPanel())
      {
        var json = box.Run("install", TwoHosts);

        Assert.True((bool)json["results"]["succeeded"]);
        Assert.Equal("Panel\t1.0.0", box.AgentList().Trim());
        // The second host finds the panel the first just installed, so "already installed" is
        // logged exactly once.
        Assert.Single(Regex.Matches(box.Stderr, "already installed \\(version 1.0.0\\)"));

        json = box.Run("uninstall");

        Assert.True((bool)json["results"]["succeeded"]);
        Assert.Equal("", box.AgentList());
        // Uninstall asks the agent once per host, yet the shared panel ends up removed only once.
        Assert.Equal(2, Regex.Matches(box.Stderr, "UPIA uninstall panel").Count);
      }
    }

    [Theory]
    [InlineData("0.9", "upgrading panel 'Panel' to version 1.0.0")]
    [InlineData("1.0.0", "already installed (version 1.0.0)")]
    public void ANewerPackagedPanelUpgradesAndAnEqualOneIsSkipped(string listed, string logged)
    {
      using (var box = TwoHostsWithPanel("Panel\t" + listed))
      {
        box.Run("install", Photoshop(Instance("Adobe Photoshop 2024", WithPanel())));

        Assert.Contains(logged, box.Stderr);
        Assert.Equal("Panel\t1.0.0", box.AgentList().Trim());
      }
    }

    [Fact]
    public void APanelUnderAFormerNameIsReplacedAndLegacyCepFoldersGo()
    {
      using (var box = TwoHostsWithPanel("Old Panel\t0.5"))
      {
        string legacy = Path.Combine(box.Root, "config/Adobe/CEP/extensions/old");
        Directory.CreateDirectory(legacy);

        // formerBundleNames lets "Old Panel" be replaced by Panel; legacyCepFolderName names the
        // folder under CEP/extensions to delete.
        box.Run("install", Photoshop(Instance("Adobe Photoshop 2024", WithPanel(",formerBundleNames:['Old Panel'],legacyCepFolderName:'old'"))));

        Assert.Equal("Panel\t1.0.0", box.AgentList().Trim());
        Assert.False(Directory.Exists(legacy));
      }
    }

    [Fact]
    public void SweepingAnObsoleteHostKeepsAPanelThatACurrentHostUses()
    {
      using (var box = TwoHostsWithPanel("Panel\t1.0.0"))
      {
        PlugIn(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf"));
        PlugIn(box.HostPath("adobe photoshop 2025", "plug-ins/a.8bf"));
        // Without a package, a panel removed by the sweep could not come back.
        File.Delete(box.PackagedPlugIn("panel.zxp"));

        // The 2024 instance is swept, but 2025 still uses the panel, so it must stay listed.
        box.Run("install", Photoshop(Instance("Adobe Photoshop 2024", WithPanel(), obsolete: true), Instance("Adobe Photoshop 2025", WithPanel())));

        Assert.False(File.Exists(box.HostPath("adobe photoshop 2024", "plug-ins/a.8bf")));
        Assert.Equal("Panel\t1.0.0", box.AgentList().Trim());
      }
    }

    [Fact]
    public void SignedOutOfCreativeCloudFailsWithItsErrorCode()
    {
      using (var box = TwoHostsWithPanel())
      {
        // This file makes the agent report being signed out; the result carries the agent's status
        // code beside the error code.
        File.WriteAllText(Path.Combine(box.Agent, "signed-out"), "");

        var results = box.Run("install", TwoHosts)["results"];

        Assert.False((bool)results["succeeded"]);
        Assert.Equal("CREATIVE_CLOUD_NOT_SIGNED_IN", (string)results["errorCode"]);
        Assert.Equal(-631, (int)results["adobeStatus"]);
      }
    }

    [Fact]
    public void AFailingPanelInstallDoesNotFailTheFileInstall()
    {
      using (var box = TwoHostsWithPanel())
      {
        // A package that is not a zip makes only the panel step fail; the plug-in files must still
        // be copied.
        File.WriteAllText(box.PackagedPlugIn("panel.zxp"), "not a zip");

        var json = box.Run("install", TwoHosts);

        Assert.True((bool)json["results"]["succeeded"]);
        Assert.Contains("panel install failed", box.Stderr);
        Assert.True(File.Exists(box.HostPath("adobe photoshop 2025", "plug-ins/a.8bf")));
      }
    }
  }
}
