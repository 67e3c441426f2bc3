using IWshRuntimeLibrary;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Suitcase.Utils;
using System.IO.Compression;
using System.Windows.Forms;

namespace Suitcase.DataObjects
{
  /// <summary>
  /// Unknown must stay first so that 0 means unrecognised. The numeric values are also hash codes
  /// for HostAppGroup.
  /// </summary>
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
