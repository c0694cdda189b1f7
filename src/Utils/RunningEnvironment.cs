/*
 * Tracks disposable resources held while running. RemoveResource drops and disposes one resource;
 * ClearResources disposes every tracked resource and empties the set.
 */
using System;
using System.Collections.Generic;

namespace TreeLanguage.Utils
{
  public class RunningEnvironment
  {
    private readonly HashSet<IDisposable> Resources = new HashSet<IDisposable>();

    public RunningEnvironment()
    {
    }

    public void AddResource(IDisposable resource)
    {
      Resources.Add(resource);
    }

    public void RemoveResource(IDisposable resource)
    {
      Resources.Remove(resource);
      // Dispose runs even when the resource was not in the set.
      resource.Dispose();
    }

    public void ClearResources()
    {
      foreach (var resource in Resources)
      {
        resource.Dispose();
      }
      Resources.Clear();
    }

  }
}
