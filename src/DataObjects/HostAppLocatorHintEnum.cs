namespace Suitcase.DataObjects
{
  /// <summary>
  /// Unknown is first, so a default value means no recognised hint.
  /// </summary>
  public enum HostAppLocatorHintEnum
  {
    Unknown,
    RegKey,
    ProgramFiles,
    ProgramFiles32,
    StartMenu
  }
}
