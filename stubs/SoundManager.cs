// Stand-in for the sound manager asset. It routes clips to AudioSources as the asset does: a 2D sound
// on the manager's own source, an object's sound on that object's AudioSource (added if missing).
// Clips are art and missing here: each is a blank placeholder named after its sound or group.
using System.Collections.Generic;
using UnityEngine;

public static class SoundManager
{
  static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
  static AudioSource source2D;

  /// <summary>The source that 2D sounds play on, kept across scenes.</summary>
  public static AudioSource Source2D
  {
    get
    {
      if (!source2D)
        source2D = Host.MakeKept<AudioSource>("SoundManager");
      return source2D;
    }
  }

  public static void PlaySFX(string sfxName) { PlaySFX(Source2D, sfxName); }
  public static void PlaySFX(GameObject target, string sfxName) { PlaySFX(target, Load(sfxName)); }
  public static void PlaySFX(GameObject target, AudioClip clip) { Play(SourceOf(target), clip, false); }
  public static void PlaySFX(AudioSource source, string sfxName) { Play(source, Load(sfxName), false); }
  public static void PlaySFXLoop(GameObject target, string sfxName) { Play(SourceOf(target), Load(sfxName), true); }

  public static void StopSFXObject(GameObject target)
  {
    foreach (AudioSource source in target.GetComponents<AudioSource>())
      source.Stop();
  }

  /// <summary>A clip of the group.</summary>
  public static AudioClip LoadFromGroup(string group) { return Load(group); }

  static AudioClip Load(string clipName)
  {
    AudioClip clip;
    if (!clips.TryGetValue(clipName, out clip))
      clips[clipName] = clip = new AudioClip { name = clipName };
    return clip;
  }

  static AudioSource SourceOf(GameObject target) { return target.GetComponent<AudioSource>() ?? target.AddComponent<AudioSource>(); }

  static void Play(AudioSource source, AudioClip clip, bool loop)
  {
    source.clip = clip;
    source.loop = loop;
    source.Play();
  }
}
