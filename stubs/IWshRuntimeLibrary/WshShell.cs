// Stand-in for the Windows Script Host's WshShell (COM), compiled into the program where there
// is no COM. A shortcut file here holds its target path as text.
using System.IO;

namespace IWshRuntimeLibrary
{
  public class WshShell
  {
    public object CreateShortcut(string pathLink)
    {
      return new WshShortcut(pathLink);
    }

    private class WshShortcut : IWshShortcut
    {
      public WshShortcut(string fullName)
      {
        FullName = fullName;
        TargetPath = File.ReadAllText(fullName).Trim();
      }

      public string FullName { get; private set; }

      public void _VtblGap1_9()
      {
      }

      public string TargetPath { get; set; }
    }
  }
}
