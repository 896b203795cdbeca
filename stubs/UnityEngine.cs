// Stand-in for the Unity engine (UnityEngine): only the members that src/ and the player call, each
// doing the work the scripts rely on. Nothing is drawn: textures keep their pixels, rows from the
// bottom, and the player writes them out as PNG.
using System;
using System.Collections.Generic;

namespace UnityEngine {

  public class Object {
    internal bool destroyed;

    public virtual string name { get; set; }

    public static T Instantiate<T>(T original) where T : Object {
      return (T)original.Copy();
    }

    /// <summary>
    /// This only sets the flag; a destroyed GameObject stays in the scene list, and GameObject.Find
    /// can still return it. Unity removes a destroyed object from the scene.
    /// </summary>
    public static void DestroyImmediate(Object obj) {
      obj.destroyed = true;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so an instantiated Texture2D shares its pixel array with the
    /// original, and SetPixels32 on either one changes both. Unity's Instantiate copies the texture
    /// data.
    /// </summary>
    internal virtual Object Copy() {
      return (Object)MemberwiseClone();
    }

    // As in the engine, a destroyed object compares equal to null.
    public static bool operator ==(Object x, Object y) {
      bool xNull = (object)x == null || x.destroyed;
      bool yNull = (object)y == null || y.destroyed;
      return (xNull || yNull) ? (xNull && yNull) : ReferenceEquals(x, y);
    }

    public static bool operator !=(Object x, Object y) {
      return !(x == y);
    }

    public override bool Equals(object other) {
      return ReferenceEquals(this, other);
    }

    public override int GetHashCode() {
      return base.GetHashCode();
    }
  }

  public class GameObject : Object {
    // Every object made, in order: the scene that Find searches and the player steps.
    internal static List<GameObject> scene = new List<GameObject>();
    internal List<Component> components = new List<Component>();

    public bool active = true;

    public Transform transform { get; private set; }

    public GameObject gameObject {
      get { return this; }
    }

    public GameObject () : this("New Game Object") {
    }

    public GameObject (string name) {
      this.name = name;
      transform = AddComponent<Transform>();
      scene.Add(this);
    }

    public static GameObject Find (string name) {
      return scene.Find(o => o.active && o.name == name);
    }

    public static GameObject CreatePrimitive (PrimitiveType type) {
      GameObject o = new GameObject(type.ToString());
      // The mesh is empty here. Unity's primitive cube comes with its vertices, triangles and UVs.
      o.AddComponent<MeshFilter>().mesh = new Mesh();
      o.AddComponent<BoxCollider>();
      o.AddComponent<Renderer>().sharedMaterial = new Material();
      return o;
    }

    public T GetComponent<T> () where T : Component {
      return components.Find(c => c is T) as T;
    }

    public T AddComponent<T> () where T : Component, new() {
      // No Awake or OnEnable is called here, unlike Unity's AddComponent on a MonoBehaviour. The
      // player only sends Start, Update and OnDestroy.
      T component = new T();
      component.gameObject = this;
      components.Add(component);
      return component;
    }

    // Instantiate: a new object under the same parent, with copies of the components and the same
    // local position, rotation and scale.
    internal override Object Copy () {
      GameObject copy = new GameObject(name + "(Clone)");
      copy.active = active;
      foreach (Component c in components) {
        if (c is Transform) continue;
        Component k = (Component)c.Copy();
        k.gameObject = copy;
        copy.components.Add(k);
      }
      // The clone keeps the original's parent, and the original's children are not copied. Unity's
      // one-argument Instantiate puts the clone at the root and copies the whole hierarchy.
      copy.transform.parent = transform.parent;
      copy.transform.localPosition = transform.localPosition;
      copy.transform.localRotation = transform.localRotation;
      copy.transform.localScale = transform.localScale;
      return copy;
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }

    public Transform transform {
      get { return gameObject.transform; }
    }

    public override string name {
      get { return gameObject.name; }
      set { gameObject.name = value; }
    }

    public T GetComponent<T> () where T : Component {
      return gameObject.GetComponent<T>();
    }
  }

  public class MonoBehaviour : Component {
  }

  // Positions and scales compose down the parents; rotation is kept but not composed, as no parent
  // in the scene turns.
  public class Transform : Component {
    private Transform _parent;
    private List<Transform> children = new List<Transform>();

    public Vector3 localPosition;
    public Vector3 localScale = new Vector3(1F, 1F, 1F);
    public Quaternion localRotation;

    public Transform parent {
      get { return _parent; }
      // Setting a parent keeps localPosition, so the world position moves with the new parent.
      // Unity keeps the world position and recomputes the local one.
      set {
        if (_parent != null) _parent.children.Remove(this);
        _parent = value;
        if (value != null) value.children.Add(this);
      }
    }

    public Vector3 lossyScale {
      get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
    }

