using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace PluginInstaller.Tests
{
  /// <summary>
  /// The built program laid out as an installation in a lowercase temporary folder, beside
  /// stand-in hosts (under ProgramW6432), a registry file and the agent's folder; runs its verbs.
  /// </summary>
  public sealed class Sandbox : IDisposable
  {
    private static readonly string ProgramFolder = typeof(Sandbox).Assembly
      .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ProgramFolder").Value;
    private static readonly object versionLock = new object();

    public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    public string App { get { return Path.Combine(Root, "app"); } }
    public string Agent { get { return Path.Combine(Root, "common", "Adobe", "Adobe Desktop Common", "RemoteComponents", "UPI", "UnifiedPluginInstallerAgent"); } }
    public string Stderr;
    public int ExitCode;

    public Sandbox()
    {
      Directory.CreateDirectory(Path.Combine(App, "Plug-ins"));
      foreach (string file in Directory.GetFiles(ProgramFolder))
      {
        File.Copy(file, Path.Combine(App, Path.GetFileName(file)));
      }
    }

    /// <summary>A host's folder under hosts/ (its plug-in folder with a name).</summary>
    public string HostPath(string folder, string name = "") { return Path.Combine(Root, "hosts", folder, name); }

    /// <summary>Lays a placeholder photoshop.exe (or a copy of another file, or another name) in a host's folder.</summary>
    public string Host(string folder, string copyOf = null, string name = "photoshop.exe")
    {
      string exe = HostPath(folder, name);
      Directory.CreateDirectory(Path.GetDirectoryName(exe));
      if (copyOf == null) File.WriteAllText(exe, "host"); else File.Copy(copyOf, exe);
      return exe;
    }

    /// <summary>Writes a plug-in file (a PE file with that PrivateBuild, when a version is given).</summary>
    public static void PlugIn(string path, string version = null)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      if (version == null)
      {
        File.WriteAllText(path, "plug-in");
        return;
      }
      string built = Path.Combine(Path.GetTempPath(), "plugin-" + version + "-" + Process.GetCurrentProcess().Id + ".dll");
      lock (versionLock)
      {
        if (!File.Exists(built))
        {
          File.WriteAllText(built + ".rc", "1 VERSIONINFO\nBEGIN\nBLOCK \"StringFileInfo\"\nBEGIN\nBLOCK \"040904b0\"\nBEGIN\nVALUE \"PrivateBuild\", \"" + version + "\"\nEND\nEND\n"
            + "BLOCK \"VarFileInfo\"\nBEGIN\nVALUE \"Translation\", 0x409, 1200\nEND\nEND\n");
          File.WriteAllText(built + ".cs", "class PlugIn {}");
          Exec("x86_64-w64-mingw32-windres", "--preprocessor=cat \"" + built + ".rc\" -O res -o \"" + built + ".res\"");
          Exec("mcs", "-target:library -win32res:\"" + built + ".res\" -out:\"" + built + "\" \"" + built + ".cs\"");
        }
      }
      File.Copy(built, path, true);
    }

    public string PackagedPlugIn(string name) { return Path.Combine(App, "Plug-ins", name); }

    /// <summary>Plug-ins/panel.zxp, whose CSXS/manifest.xml names the bundle and its version.</summary>
    public void Panel(string bundleName, string version)
    {
      using (var zxp = ZipFile.Open(PackagedPlugIn("panel.zxp"), ZipArchiveMode.Create))
      using (var writer = new StreamWriter(zxp.CreateEntry("CSXS/manifest.xml").Open()))
      {
        writer.Write("<ExtensionManifest ExtensionBundleName=\"" + bundleName + "\" ExtensionBundleVersion=\"" + version + "\" />");
      }
    }

    /// <summary>Lays the agent stand-in where the program looks for it, listing the given "name\tversion" lines.</summary>
    public void InstallAgent(params string[] installed)
    {
      Directory.CreateDirectory(Agent);
      File.Copy(Path.Combine(App, "UnifiedPluginInstallerAgent.exe"), Path.Combine(Agent, "UnifiedPluginInstallerAgent.exe"));
      File.WriteAllLines(Path.Combine(Agent, "installed.txt"), installed);
    }

    public string AgentList() { return File.ReadAllText(Path.Combine(Agent, "installed.txt")); }

    public void Registry(string key, string value)
    {
      File.AppendAllText(Path.Combine(Root, "registry.txt"), key + "=" + value + "\n");
    }

    /// <summary>Runs a verb under Mono (through setpriv as nobody, when asked) and returns its JSON.</summary>
    public JObject Run(string verb, string pluginsJson = null, bool asNobody = false)
    {
      if (pluginsJson != null) File.WriteAllText(Path.Combine(App, "plugins.json"), pluginsJson);
      var start = new ProcessStartInfo(asNobody ? "setpriv" : "mono", (asNobody ? "--reuid=nobody --regid=nogroup --clear-groups mono " : "") + "PluginInstaller.exe " + verb)
      {
        WorkingDirectory = App,
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true
      };
      start.EnvironmentVariables["MONO_IOMAP"] = "all";
      start.EnvironmentVariables["HOME"] = Root;
      start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "config");
      start.EnvironmentVariables["ProgramW6432"] = Path.Combine(Root, "hosts");
      start.EnvironmentVariables["CommonProgramW6432"] = Path.Combine(Root, "common");
      start.EnvironmentVariables["ADVAPI32_REGISTRY"] = Path.Combine(Root, "registry.txt");
      start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Root, "registry");
      using (Process process = Process.Start(start))
      {
        var errors = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Stderr = errors.Result;
        ExitCode = process.ExitCode;
        return output.Length == 0 ? null : JObject.Parse(output);
      }
    }

    // plugins.json pieces, in JSON that Newtonsoft reads (single quotes, bare names).
    public static string Photoshop(params string[] instances)
    {
      return "[{name:'Adobe Photoshop',pluginFolder:'plug-ins',instances:[" + string.Join(",", instances) + "]}]";
    }

    /// <summary>An instance found by a programFilesPath hint to its lowercased display name, unless other hints are given.</summary>
    public static string Instance(string displayName, string artifacts, bool obsolete = false, string hints = null)
    {
      return "{displayName:'" + displayName + "',exe:'photoshop.exe',obsolete:" + (obsolete ? "true" : "false")
        + ",searchInfo:[" + (hints ?? Hint("programFilesPath", displayName.ToLower())) + "],pluginArtifacts:[" + artifacts + "]}";
    }

    public static string Hint(string type, string value) { return "{type:'" + type + "',value:'" + value + "'}"; }

    public static string Artifact(string name, string type = "FILE", string dest = "PLUGIN_FOLDER", string extra = "")
    {
      return "{name:'" + name + "',type:'" + type + "',dest:'" + dest + "'" + extra + "}";
    }

    private static void Exec(string file, string arguments)
    {
      using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
      {
        process.WaitForExit();
      }
    }

    public void Dispose()
    {
      Directory.Delete(Root, true);
    }
  }
}
