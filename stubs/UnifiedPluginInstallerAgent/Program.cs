// Stand-in for Adobe's Unified Plugin Installer Agent (UnifiedPluginInstallerAgent.exe).
// It keeps the installed extensions in installed.txt beside itself, one "name<TAB>version" a line.
//   /install <zxp>     records ExtensionBundleName and ExtensionBundleVersion of CSXS/manifest.xml
//   /remove <name>     deletes a listed name; an unknown one fails
//   /list all          prints the installed extensions, one a line with its version
// It exits 0 on success; on failure it prints "status = <negative number>" and exits 1. While a
// file named signed-out lies beside it, every command fails with status -631.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace UnifiedPluginInstallerAgent
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      string folder = AppDomain.CurrentDomain.BaseDirectory;
      string store = Path.Combine(folder, "installed.txt");
      if (File.Exists(Path.Combine(folder, "signed-out")))
      {
        return Fail("Creative Cloud is not signed in", -631);
      }

      var installed = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      if (File.Exists(store))
      {
        foreach (string[] line in File.ReadAllLines(store).Select(line => line.Split('\t')))
        {
          installed[line[0]] = line[1];
        }
      }

      string command = args.Length == 2 ? args[0].ToLowerInvariant() : null;
      if (command == "/list")
      {
        foreach (var extension in installed)
        {
          Console.WriteLine("Enabled  {0}  {1}", extension.Key, extension.Value);
        }
        return 0;
      }
      if (command == "/remove")
      {
        if (!installed.Remove(args[1]))
        {
          return Fail("Extension not found: " + args[1], -403);
        }
      }
      else if (command == "/install")
      {
        XElement manifest;
        try
        {
          using (ZipArchive zxp = new ZipArchive(File.OpenRead(args[1])))
          using (Stream stream = zxp.GetEntry("CSXS/manifest.xml").Open())
          {
            manifest = XDocument.Load(stream).Root;
          }
        }
        catch (Exception e)
        {
          return Fail("Cannot read the extension package: " + e.Message, -402);
        }
        installed[(string)manifest.Attribute("ExtensionBundleName")] = (string)manifest.Attribute("ExtensionBundleVersion");
      }
      else
      {
        return Fail("usage: /install <zxp> | /remove <name> | /list all", -1);
      }

      File.WriteAllLines(store, installed.Select(extension => extension.Key + "\t" + extension.Value));
      Console.WriteLine("{0} succeeded: {1}", command, args[1]);
      return 0;
    }

    private static int Fail(string message, int status)
    {
      Console.WriteLine("{0}, status = {1}", message, status);
      return 1;
    }
  }
}
