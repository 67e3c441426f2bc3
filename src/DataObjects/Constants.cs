/*
 * Holds the string literals that the data objects compare against: app group names matched by
 * HostAppGroup.Type, JSON property keys and value tokens read by the FastDeserialize methods,
 * search hint kinds matched by SearchInfo.Type, path fragments and registry hive prefixes. Every
 * match against these is an exact, case-sensitive string comparison, so each value must equal the
 * JSON text character for character.
 */
namespace Suitcase.DataObjects
{
  public static class Constants
  {
    #region App Group Names

    /// <summary>
    /// Group names that HostAppGroup.Type switches on; a JSON name that differs even only in case
    /// or spacing maps to HostAppEnum.Unknown.
    /// </summary>
    public const string AfterEffects = "Adobe After Effects";
    public const string Illustrator  = "Adobe Illustrator";
    public const string InCopy       = "Adobe InCopy";
    public const string InDesign     = "Adobe InDesign";
    public const string Photoshop    = "Adobe Photoshop";
    public const string Quark        = "QuarkXPress";
    public const string SkyFonts     = "Monotype SkyFonts";
    public const string ArtProPlus   = "Esko ArtPro+";
    public const string AffinityDesigner = "Affinity Designer";
    public const string AffinityPhoto = "Affinity Photo";

    #endregion

    #region JSON Data

    /// <summary>
    /// Mostly property keys of the host app JSON, but the upper-case entries are values of the dest
    /// and type fields, compared by PluginArtifact.Destination and PluginArtifact.Type rather than
    /// used as keys.
    /// </summary>
    public static class HostAppJson
    {
      public const string Name = "name";
      public const string FileExtension = "fileExtension";
      public const string Exe = "exe";
      public const string PluginFolder = "pluginFolder";
      public const string Instances = "instances";
      public const string DisplayName = "displayName";
      public const string Version = "version";
      public const string SearchInfo = "searchInfo";
      public const string PluginArtifacts = "pluginArtifacts";
      public const string Type = "type";
      public const string Value = "value";
      public const string Destination = "dest";
      public const string Obsolete = "obsolete";
      public const string ADOBE_COMMON_PANELS = "ADOBE_COMMON_PANELS";
      public const string ADOBE_CS6_COMMON_PANELS = "ADOBE_CS6_COMMON_PANELS";
      public const string ADOBE_CC_COMMON_PANELS = "ADOBE_CC_COMMON_PANELS";
      public const string ADOBE_UPIA = "ADOBE_UPIA";
      public const string PLUGIN_FOLDER = "PLUGIN_FOLDER";
      public const string FOLDER = "FOLDER";
      public const string FILE = "FILE";
      public const string ExtensionId = "extensionId";
      public const string BundleName = "bundleName";
      public const string FormerBundleNames = "formerBundleNames";
      public const string LegacyCepFolderName = "legacyCepFolderName";
   }

    #endregion // JSON Data

    #region Search Info

    /// <summary>
    /// Values of a searchInfo entry's type field; SearchInfo.Type maps each of these four to a
    /// HostAppLocatorHintEnum member and any other text to Unknown.
    /// </summary>
    public static class HostAppLocatorHint
    {
      public const string RegKey = "regKey";
      public const string ProgramFiles = "programFilesPath";
      public const string StartMenu = "startMenuPath";
      public const string ProgramFiles32 = "programFiles32Path";
    }

    #endregion

    #region Path Variables

    /// <summary>
    /// PROGRAMW6432 matches the name of the Windows environment variable, not a path; the two
    /// folders are relative, backslash-separated and have no root, so they need a base folder
    /// before they name a location.
    /// </summary>
    public static class PathVariables
    {
      public const string PROGRAMW6432 = "ProgramW6432";
      public const string AdobePanelFolder = @"Adobe\CEP\extensions";
      public const string AdobeCS6PanelFolder = @"Adobe\CS6ServiceManager\extensions";
    }

    #endregion

    #region Registry Key Hives

    public static class RegKeyHives
    {
      /// <summary>
      /// Full hive names, matched against the start of a regKey hint's value.
      /// </summary>
      public const string HKCR = "HKEY_CLASSES_ROOT";
      public const string HKLM = "HKEY_LOCAL_MACHINE";
    }

    #endregion

  } // end of class Constants
} // end of namespace Suitcase.DataObjects
