using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new, empty world for each test, as a freshly started game would be.</summary>
public abstract class World
{
  protected World()
  {
    Host.Reset();
    Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
  }
}
