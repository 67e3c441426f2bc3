/*
 * Describes one file or folder that the plugin places for a host app instance, and where it goes.
 * FastDeserialize copies the raw type and dest strings into private fields, and the public Type
 * and Destination properties translate them into enums on each read, falling back to Unknown for
 * any other text. The remaining fields are strings copied from the token and are null when absent,
 * except FormerBundleNames, which becomes an empty list.
 */
using Suitcase.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Suitcase.DataObjects
{
  public class PluginArtifact
  {
    public enum DestinationType
    {
      Unknown,
      PluginFolder,
      AdobeCommonPanelsFolder,
      AdobeCS6PanelsFolder,
      AdobeUPIA,
    }

    public enum FileSystemItemType
    {
      Unknown,
      File, 
      Folder
    }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("extensionId")]
    public string ExtensionId { get; set; }

    [JsonProperty("bundleName")]
    public string BundleName { get; set; }

    [JsonProperty("formerBundleNames")]
    public IList<string> FormerBundleNames { get; set; }

    [JsonProperty("legacyCepFolderName")]
    public string LegacyCepFolderName { get; set; }

    /// <summary>
    /// Raw type text from JSON; only FastDeserialize sets it and only Type reads it.
    /// </summary>
    private string _type { get; set; }
    public PluginArtifact.FileSystemItemType Type 
    { 
      get
      {
        var type = FileSystemItemType.Unknown;
        // Exact, case-sensitive match: "FILE" gives File, while "file" or a missing value gives
        // Unknown.
        if (_type == Constants.HostAppJson.FILE)
        {
          type = FileSystemItemType.File;
        }
        else if (_type == Constants.HostAppJson.FOLDER)
        {
          type = FileSystemItemType.Folder;
        }

        return type;
      }
    }

    /// <summary>
    /// Raw dest text; Destination maps the four known tokens and gives Unknown for null or any
    /// other value.
    /// </summary>
    private string _dest { get; set; }
    public PluginArtifact.DestinationType Destination 
    { 
      get
      {
        var destType = DestinationType.Unknown;
        
        if (_dest == Constants.HostAppJson.PLUGIN_FOLDER)
        {
          destType = DestinationType.PluginFolder;
        }
        else if(_dest == Constants.HostAppJson.ADOBE_COMMON_PANELS)
        {
          destType = DestinationType.AdobeCommonPanelsFolder;
        }
        else if(_dest == Constants.HostAppJson.ADOBE_CS6_COMMON_PANELS)
        {
          destType = DestinationType.AdobeCS6PanelsFolder;
        }
        else if(_dest == Constants.HostAppJson.ADOBE_UPIA)
        {
          destType = DestinationType.AdobeUPIA;
        }

        return destType;
      }
    }

    /// <summary>
    /// Reads no nested arrays, so unlike the group and instance readers it still yields an artifact
    /// when a token lacks any of its keys.
    /// </summary>
    public static IList<PluginArtifact> FastDeserialize(JToken[] tokens)
    {
      var artifacts = new List<PluginArtifact>();

      foreach (var token in tokens)
      {
        var artifact = new PluginArtifact();

        artifact.Name = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Name);
        artifact._dest = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Destination);
        artifact._type = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Type);
        artifact.ExtensionId = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.ExtensionId);
        artifact.BundleName = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.BundleName);
        // The fallback keeps FormerBundleNames non-null, so callers can iterate it without a null
        // check when the key is absent.
        artifact.FormerBundleNames = JTokenUtils.ToObject<List<string>>(token, Constants.HostAppJson.FormerBundleNames) ?? new List<string>();
        artifact.LegacyCepFolderName = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.LegacyCepFolderName);

        artifacts.Add(artifact);
      }

      return artifacts;
    }

  } // end of class PluginArtifact
}
