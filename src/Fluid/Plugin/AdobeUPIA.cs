using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Suitcase;
using Suitcase.DataObjects;

namespace Fluid.Plugin
{
  /// <summary>
  /// Installs, removes and lists Adobe panels (.zxp) through Adobe's Unified Plugin Installer Agent.
  /// Where no agent is installed, no panel is installed and nothing else fails.
  /// </summary>
  public static class AdobeUPIA
  {
    internal const int kCreativeCloudNotSignedInStatus = -631;

    // Extension name to version, as the agent last listed them and as changed since.
    private static Dictionary<string, string> installedPanels;
    private static bool lastListReadSucceeded;
    private static bool needsPanelReconcile;

    public static bool WasCreativeCloudNotSignedIn { get; private set; }

    /// <summary>
    /// The agent's path under the 64-bit Common Files folder, or null when no agent is there.
    /// </summary>
    private static string AgentPath
    {
      get
      {
        string commonFiles = Environment.GetEnvironmentVariable("CommonProgramW6432");
        if (string.IsNullOrEmpty(commonFiles))
        {
          return null;
        }
        string agent = Path.Combine(commonFiles, "Adobe", "Adobe Desktop Common", "RemoteComponents", "UPI",
          "UnifiedPluginInstallerAgent", "UnifiedPluginInstallerAgent.exe");
        return File.Exists(agent) ? agent : null;
      }
    }

    public static string HostFamilyKey(HostAppEnum type)
    {
      switch (type)
      {
        case HostAppEnum.Photoshop: return "ps";
        case HostAppEnum.Illustrator: return "ai";
        case HostAppEnum.InDesign: return "id";
        case HostAppEnum.InCopy: return "ic";
        case HostAppEnum.AfterEffects: return "ae";
      }
      return null;
    }

    public static bool CanTrustPanelPresence()
    {
      return lastListReadSucceeded;
    }

    public static void BeginBatchListRefresh(bool refreshNow)
    {
      if (refreshNow)
      {
        ReadInstalledList();
      }
    }

    public static bool EndBatchListRefresh()
    {
      return ReadInstalledList() || AgentPath == null;
    }

    public static bool IsCurrentBundleInstalled(HostAppEnum type, string bundleName)
    {
      return ListedVersions(type, new[] { bundleName }).Any();
    }

    public static bool IsInstalled(HostAppEnum type, string bundleName, IList<string> formerBundleNames)
    {
      return InstalledVersionForBundleNameOrFormer(type, bundleName, formerBundleNames) != null;
    }

    public static string InstalledVersionForBundleNameOrFormer(HostAppEnum type, string bundleName, IList<string> formerBundleNames)
    {
      return ListedVersions(type, new[] { bundleName }.Concat(formerBundleNames)).FirstOrDefault();
    }

    /// <summary>
    /// True when the current bundle isn't listed, or is listed with a version older than the
    /// packaged one.
    /// </summary>
    public static bool ShouldInstallOrUpgrade(HostAppEnum type, string bundleName, IList<string> formerBundleNames, string packagedVersion)
    {
      if (HostFamilyKey(type) == null)
      {
        return false;
      }

      string installedVersion = ListedVersions(type, new[] { bundleName }).FirstOrDefault();
      Version installed, packaged;
      return installedVersion == null
        || (Version.TryParse(installedVersion, out installed) && Version.TryParse(packagedVersion, out packaged) && installed < packaged);
    }

    public static string ExtensionBundleVersionFromZxp(string zxpPath)
    {
      return ManifestAttribute(zxpPath, "ExtensionBundleVersion");
    }

    public static bool Install(string zxpPath)
    {
      string output;
      if (RunAgent(out output, "/install", zxpPath) != 0)
      {
        return false;
      }

      string bundleName = ManifestAttribute(zxpPath, "ExtensionBundleName");
      if (bundleName != null)
      {
        InstalledList()[bundleName] = ExtensionBundleVersionFromZxp(zxpPath) ?? string.Empty;
      }
      needsPanelReconcile = true;
      return true;
    }

    /// <summary>
    /// Removes bundleName, when given, and each former name that is listed.
    /// </summary>
    public static void RemoveKnownPluginNames(HostAppEnum type, string bundleName, IList<string> formerBundleNames)
    {
      var list = InstalledList();
      var names = formerBundleNames.Where(list.ContainsKey).ToList();
      if (bundleName != null)
      {
        names.Insert(0, bundleName);
      }

      foreach (string name in names)
      {
        string output;
        if (RunAgent(out output, "/remove", name) == 0)
        {
          list.Remove(name);
          needsPanelReconcile = true;
        }
      }
    }