    public Vector3 position {
      get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
      set {
        if (parent == null) {
          localPosition = value;
        }
        else {
          Vector3 d = value - parent.position, s = parent.lossyScale;
          localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }
      }
    }

    public Quaternion rotation {
      get { return localRotation; }
      set { localRotation = value; }
    }

    public Transform Find (string name) {
      return children.Find(c => c.name == name);
    }

    public Transform FindChild (string name) {
      return Find(name);
    }
  }

  public class Texture : Object {
    public int width { get; protected set; }
    public int height { get; protected set; }
  }

  public class Texture2D : Texture {
    private Color32[] pixels;

    public Texture2D (int width, int height) {
      this.width = width;
      this.height = height;
      pixels = new Color32[width * height];
    }

    public Color[] GetPixels () {
      return Array.ConvertAll(pixels, p => (Color)p);
    }

    public Color32[] GetPixels32 () {
      return (Color32[])pixels.Clone();
    }

    public void SetPixels (Color[] colors) {
      SetPixels32(Array.ConvertAll(colors, c => (Color32)c));
    }

    public void SetPixels32 (Color32[] colors) {
      if (colors.Length != pixels.Length) {
        throw new ArgumentException("SetPixels32 needs " + pixels.Length + " pixels, not " + colors.Length);
      }
      colors.CopyTo(pixels, 0);
    }

    // The engine uploads the pixels to the graphics card here; this stand-in draws nothing.
    public void Apply () {
    }
  }

  public class Material : Object {
    internal Renderer owner;
    public Texture mainTexture;
    public Color color = Color.white;

    public Material () {
    }

    public Material (Material source) {
      name = source.name;
      mainTexture = source.mainTexture;
      color = source.color;
    }
  }

  public class Renderer : Component {
    public Material sharedMaterial { get; set; }

    // The first use after a material is set gives this renderer its own copy of it.
    public Material material {
      get {
        if (sharedMaterial != null && sharedMaterial.owner != this) {
          sharedMaterial = new Material(sharedMaterial);
          sharedMaterial.owner = this;
        }
        return sharedMaterial;
      }
      set { sharedMaterial = value; }
    }
  }

  public class Mesh : Object {
    public Vector3[] vertices;
    public int[] triangles;
    public Vector2[] uv;

    // Bounds and normals are only read by a renderer, and nothing is drawn here.
    public void RecalculateBounds () {
    }

    public void RecalculateNormals () {
    }
  }

  public class MeshFilter : Component {
    public Mesh mesh;
  }

  public class Collider : Component {
    // Hits the object's box, its world position +/- half its world scale, and gives the entry point.
    public bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance) {
      hitInfo = new RaycastHit();
      Vector3 centre = transform.position, half = transform.lossyScale / 2F;
      float near = 0F, far = maxDistance;
      for (int axis = 0; axis < 3; ++axis) {
        float o = ray.origin[axis], d = ray.direction[axis];
        float lo = centre[axis] - Math.Abs(half[axis]), hi = centre[axis] + Math.Abs(half[axis]);
        if (d == 0F) {
          if (o < lo || o > hi) return false;
          continue;
        }
        float t1 = (lo - o) / d, t2 = (hi - o) / d;
        near = Math.Max(near, Math.Min(t1, t2));
        far = Math.Min(far, Math.Max(t1, t2));
      }
      if (near > far) return false;
      hitInfo.point = ray.origin + ray.direction * near;
      return true;
    }
  }

  public class BoxCollider : Collider {
  }

  // An orthographic camera looking along +z.
  public class Camera : Component {
    public static Camera main;
    public float orthographicSize = 5F;
    public int pixelWidth = 1;
    public int pixelHeight = 1;

    public Vector3 ScreenToViewportPoint (Vector3 position) {
      return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
    }

    public Ray ScreenPointToRay (Vector3 position) {
      Vector3 vp = ScreenToViewportPoint(position);
      float h = 2F * orthographicSize, w = h * pixelWidth / pixelHeight;
      return new Ray(transform.position + new Vector3((vp.x - 0.5F) * w, (vp.y - 0.5F) * h, 0F), new Vector3(0F, 0F, 1F));
    }
  }

  public struct Ray {
    public Vector3 origin;
    public Vector3 direction;

    public Ray (Vector3 origin, Vector3 direction) {
      this.origin = origin;
      this.direction = direction;
    }
  }

  public struct RaycastHit {
    public Vector3 point;
  }

  // Mouse state, set by the player once a frame.
  public static class Input {
    public static Vector3 mousePosition;
    internal static bool button;
    internal static bool previousButton;

    /// <summary>
    /// Only button 0 is modelled, so buttons 1 and 2 always read as up. Unity reports each mouse
    /// button.
    /// </summary>
    public static bool GetMouseButton (int b) {
      return b == 0 && button;
    }

    public static bool GetMouseButtonDown (int b) {
      return b == 0 && button && !previousButton;
    }

