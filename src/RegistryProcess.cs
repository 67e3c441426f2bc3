/*
 * Lazily created singleton that runs RegPermissions.exe and blocks until it exits, but only when
 * RegistryUtils reports that registry permissions need resetting.
 */
using System;
using System.Diagnostics;
using Quavavan.CoreServices;

namespace Suitcase
{
  public sealed class RegistryProcess
  {
    private static volatile RegistryProcess _instance;
    private static object syncRoot = new Object();

    public static RegistryProcess Instance
    {
      get
      {
        // Double-checked locking: the volatile field lets later calls skip the lock, and the inner
        // check stops two threads that both saw null from creating two instances.
        if (_instance == null)
        {
          lock (syncRoot)
          {
            if (_instance == null)
            {
              _instance = new RegistryProcess();
            }
          }
        }

        return _instance;
      }
    }

    public void ResetRegistryPermissions()
    {
      // Any exception, from the permission check or from starting the process, is caught and
      // ignored, so the caller gets no signal of failure.
      try
      {
        if (RegistryUtils.PermissionsNeedReset())
        {
          using (Process process = Process.Start("RegPermissions.exe"))
          {
            process.WaitForExit();
          }
        }
      }
      catch (Exception)
      {
      }
    }



  }
}
