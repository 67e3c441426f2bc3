/*
 * Represents one host app group read from JSON. FastDeserialize builds each group from a token and
 * then builds its instances, each holding a back-reference to that group. The group's kind is not
 * stored but derived from Name on every read of Type, and equality and hashing use only that
 * derived kind.
 */
using Suitcase.Utils;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Suitcase.DataObjects
{
  public class HostAppGroup
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// Recomputed on each access by exact match of Name against the Constants group names; a null
    /// or unmatched name, for example one differing only in case, yields Unknown.
    /// </summary>
    public HostAppEnum Type
    {
      get
      {
        var appType = HostAppEnum.Unknown;
        switch (Name)
        {
          case Constants.AfterEffects: appType = HostAppEnum.AfterEffects; break;
          case Constants.Illustrator: appType = HostAppEnum.Illustrator; break;
          case Constants.InCopy: appType = HostAppEnum.InCopy; break;
          case Constants.InDesign: appType = HostAppEnum.InDesign; break;
          case Constants.Photoshop: appType = HostAppEnum.Photoshop; break;
          case Constants.Quark: appType = HostAppEnum.Quark; break;
          case Constants.SkyFonts: appType = HostAppEnum.SkyFonts; break;
          case Constants.ArtProPlus: appType = HostAppEnum.ArtProPlus; break;
          case Constants.AffinityDesigner: appType = HostAppEnum.AffinityDesigner; break;
          case Constants.AffinityPhoto: appType = HostAppEnum.AffinityPhoto; break;
        }

        return appType;
      }
    }

    [JsonProperty("fileExtension")]
    public string FileExtension { get; set; }

    [JsonProperty("pluginFolder")]
    public string PluginFolder { get; set; }

    [JsonProperty("instances")]
    public IList<HostAppInstance> HostAppInstances { get; set; }

    /// <summary>
    /// Two groups are equal when their derived Type matches, whatever their other fields; so any
    /// two groups with unrecognised names compare equal as Unknown, and a HashSet keeps only one of
    /// them.
    /// </summary>
    public override bool Equals(object obj)
    {
      bool isEqual = false;
      var otherHostAppGroup = obj as HostAppGroup;
      if(otherHostAppGroup != null)
      {
        isEqual = (otherHostAppGroup.Type == this.Type);
      }

      return isEqual;
    }

    /// <summary>
    /// Consistent with Equals because it uses the same derived Type: the enum's integer value, for
    /// example 0 for Unknown.
    /// </summary>
    public override int GetHashCode()
    {
      return (int)this.Type;
    }

    public static IList<HostAppGroup> FastDeserialize(JToken[] tokens)
    {
      var appGroups = new List<HostAppGroup>();

      foreach (var token in tokens)
      {
        var appGroup = new HostAppGroup();

        // The instances array is required: if the key is missing the indexer gives null and
        // ToArray throws, whereas the string fields below simply fall back to null.
        var instanceTokens = token[Constants.HostAppJson.Instances].ToArray();

        appGroup.Name = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Name);
        appGroup.FileExtension = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.FileExtension);
        appGroup.PluginFolder = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.PluginFolder);
        // Passes this group so each instance can reach it; Name and the other strings are already
        // set by this point.
        appGroup.HostAppInstances = HostAppInstance.FastDeserialize(instanceTokens, appGroup);

        appGroups.Add(appGroup);
      }

      return appGroups;
    }
  }
}