    public static bool GetMouseButtonUp (int b) {
      return b == 0 && !button && previousButton;
    }
  }

  public static class Time {
    public static float deltaTime;
  }

  public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

  public static class Application {
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    public static bool isPlaying = true;
  }

  public static class Cursor {
    public static bool visible = true;
  }

  public static class Debug {
    public static void LogError (object message) {
      Console.Error.WriteLine(message);
    }
  }

  public enum PrimitiveType { Cube }

  [AttributeUsage(AttributeTargets.Class)]
  public class ExecuteInEditMode : Attribute {
  }

  [AttributeUsage(AttributeTargets.Field)]
  public class HideInInspector : Attribute {
  }

  public static class Mathf {
    public const float Infinity = float.PositiveInfinity;

    public static float Sqrt (float f) {
      return (float)Math.Sqrt(f);
    }

    public static float Abs (float f) {
      return Math.Abs(f);
    }

    public static int Min (int a, int b) {
      return Math.Min(a, b);
    }
  }

  public struct Vector2 {
    public float x;
    public float y;
    public static readonly Vector2 zero = new Vector2(0F, 0F);

    public Vector2 (float x, float y) {
      this.x = x;
      this.y = y;
    }

    public static Vector2 operator + (Vector2 a, Vector2 b) {
      return new Vector2(a.x + b.x, a.y + b.y);
    }

    public static implicit operator Vector2 (Vector3 v) {
      return new Vector2(v.x, v.y);
    }
  }

  public struct Vector3 {
    public float x;
    public float y;
    public float z;

    public Vector3 (float x, float y, float z) {
      this.x = x;
      this.y = y;
      this.z = z;
    }

    public float this[int index] {
      // Any index other than 0 or 1 gives z here. Unity throws for an index outside 0 to 2.
      get { return index == 0 ? x : index == 1 ? y : z; }
    }

    public static Vector3 Scale (Vector3 a, Vector3 b) {
      return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public static Vector3 operator + (Vector3 a, Vector3 b) {
      return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static Vector3 operator - (Vector3 a, Vector3 b) {
      return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public static Vector3 operator * (Vector3 a, float f) {
      return new Vector3(a.x * f, a.y * f, a.z * f);
    }

    public static Vector3 operator / (Vector3 a, float f) {
      return new Vector3(a.x / f, a.y / f, a.z / f);
    }
  }

  // Kept as its Euler angles, in degrees: nothing here turns a vector by it.
  public struct Quaternion {
    public Vector3 eulerAngles;

    public static Quaternion Euler (float x, float y, float z) {
      return Euler(new Vector3(x, y, z));
    }

    public static Quaternion Euler (Vector3 euler) {
      return new Quaternion { eulerAngles = euler };
    }
  }

  public struct Color : IEquatable<Color> {
    public float r;
    public float g;
    public float b;
    public float a;

    public static Color white { get { return new Color(1F, 1F, 1F, 1F); } }
    public static Color green { get { return new Color(0F, 1F, 0F, 1F); } }
    public static Color gray { get { return new Color(0.5F, 0.5F, 0.5F, 1F); } }
    public static Color clear { get { return new Color(0F, 0F, 0F, 0F); } }

    public Color (float r, float g, float b, float a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public Color (float r, float g, float b) : this(r, g, b, 1F) {
    }

    public bool Equals (Color other) {
      return r == other.r && g == other.g && b == other.b && a == other.a;
    }

    public override bool Equals (object other) {
      return other is Color c && Equals(c);
    }

    public override int GetHashCode () {
      return HashCode.Combine(r, g, b, a);
    }

    /// <summary>
    /// Components are compared exactly here. Unity's Color == treats colours within a small
    /// tolerance as equal.
    /// </summary>
    public static bool operator == (Color x, Color y) {
      return x.Equals(y);
    }

    public static bool operator != (Color x, Color y) {
      return !x.Equals(y);
    }

    public static implicit operator Color32 (Color c) {
      return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
    }

    private static byte ToByte (float f) {
      return (byte)Math.Round(Math.Clamp(f, 0F, 1F) * 255F);
    }
  }

  public struct Color32 : IEquatable<Color32> {
    public byte r;
    public byte g;
    public byte b;
    public byte a;

    public Color32 (byte r, byte g, byte b, byte a) {
      this.r = r;
      this.g = g;
      this.b = b;
      this.a = a;
    }

    public bool Equals (Color32 other) {
      return r == other.r && g == other.g && b == other.b && a == other.a;
    }

    public override bool Equals (object other) {
      return other is Color32 c && Equals(c);
    }

    public override int GetHashCode () {
      return HashCode.Combine(r, g, b, a);
    }

    public static implicit operator Color (Color32 c) {
      return new Color(c.r / 255F, c.g / 255F, c.b / 255F, c.a / 255F);
    }
  }
}