    public static void RecordPackagedVersion(HostAppEnum type, string bundleName, string version)
    {
      if (bundleName != null)
      {
        InstalledList()[bundleName] = version ?? string.Empty;
      }
    }

    public static bool ConsumeNeedsPanelReconcile()
    {
      bool needsReconcile = needsPanelReconcile;
      needsPanelReconcile = false;
      return needsReconcile;
    }

    public static void ProbeCreativeCloudSignIn()
    {
      string output;
      WasCreativeCloudNotSignedIn = RunAgent(out output, "/list", "all") != 0
        && Regex.IsMatch(output, @"status\s*=\s*" + kCreativeCloudNotSignedInStatus + @"\b");
    }

    public static IEnumerable<string> GetLegacyCepFolderPaths(string baseName)
    {
      return new[]
      {
        Path.Combine(PluginInstallManager.GetAdobeCommonPanelsFolderPath(Constants.PathVariables.AdobePanelFolder), baseName),
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.PathVariables.AdobePanelFolder, baseName)
      };
    }

    public static bool LegacyCepFolderExists(string baseName)
    {
      return GetLegacyCepFolderPaths(baseName).Any(Directory.Exists);
    }

    /// <summary>
    /// The versions listed for those of the names that are installed, in the order given; none
    /// for a type with no family.
    /// </summary>
    private static List<string> ListedVersions(HostAppEnum type, IEnumerable<string> names)
    {
      if (HostFamilyKey(type) == null)
      {
        return new List<string>();
      }

      var list = InstalledList();
      return names.Where(name => name != null && list.ContainsKey(name)).Select(name => list[name]).ToList();
    }

    /// <summary>
    /// The installed list, read when first needed and kept up to date by installs and removals;
    /// a batch reads it again at its end, and at its start when asked.
    /// </summary>
    private static Dictionary<string, string> InstalledList()
    {
      if (installedPanels == null)
      {
        ReadInstalledList();
      }
      return installedPanels;
    }

    private static bool ReadInstalledList()
    {
      installedPanels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      string output;
      lastListReadSucceeded = RunAgent(out output, "/list", "all") == 0;
      if (lastListReadSucceeded)
      {
        // One extension a line, optionally after its status: "[Enabled] <name> <version>".
        foreach (Match line in Regex.Matches(output, @"^\s*(?:(?:Enabled|Disabled)\s+)?(.+?)\s+(\d+(?:\.\d+)*)\s*$", RegexOptions.Multiline))
        {
          installedPanels[line.Groups[1].Value] = line.Groups[2].Value;
        }
      }
      return lastListReadSucceeded;
    }

    /// <summary>
    /// Runs the agent and returns its exit code, or -1 when it could not be run.
    /// </summary>
    private static int RunAgent(out string output, params string[] args)
    {
      output = string.Empty;
      string agent = AgentPath;
      if (agent == null)
      {
        return -1;
      }

      try
      {
        var startInfo = new ProcessStartInfo(agent, string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
        {
          UseShellExecute = false,
          CreateNoWindow = true,
          RedirectStandardOutput = true,
          RedirectStandardError = true
        };
        using (Process process = Process.Start(startInfo))
        {
          var errors = process.StandardError.ReadToEndAsync();
          output = process.StandardOutput.ReadToEnd() + errors.Result;
          process.WaitForExit();
          if (process.ExitCode != 0)
          {
            Logger.Instance.WriteLine("UPIA {0} failed ({1}): {2}", args[0], process.ExitCode, output.Trim());
          }
          return process.ExitCode;
        }
      }
      catch (Exception e)
      {
        Logger.Instance.WriteLine("UPIA {0} could not run: {1}", args[0], e.Message);
        return -1;
      }
    }

    /// <summary>
    /// An attribute of the manifest (CSXS/manifest.xml) inside a .zxp; null when the file, the
    /// manifest or the attribute is missing.
    /// </summary>
    private static string ManifestAttribute(string zxpPath, string attributeName)
    {
      try
      {
        using (ZipArchive zxp = new ZipArchive(File.OpenRead(zxpPath)))
        {
          ZipArchiveEntry manifest = zxp.Entries.FirstOrDefault(entry =>
            string.Equals(entry.FullName, "CSXS/manifest.xml", StringComparison.OrdinalIgnoreCase));
          if (manifest == null)
          {
            return null;
          }
          using (Stream stream = manifest.Open())
          {
            return (string)XDocument.Load(stream).Root.Attribute(attributeName);
          }
        }
      }
      catch (Exception)
      {
        return null;
      }
    }
  }
}
