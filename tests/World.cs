using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new, empty world for each test, as a freshly loaded game would be.</summary>
public abstract class World
{
  protected World()
  {
    Host.Reset();
    Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
  }

  /// <summary>A new object under the parent, so that it wakes only when that parent is active.</summary>
  protected static GameObject Make(string name, Transform parent = null, bool active = true)
  {
    GameObject gameObject = new GameObject(name);
    gameObject.SetActive(active);
    gameObject.transform.SetParent(parent);
    return gameObject;
  }

  protected static Sprite MakeSprite(string name) { return new Sprite { name = name }; }
}
