// Stand-in for DOTween, the tween engine: the tweens and sequences that the game's scripts make.
// Tweens move their values frame by frame on scaled or unscaled time, take their start value when they
// first run, loop, and call OnComplete when they end; Kill stops one without completing it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
  public delegate void TweenCallback();

  /// <summary>
  /// Only three eases exist in this stub, while DOTween offers many more.
  /// </summary>
  public enum Ease { Linear, InExpo, OutQuad }
  /// <summary>
  /// DOTween also has FastBeyond360 and WorldAxisAdd; this stub has only these two modes.
  /// </summary>
  public enum RotateMode { Fast, LocalAxisAdd }

  public abstract class Tween
  {
    internal float duration, elapsed;
    internal Ease ease = Ease.OutQuad;
    internal bool isIndependentUpdate, started, completed, killed;
    internal int loops = 1, completedLoops;
    internal TweenCallback onComplete;

    /// <summary>Takes the start values.</summary>
    internal virtual void Setup() { }

    /// <summary>Puts the values at this eased share of the way.</summary>
    internal abstract void Apply(float share);

    /// <summary>A new loop: nested tweens may complete again.</summary>
    internal virtual void Rewind() { }

    internal float Eased(float t)
    {
      switch (ease)
      {
        case Ease.Linear: return t;
        case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
        default: return -t * (t - 2);
      }
    }

    /// <summary>Moves a tween that no sequence holds on by the frame's time.</summary>
    internal void Update()
    {
      if (!started)
      {
        started = true;
        Setup();
      }
      elapsed += isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
      while (!killed)
      {
        if (elapsed < duration)
        {
          Apply(Eased(elapsed / duration));
          return;
        }
        Apply(1f);
        completedLoops++;
        if (duration <= 0f || (loops != -1 && completedLoops >= loops))
        {
          Complete();
          return;
        }
        elapsed -= duration;
        Rewind();
      }
    }

    internal void Complete()
    {
      completed = true;
      if (onComplete != null)
        onComplete();
    }
  }

  public class Tweener : Tween
  {
    readonly Action setup;
    readonly Action<float> apply;

    internal Tweener(float duration, Action setup, Action<float> apply)
    {
      this.duration = duration;
      this.setup = setup;
      this.apply = apply;
      DOTween.Add(this);
    }

    internal override void Setup() { setup(); }
    internal override void Apply(float share) { apply(share); }
  }

  public sealed class Sequence : Tween
  {
    readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();
    float lastStart;

    internal Sequence() { ease = Ease.Linear; }

    public Sequence Append(Tween t) { lastStart = duration; return Insert(duration, t); }
    public Sequence Join(Tween t) { return Insert(lastStart, t); }

    public Sequence AppendInterval(float interval)
    {
      lastStart = duration;
      duration += interval;
      return this;
    }

    Sequence Insert(float at, Tween t)
    {
      DOTween.Remove(t);
      items.Add(new KeyValuePair<float, Tween>(at, t));
      // A nested tween counts here for a single loop of its duration, and its loops setting is
      // ignored, whereas DOTween repeats a nested tween's finite loops inside the sequence.
      duration = Math.Max(duration, at + t.duration);
      return this;
    }

    internal override void Apply(float share)
    {
      float position = share * duration;
      foreach (KeyValuePair<float, Tween> item in items)
      {
        Tween t = item.Value;
        if (position < item.Key || t.killed)
          continue;
        if (!t.started)
        {
          t.started = true;
          t.Setup();
        }
        float local = t.duration > 0f ? Math.Min(1f, (position - item.Key) / t.duration) : 1f;
        t.Apply(t.Eased(local));
        if (local >= 1f && !t.completed)
          t.Complete();
      }
    }

    internal override void Rewind()
    {
      foreach (KeyValuePair<float, Tween> item in items)
        item.Value.completed = false;
    }
  }

  public static class DOTween
  {
    static TweenRunner runner;

    static TweenRunner Runner
    {
      get
      {
        if (!runner)
          runner = Host.MakeKept<TweenRunner>("[DOTween]");
        return runner;
      }
    }

    internal static void Add(Tween t) { Runner.tweens.Add(t); }
    internal static void Remove(Tween t) { Runner.tweens.Remove(t); }

    public static Sequence Sequence()
    {
      Sequence sequence = new Sequence();
      Add(sequence);
      return sequence;
    }
  }

  /// <summary>Updates the running tweens after the frame's coroutines, as DOTween's own component does.</summary>
  internal class TweenRunner : MonoBehaviour
  {
    internal readonly List<Tween> tweens = new List<Tween>();

    void LateUpdate()
    {
      foreach (Tween t in tweens.ToArray())
        if (!t.killed && !t.completed)
          t.Update();
      tweens.RemoveAll(t => t.killed || t.completed);
    }
  }

  public static class DOVirtual
  {
    public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
    {
      return new Tweener(delay, () => { }, share => { }).SetUpdate(ignoreTimeScale).OnComplete(callback);
    }
  }

  public static class TweenSettingsExtensions
  {
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
    public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
  }

  public static class TweenExtensions
  {
    /// <summary>
    /// DOTween's Kill takes an optional complete flag; this one has none and only marks the tween,
    /// which is then skipped and never completes.
    /// </summary>
    public static void Kill(this Tween t) { t.killed = true; }
  }

  public static class ShortcutExtensions
  {
    public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
    {
      Vector3 start = Vector3.zero;
      return new Tweener(duration, () => start = target.localScale, share => target.localScale = Vector3.Lerp(start, endValue, share));
    }

    public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
    {
      Vector3 start = Vector3.zero;
      return new Tweener(duration, () => start = target.localPosition,
        share => target.localPosition = new Vector3(start.x, start.y + (endValue - start.y) * share, start.z));
    }

    /// <summary>With LocalAxisAdd the angles are added to the start rotation about the local axes.</summary>
    public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
    {
      Quaternion start = Quaternion.identity;
      return new Tweener(duration, () => start = target.localRotation, share => target.localRotation = mode == RotateMode.LocalAxisAdd
        ? start * Quaternion.Euler(endValue * share)
        : Quaternion.Lerp(start, Quaternion.Euler(endValue), share));
    }

    public static Tweener DOColor(this Image target, Color endValue, float duration)
    {
      Color start = Color.white;
      return new Tweener(duration, () => start = target.color, share => target.color = Color.Lerp(start, endValue, share));
    }

    public static Tweener DOFade(this Image target, float endValue, float duration)
    {
      float start = 0f;
      return new Tweener(duration, () => start = target.color.a, share => target.color = WithAlpha(target.color, start + (endValue - start) * share));
    }

    public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
    {
      float start = 0f;
      return new Tweener(duration, () => start = target.color.a, share => target.color = WithAlpha(target.color, start + (endValue - start) * share));
    }

    static Color WithAlpha(Color color, float alpha)
    {
      color.a = alpha;
      return color;
    }
  }
}
