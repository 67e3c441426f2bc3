// Stand-in for WMI's System.Management, which Mono does not implement: only what the program
// calls. It answers the Win32_Process query from this machine's processes under /proc, with
// ProcessId (uint) and ExecutablePath (the target of /proc/<pid>/exe; null where it can't be read).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Management
{
  public class ManagementObjectSearcher : IDisposable
  {
    /// <summary>
    /// The program asks one query, for the processes; every query is answered with them.
    /// </summary>
    public ManagementObjectSearcher(string query)
    {
    }

    public ManagementObjectCollection Get()
    {
      var processes = new List<ManagementObject>();
      foreach (string folder in Directory.GetDirectories("/proc"))
      {
        uint id;
        if (uint.TryParse(Path.GetFileName(folder), out id))
        {
          processes.Add(new ManagementObject(id, ReadLink(Path.Combine(folder, "exe"))));
        }
      }
      return new ManagementObjectCollection(processes);
    }

    public void Dispose()
    {
    }

    [DllImport("libc", SetLastError = true)]
    private static extern long readlink(string path, byte[] buffer, ulong size);

    private static string ReadLink(string path)
    {
      var buffer = new byte[4096];
      long length = readlink(path, buffer, (ulong)buffer.Length);
      return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
    }
  }

  public class ManagementObjectCollection : IEnumerable, IDisposable
  {
    private readonly List<ManagementObject> objects;

    internal ManagementObjectCollection(List<ManagementObject> objects)
    {
      this.objects = objects;
    }

    public IEnumerator GetEnumerator()
    {
      return objects.GetEnumerator();
    }

    public void Dispose()
    {
    }
  }

  public class ManagementObject
  {
    private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

    internal ManagementObject(uint processId, string executablePath)
    {
      properties["ProcessId"] = processId;
      properties["ExecutablePath"] = executablePath;
    }

    public object this[string propertyName]
    {
      get { return properties[propertyName]; }
    }
  }
}
