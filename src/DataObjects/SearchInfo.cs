/*
 * A single hint for locating a host app: a hint kind plus a value string. FastDeserialize stores
 * the raw type text privately, and Type maps it on each read to a HostAppLocatorHintEnum member,
 * giving Unknown for missing or unrecognised text.
 */
using Suitcase.Utils;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Suitcase.DataObjects
{
  public class SearchInfo
  {
    private string _type { get; set; }
    /// <summary>
    /// How this string is read depends on Type; it is null when the JSON entry has no value key.
    /// </summary>
    public string Value { get; set; }

    public HostAppLocatorHintEnum Type
    {
      get
      {
        var hintType = HostAppLocatorHintEnum.Unknown;
        switch (_type)
        {
          case Constants.HostAppLocatorHint.RegKey:
            hintType = HostAppLocatorHintEnum.RegKey;
            break;

          case Constants.HostAppLocatorHint.StartMenu:
            hintType = HostAppLocatorHintEnum.StartMenu;
            break;

          case Constants.HostAppLocatorHint.ProgramFiles:
            hintType = HostAppLocatorHintEnum.ProgramFiles;
            break;

          case Constants.HostAppLocatorHint.ProgramFiles32:
            hintType = HostAppLocatorHintEnum.ProgramFiles32;
            break;
        }

        return hintType;
      }
    }

    /// <summary>
    /// Missing type or value keys do not throw; they leave Type as Unknown and Value as null.
    /// </summary>
    public static IList<SearchInfo> FastDeserialize(JToken[] tokens)
    {
      var searchInfos = new List<SearchInfo>();

      foreach (var token in tokens)
      {
        var searchInfo = new SearchInfo();

        searchInfo._type = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Type);
        searchInfo.Value = JTokenUtils.ToObject<string>(token, Constants.HostAppJson.Value);

        searchInfos.Add(searchInfo);
      }

      return searchInfos;
    }
  }
}
