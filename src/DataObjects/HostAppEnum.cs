/*
 * Host app kinds that HostAppGroup.Type derives from a group's name; Unknown is the fallback.
 */
namespace Suitcase.DataObjects
{
  public enum HostAppEnum
  {
    Unknown,
    AfterEffects,
    Illustrator,
    InCopy,
    InDesign,
    Photoshop,
    Quark,
    SkyFonts,
    ArtProPlus,
    AffinityDesigner,
    AffinityPhoto
  }
}
