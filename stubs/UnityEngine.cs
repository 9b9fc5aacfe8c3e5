// Stand-in for the Unity engine (UnityEngine with its UI, EventSystems, Events and SceneManagement
// namespaces). Unity can't run here, so this keeps the scene's objects, the script lifecycle,
// coroutines and UI selection in process; there is no renderer, physics or audio device. Host is the
// engine's own loop: the start and the tests drive it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
  /// <summary>
  /// Keeps each live game object in Host's static list, with its components and a transform tree,
  /// and reaches scripts by looking up their methods by name through reflection, caching each
  /// lookup. AddComponent, activity changes and destruction can call Awake, OnEnable, OnDisable and
  /// OnDestroy at once. Host.RunFrame runs Start, FixedUpdate and Update, steps the coroutines,
  /// runs LateUpdate, then empties the destroy queue and clears pressed buttons. All of this state
  /// sits in static fields that outlive a run, so Host.Reset has to clear it between runs, and
  /// Host.Press has to come before the frame that should see the button.
  /// </summary>
  public class Object
  {
    string objectName;
    internal bool destroyed;

    public string name
    {
      get { return this is Component c ? c.gameObject.name : objectName; }
      set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
    }

    static bool Alive(Object o) { return !(o is null) && !o.destroyed; }
    // As in Unity, a destroyed object counts as null.
    public static implicit operator bool(Object o) { return Alive(o); }
    public static bool operator ==(Object a, Object b) { return Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b); }
    public static bool operator !=(Object a, Object b) { return !(a == b); }

    /// <summary>The object goes at the end of the frame.</summary>
    public static void Destroy(Object obj) { if (obj) Host.toDestroy.Add(obj); }

    /// <summary>
    /// Here a child's call marks its whole root hierarchy as kept; Unity applies DontDestroyOnLoad
    /// only to root objects and logs a warning for any other.
    /// </summary>
    public static void DontDestroyOnLoad(Object target)
    {
      GameObject gameObject = target as GameObject ?? ((Component)target).gameObject;
      gameObject.transform.root.gameObject.kept = true;
    }

    public static T FindObjectOfType<T>() where T : Object { return Host.Live<T>().FirstOrDefault(); }
  }

  public sealed class GameObject : Object
  {
    internal readonly List<Component> components = new List<Component>();
    internal bool kept;
    bool active = true;

    public GameObject(string name = "New Game Object")
    {
      this.name = name;
      Host.objects.Add(this);
      Attach(new Transform());
    }

    public Transform transform { get; private set; }
    public bool activeSelf { get { return active; } }
    public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

    public void SetActive(bool value)
    {
      if (active != value)
        Reactivate(() => active = value);
    }

    /// <summary>Wakes or puts to sleep each object under this one whose activity the change turns.</summary>
    internal void Reactivate(Action change)
    {
      List<GameObject> before = transform.Walk().Select(t => t.gameObject).Where(o => o.activeInHierarchy).ToList();
      change();
      foreach (Transform t in transform.Walk().ToArray())
        if (t.gameObject.activeInHierarchy != before.Contains(t.gameObject))
          Host.Activated(t.gameObject, !before.Contains(t.gameObject));
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    public Component AddComponent(Type type)
    {
      foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
        if (!components.Any(required.m_Type0.IsInstanceOfType))
          AddComponent(required.m_Type0);
      Component component = (Component)Activator.CreateInstance(type);
      Attach(component);
      if (component is Behaviour behaviour && activeInHierarchy)
        Host.Wake(behaviour);
      return component;
    }

    void Attach(Component component)
    {
      component.gameObject = this;
      if (component is Transform replacement)
      {
        if (transform != null)
        {
          Transform parent = transform.parent;
          transform.SetParent(null);
          components.Remove(transform);
          replacement.SetParent(parent);
        }
        transform = replacement;
        components.Insert(0, replacement);
      }
      else
        components.Add(component);
    }

    public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
    public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return transform.GetComponentsInChildren<T>(includeInactive); }

    /// <summary>
    /// With no receiver this stub stays silent, whereas Unity's SendMessage defaults to requiring a
    /// receiver and logs an error.
    /// </summary>
    public void SendMessage(string methodName, object value)
    {
      foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        Host.Send(behaviour, methodName, value);
    }
  }

  public class Component : Object
  {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }
    public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

    /// <summary>
    /// Inactive objects on the way up are searched too, unlike Unity, whose default call returns
    /// only components on active objects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
      for (Transform current = transform; current != null; current = current.parent)
      {
        T component = current.gameObject.GetComponent<T>();
        if (component != null)
          return component;
      }
      return default(T);
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
      return transform.Walk().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
    }
  }

  public class Behaviour : Component
  {
    bool isEnabled = true;
    internal bool awoken, started;

    public bool enabled
    {
      get { return isEnabled; }
      set
      {
        if (isEnabled == value)
          return;
        isEnabled = value;
        if (awoken && gameObject.activeInHierarchy)
          Host.Send(this, value ? "OnEnable" : "OnDisable");
      }
    }
  }

  public class MonoBehaviour : Behaviour
  {
    /// <summary>Runs the routine to its first yield at once; the host resumes it each frame.</summary>
    public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine, null); }

    public Coroutine StartCoroutine(string methodName)
    {
      return Host.StartCoroutine(this, (IEnumerator)Host.Method(GetType(), methodName).Invoke(this, null), methodName);
    }

    /// <summary>Stops only the coroutines that were started with this method name.</summary>
    public void StopCoroutine(string methodName)
    {
      foreach (Coroutine coroutine in Host.coroutines)
        if (coroutine.owner == this && coroutine.methodName == methodName)
          coroutine.done = true;
    }

    public static void print(object message) { Debug.Log(message); }
  }

  public class YieldInstruction { }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public sealed class Coroutine : YieldInstruction
  {
    internal MonoBehaviour owner;
    internal string methodName;
    internal bool done;
    internal readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
    object waitingFor;
    float waitLeft;

    internal bool Ready()
    {
      if (waitingFor is WaitForSeconds)
        return (waitLeft -= Time.deltaTime) <= 0f;
      return !(waitingFor is Coroutine coroutine) || coroutine.done;
    }

    internal void Step()
    {
      while (!done && routines.Count > 0)
      {
        IEnumerator routine = routines.Peek();
        if (!routine.MoveNext())
        {
          routines.Pop();
          continue;
        }
        waitingFor = routine.Current;
        if (waitingFor is IEnumerator nested)
        {
          routines.Push(nested);
          continue;
        }
        if (waitingFor is WaitForSeconds wait)
          waitLeft = wait.seconds;
        return;
      }
      done = true;
    }
  }

  public class Transform : Component
  {
    Transform parentTransform;
    internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get { return parentTransform; } set { SetParent(value); } }
    public Transform root { get { return parentTransform ? parentTransform.root : this; } }

    /// <summary>
    /// Only the parent changes, so local values are kept and the world position can jump; Unity's
    /// SetParent and parent setter keep the world position by default.
    /// </summary>
    public void SetParent(Transform newParent)
    {
      gameObject.Reactivate(() =>
      {
        if (parentTransform)
          parentTransform.children.Remove(this);
        parentTransform = newParent;
        if (newParent)
          newParent.children.Add(this);
      });
    }

    /// <summary>
    /// Matches a direct child's name only, while Unity's Find also takes a slash-separated path to
    /// deeper children.
    /// </summary>
    public Transform Find(string childName) { return children.FirstOrDefault(child => child.name == childName); }

    internal IEnumerable<Transform> Walk()
    {
      yield return this;
      foreach (Transform child in children.ToArray())
        foreach (Transform descendant in child.Walk())
          yield return descendant;
    }

    public Vector3 position
    {
      // The parent's scale plays no part here; in Unity it also scales the child's local position.
      get { return parentTransform ? parentTransform.position + parentTransform.rotation * localPosition : localPosition; }
      set { localPosition = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position) : value; }
    }

    public Quaternion rotation
    {
      get { return parentTransform ? parentTransform.rotation * localRotation : localRotation; }
      set { localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value; }
    }

    public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
  }

  public sealed class RectTransform : Transform { }

  public struct Vector3
  {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
    public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a * (1f - t) + b * t; }
    public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
  }

  public struct Quaternion
  {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

    static Quaternion AngleAxis(float angle, float ax, float ay, float az)
    {
      double half = angle * Mathf.Deg2Rad / 2;
      float s = (float)Math.Sin(half);
      return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
    }

    /// <summary>Unity's order: Z first, then X, then Y.</summary>
    public static Quaternion Euler(float x, float y, float z) { return AngleAxis(y, 0, 1, 0) * AngleAxis(x, 1, 0, 0) * AngleAxis(z, 0, 0, 1); }
    public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

    public Vector3 eulerAngles
    {
      get
      {
        double sinX = Mathf.Clamp(2 * (w * x - y * z), -1f, 1f);
        return new Vector3(Degrees(Math.Asin(sinX)), Degrees(Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))), Degrees(Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));
      }
    }

    static float Degrees(double radians) { return Mathf.Repeat((float)(radians * Mathf.Rad2Deg), 360f); }

    public static Quaternion operator *(Quaternion a, Quaternion b)
    {
      return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
      Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
      return new Vector3(r.x, r.y, r.z);
    }

    public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
    static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

    public static float Angle(Quaternion a, Quaternion b)
    {
      float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
      return dot > 0.999999f ? 0f : (float)(Math.Acos(dot) * 2 * Mathf.Rad2Deg);
    }

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
      t = Mathf.Clamp01(t);
      float sign = Dot(a, b) < 0 ? -1f : 1f;
      Quaternion q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
      float length = (float)Math.Sqrt(Dot(q, q));
      return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
    }
  }

  public struct Color
  {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color black { get { return new Color(0f, 0f, 0f); } }
    public static Color white { get { return new Color(1f, 1f, 1f); } }
    public static Color Lerp(Color a, Color b, float t)
    {
      t = Mathf.Clamp01(t);
      return new Color(a.r * (1 - t) + b.r * t, a.g * (1 - t) + b.g * t, a.b * (1 - t) + b.b * t, a.a * (1 - t) + b.a * t);
    }
    public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
  }

  public static class Mathf
  {
    public const float Deg2Rad = (float)(Math.PI / 180);
    public const float Rad2Deg = (float)(180 / Math.PI);
    public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
    public static int Max(int a, int b) { return Math.Max(a, b); }
    public static float Max(float a, float b) { return Math.Max(a, b); }
    public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    public static float Repeat(float t, float length) { return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length); }

    public static float LerpAngle(float a, float b, float t)
    {
      float delta = Repeat(b - a, 360f);
      if (delta > 180f)
        delta -= 360f;
      return a + delta * Clamp01(t);
    }
  }

  public static class Random
  {
    static readonly System.Random random = new System.Random();
    /// <summary>
    /// Never returns max itself, since NextDouble stays below one; Unity's float Range includes
    /// both ends.
    /// </summary>
    public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
  }

  public static class Time
  {
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float time { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float timeScale = 1f;
  }

  public static class Input
  {
    internal static readonly HashSet<string> pressed = new HashSet<string>();
    public static bool GetButtonDown(string buttonName) { return pressed.Contains(buttonName); }
  }

  public static class Debug
  {
    public static void Log(object message) { Console.WriteLine(message); }
  }

  public static class Application
  {
    /// <summary>
    /// Fixed to a folder under the system temp path and settable, whereas Unity's is read-only and
    /// set by the platform.
    /// </summary>
    public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-save");
  }

  /// <summary>Public fields to and from JSON, as Unity's serializer does.</summary>
  public static class JsonUtility
  {
    static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true };
    /// <summary>
    /// Public read-write properties are written and read too, as System.Text.Json does with these
    /// options, while Unity's JsonUtility handles fields only and also takes private fields marked
    /// SerializeField.
    /// </summary>
    public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
    public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class RequireComponent : Attribute
  {
    public readonly Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
  }

  public sealed class Rigidbody : Component { public bool isKinematic; }
  public class Collider : Component { }
  public struct ContactPoint { public Vector3 point; }

  /// <summary>What the host hands to OnCollisionEnter: the other object's transform and the hit.</summary>
  public class Collision
  {
    public Vector3 relativeVelocity;
    public Transform transform;
    public ContactPoint[] contacts;
  }

  public sealed class Camera : Behaviour { }
  public sealed class Sprite : Object { }
  public sealed class AudioClip : Object { }

  public sealed class AudioSource : Behaviour
  {
    public AudioClip clip;
    public bool loop;
    public bool isPlaying { get; private set; }
    /// <summary>
    /// Nothing plays, so isPlaying stays true until Stop, unlike Unity, where it turns false when a
    /// clip that does not loop ends.
    /// </summary>
    public void Play() { isPlaying = true; }
    public void Stop() { isPlaying = false; }
  }

  public class Material : Object
  {
    readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
    public Material() { }
    public Material(Material source) { colors = new Dictionary<string, Color>(source.colors); }
    public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
    public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
    public Color GetColor(string propertyName) { Color value; colors.TryGetValue(propertyName, out value); return value; }
  }

  public class Renderer : Component
  {
    Material[] instances;
    public Material[] sharedMaterials = new Material[0];

    /// <summary>The first read makes this renderer's own copies, so changing them changes no other renderer.</summary>
    public Material[] materials
    {
      get { return instances ?? (instances = sharedMaterials.Select(m => new Material(m)).ToArray()); }
      set { instances = value; }
    }
  }

  public sealed class MeshRenderer : Renderer { }

  public sealed class SpriteRenderer : Renderer
  {
    public Sprite sprite;
    public Color color = Color.white;
  }

  /// <summary>
  /// The engine's loop. RunFrame is one frame: Start for new scripts, FixedUpdate, Update, coroutines,
  /// LateUpdate, then the objects destroyed in the frame go. Messages reach scripts by method name,
  /// private ones too.
  /// </summary>
  public static class Host
  {
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    internal static readonly List<Object> toDestroy = new List<Object>();
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

    /// <summary>The button reads as pressed in the next frame.</summary>
    public static void Press(string buttonName) { Input.pressed.Add(buttonName); }

    public static void RunFrame(float deltaTime)
    {
      Time.frameCount++;
      Time.unscaledDeltaTime = deltaTime;
      Time.deltaTime = deltaTime * Time.timeScale;
      Time.time += Time.deltaTime;
      // Scripts that a Start adds get their own Start in the same frame.
      for (MonoBehaviour[] fresh; (fresh = Running().Where(b => !b.started).ToArray()).Length > 0;)
        foreach (MonoBehaviour behaviour in fresh)
          if (!behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
          {
            behaviour.started = true;
            // The return value is dropped, so a Start written as an IEnumerator never runs its
            // body here, while Unity runs such a Start as a coroutine.
            Send(behaviour, "Start");
          }
      // FixedUpdate runs once per frame here; Unity runs it zero or more times a frame on its own
      // fixed time step.
      Call("FixedUpdate");
      Call("Update");
      foreach (Coroutine coroutine in coroutines.ToArray())
        if (!coroutine.done && coroutine.Ready())
          Guard(coroutine.Step, () => coroutine.done = true);
      coroutines.RemoveAll(coroutine => coroutine.done);
      Call("LateUpdate");
      while (toDestroy.Count > 0)
      {
        Object obj = toDestroy[0];
        toDestroy.RemoveAt(0);
        DestroyNow(obj);
      }
      Input.pressed.Clear();
    }

    /// <summary>Runs frames of the given length until the time has passed.</summary>
    public static void Run(float seconds, float deltaTime = 0.02f)
    {
      for (int frame = (int)Math.Round(seconds / deltaTime); frame > 0; frame--)
        RunFrame(deltaTime);
    }

    /// <summary>Sends a message to every script that runs, as Unity's broadcast does.</summary>
    public static void Broadcast(string methodName, params object[] args)
    {
      foreach (MonoBehaviour behaviour in Running())
        Send(behaviour, methodName, args);
    }

    /// <summary>A new object with the component, kept across scenes, as a package's own manager object is.</summary>
    public static T MakeKept<T>(string name) where T : Component
    {
      GameObject gameObject = new GameObject(name);
      Object.DontDestroyOnLoad(gameObject);
      return gameObject.AddComponent<T>();
    }

    /// <summary>Destroys every object, kept ones too, for a new run.</summary>
    public static void Reset()
    {
      foreach (GameObject gameObject in objects.Where(o => o.transform.parent == null).ToArray())
        DestroyNow(gameObject);
      coroutines.Clear();
      toDestroy.Clear();
      Input.pressed.Clear();
      Time.timeScale = 1f;
      SceneManagement.SceneManager.active = default(SceneManagement.Scene);
    }

    internal static IEnumerable<T> Live<T>()
    {
      return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    static IEnumerable<MonoBehaviour> Running() { return Live<MonoBehaviour>().Where(b => b.enabled && b.awoken); }

    static void Call(string methodName)
    {
      foreach (MonoBehaviour behaviour in Running())
        if (behaviour.started && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
          Send(behaviour, methodName);
    }

    internal static MethodInfo Method(Type type, string name)
    {
      MethodInfo method;
      if (!methods.TryGetValue((type, name), out method))
      {
        for (Type t = type; method == null && t != null; t = t.BaseType)
          method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name);
        methods[(type, name)] = method;
      }
      return method;
    }

    internal static void Send(Behaviour behaviour, string methodName, params object[] args)
    {
      MethodInfo method = Method(behaviour.GetType(), methodName);
      if (method != null)
        Guard(() => method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : args), null);
    }

    /// <summary>As in Unity, a script's exception is logged and the frame goes on.</summary>
    static void Guard(Action action, Action onError)
    {
      try { action(); }
      catch (Exception e)
      {
        Console.Error.WriteLine((e is TargetInvocationException ? e.InnerException : e).ToString());
        if (onError != null)
          onError();
      }
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
    {
      Coroutine coroutine = new Coroutine { owner = owner, methodName = methodName };
      coroutine.routines.Push(routine);
      coroutines.Add(coroutine);
      coroutine.Step();
      return coroutine;
    }

    internal static void Wake(Behaviour behaviour)
    {
      if (!behaviour.awoken)
      {
        behaviour.awoken = true;
        Send(behaviour, "Awake");
      }
      if (behaviour.enabled)
        Send(behaviour, "OnEnable");
    }

    internal static void Activated(GameObject gameObject, bool active)
    {
      foreach (Behaviour behaviour in gameObject.components.OfType<Behaviour>().ToArray())
        if (active)
          Wake(behaviour);
        else
          Sleep(behaviour);
    }

    static void Sleep(Behaviour behaviour)
    {
      if (behaviour.awoken && behaviour.enabled)
        Send(behaviour, "OnDisable");
      foreach (Coroutine coroutine in coroutines)
        if (coroutine.owner == behaviour)
          coroutine.done = true;
    }

    static void DestroyNow(Object obj)
    {
      if (obj.destroyed)
        return;
      if (obj is GameObject gameObject)
      {
        Transform[] all = gameObject.transform.Walk().ToArray();
        foreach (Transform t in all.Where(t => t.gameObject.activeInHierarchy).ToArray())
          Activated(t.gameObject, false);
        if (gameObject.transform.parent)
          gameObject.transform.parent.children.Remove(gameObject.transform);
        foreach (Transform t in all)
        {
          foreach (Behaviour behaviour in t.gameObject.components.OfType<Behaviour>().Where(b => b.awoken))
            Send(behaviour, "OnDestroy");
          objects.Remove(t.gameObject);
          t.gameObject.destroyed = true;
          t.gameObject.components.ForEach(c => c.destroyed = true);
        }
      }
      else
      {
        Component component = (Component)obj;
        if (component is Behaviour behaviour)
        {
          if (component.gameObject.activeInHierarchy)
            Sleep(behaviour);
          if (behaviour.awoken)
            Send(behaviour, "OnDestroy");
        }
        component.gameObject.components.Remove(component);
        component.destroyed = true;
      }
    }
  }
}

namespace UnityEngine.SceneManagement
{
  public struct Scene
  {
    public string name { get; internal set; }
  }

  public static class SceneManager
  {
    internal static Scene active;
    public static Scene GetActiveScene() { return active; }

    /// <summary>Destroys every object not kept with DontDestroyOnLoad and makes the scene active.</summary>
    public static void LoadScene(string sceneName)
    {
      // The old objects go at the end of the frame, but the scene becomes active at once and no
      // objects are loaded; Unity completes the load in the next frame with the scene's objects.
      foreach (GameObject gameObject in Host.objects.Where(o => o.transform.parent == null && !o.kept).ToArray())
        Object.Destroy(gameObject);
      active = new Scene { name = sceneName };
    }
  }
}

namespace UnityEngine.Events
{
  public delegate void UnityAction();

  public class UnityEvent
  {
    readonly List<UnityAction> listeners = new List<UnityAction>();
    public void AddListener(UnityAction call) { listeners.Add(call); }
    public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
  }
}

namespace UnityEngine.EventSystems
{
  public interface IEventSystemHandler { }
  public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
  public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
  public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
  public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
  public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

  public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
  public class PointerEventData : BaseEventData { public PointerEventData(EventSystem eventSystem) : base(eventSystem) { } }
  public class AxisEventData : BaseEventData { public AxisEventData(EventSystem eventSystem) : base(eventSystem) { } }

  public class EventSystem : MonoBehaviour
  {
    public static EventSystem current { get; set; }
    public GameObject firstSelectedGameObject { get; set; }
    public GameObject currentSelectedGameObject { get; private set; }

    void OnEnable() { current = this; }

    /// <summary>The old selection's handlers get OnDeselect, the new one's OnSelect.</summary>
    public void SetSelectedGameObject(GameObject selected)
    {
      if (selected == currentSelectedGameObject)
        return;
      BaseEventData eventData = new BaseEventData(this);
      if (currentSelectedGameObject)
        foreach (IDeselectHandler handler in currentSelectedGameObject.GetComponents<IDeselectHandler>())
          handler.OnDeselect(eventData);
      currentSelectedGameObject = selected;
      if (selected)
        foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>())
          handler.OnSelect(eventData);
    }
  }
}

namespace UnityEngine.UI
{
  public class Graphic : MonoBehaviour { public Color color = Color.white; }
  public class Image : Graphic { public Sprite sprite; }
  public class Selectable : MonoBehaviour { }
  /// <summary>
  /// No handler calls onClick, so a click or submit has to invoke it directly; Unity's Button
  /// invokes it on a pointer click and on submit.
  /// </summary>
  public class Button : Selectable { public Events.UnityEvent onClick = new Events.UnityEvent(); }
}
