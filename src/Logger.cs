using System;

namespace Suitcase
{
  /// <summary>
  /// Writes log lines to standard error, since standard output carries the JSON result.
  /// </summary>
  public sealed class Logger
  {
    private static volatile Logger _instance;
    private static object syncRoot = new Object();

    public static Logger Instance
    {
      get
      {
        if (_instance == null)
        {
          lock (syncRoot)
          {
            if (_instance == null)
            {
              _instance = new Logger();
            }
          }
        }

        return _instance;
      }
    }

    public void WriteLine(string line)
    {
      Console.Error.WriteLine(line);
    }

    public void WriteLine(string format, params object[] args)
    {
      Console.Error.WriteLine(format, args);
    }
  }
}
