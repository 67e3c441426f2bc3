/*
 * Describes one version of a host app within a group. FastDeserialize fills the JSON-backed fields
 * and the nested search hints and plugin artifacts, and links the instance to its group. The other
 * properties, such as PathToExe, IsPluginInstalled, the plugin versions and IsRunning, are not
 * read from JSON and stay at their defaults after deserialization.
 */
using Suitcase.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Suitcase.DataObjects
{
  public class HostAppInstance
  {
    public HostAppGroup HostAppGroup { get; set; }

    public string DisplayName { get; set; }

    public string ExeFileName { get; set; }
    
    public IList<SearchInfo> SearchInfo { get; set; }

    public IList<PluginArtifact> PluginArtifacts { get; set; }

    public bool IsPluginObsolete { get; set; }

    public static IList<HostAppInstance> FastDeserialize(JToken[] tokens, HostAppGroup group)
    {
      var hostAppInstances = new List<HostAppInstance>();

      foreach (var token in tokens)
      {
        var instance = new HostAppInstance();
        // Both searchInfo and pluginArtifacts must be present on each instance token, since a
        // missing key makes ToArray throw; a missing obsolete key instead reads as false.
        var searchTokens = token[Constants.HostAppJson.SearchInfo].ToArray();
        var artifactTokens = token[Constants.HostAppJson.PluginArtifacts].ToArray();

        instance.DisplayName = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.DisplayName);
        instance.ExeFileName = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Exe);
        instance.IsPluginObsolete = JTokenUtils.ToBool(token, Constants.HostAppJson.Obsolete);
        instance.SearchInfo = DataObjects.SearchInfo.FastDeserialize(searchTokens);
        instance.PluginArtifacts = PluginArtifact.FastDeserialize(artifactTokens);
        instance.HostAppGroup = group;

        hostAppInstances.Add(instance);
      }

      return hostAppInstances;
    }

    /// <summary>
    /// True if this host app instance was found on disk.
    /// </summary>
    public bool IsHostAppInstalled
    {
      get
      {
        // Installed means PathToExe is set, the file exists, and the path contains DisplayName
        // ignoring case; for example a path ending in MyApp 2020\app.exe passes for display name
        // "myapp 2020" but not for "MyApp 2021". A null DisplayName throws once the first two
        // checks pass.
        bool isInstalled = !string.IsNullOrEmpty(this.PathToExe) && 
          File.Exists(this.PathToExe) && this.PathToExe.ToLower().Contains(this.DisplayName.ToLower());
        return isInstalled;
      }
    }

    public bool IsPluginInstalled { get; set; }

    /// <summary>
    /// Installed version of the plugin for this host app instance.
    /// </summary>
    public string InstalledPluginVersion { get; set; }

    /// <summary>
    /// Latest version of the plugin for this host app instance.
    /// </summary>
    public string LatestPluginVersion { get; set; }

    public bool IsRunning { get; set; }

    public string PathToExe { get; set; }

  } // class HostAppInstance
}
