// The start: a player that does the engine's part for the two scripts, and no more. It builds the
// scene they look up (what the saved scene would hold), feeds one mouse frame a line of standard
// input, calls Start and Update, and writes what the picture shows to PNG.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BigGustave;
using UnityEngine;

public static class Player {
  public const int ScreenWidth = 1020;
  public const int ScreenHeight = 760;

  private static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

  public static int Main (string[] args) {
    bool edit = args.Length > 0 && args[0] == "--edit";
    string[] files = args.Skip(edit ? 1 : 0).ToArray();
    if (files.Length == 0) {
      Console.Error.WriteLine("usage: dotnet run -- [--edit] ART.png [ART.png ...] < FRAMES");
      return 2;
    }
    CPKPicture picture = BuildScene(files.Select(LoadPng).ToArray(), edit);

    string line;
    while ((line = Console.In.ReadLine()) != null) {
      string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      if (f.Length == 3) {
        Step(float.Parse(f[0], CultureInfo.InvariantCulture), float.Parse(f[1], CultureInfo.InvariantCulture), f[2] == "1");
      }
    }

    SavePng(edit ? (Texture2D)picture.transform.Find("Back").GetComponent<Renderer>().sharedMaterial.mainTexture : picture.texture, "picture.png");
    Texture cube = GameObject.Find("Cube").GetComponent<Renderer>().sharedMaterial.mainTexture;
    if (cube != null) {
      SavePng((Texture2D)cube, "cube.png");
    }
    Send("OnDestroy");
    return 0;
  }

  /// <summary>
  /// Builds the scene afresh: camera, "Application" with CApplication, the picture with its layers
  /// and the menu's cubes. textures[0] is also the picture open at start.
  /// </summary>
  public static CPKPicture BuildScene (Texture2D[] textures, bool edit) {
    GameObject.scene.Clear();
    started.Clear();
    Application.isPlaying = !edit;
    Application.platform = RuntimePlatform.LinuxPlayer;
    Cursor.visible = true;
    Input.button = false;

    Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
    Camera.main.orthographicSize = 5.7F;
    Camera.main.pixelWidth = ScreenWidth;
    Camera.main.pixelHeight = ScreenHeight;
    Camera.main.transform.position = new Vector3(0F, 0F, -10F);

    CApplication app = new GameObject("Application").AddComponent<CApplication>();
    CPKPicture picture = new GameObject("Colouring Picture").AddComponent<CPKPicture>();
    picture.picture = textures[0];
    picture.transform.position = new Vector3(0.3F, 0F, 0F);
    picture.transform.localScale = new Vector3(9F, 9F * textures[0].height / textures[0].width, 1F);
    Layer(picture, "Back", 0.002F);
    Layer(picture, "Lines", 0F).GetComponent<Renderer>().sharedMaterial.mainTexture = edit ? null : textures[0];
    Layer(picture, "Border", 0.003F);

    app.textures = textures;
    app.colors = new Color[] {
      new Color(1F, 0F, 0F), new Color(1F, 0.5F, 0F), new Color(1F, 1F, 0F), new Color(0F, 0.8F, 0F),
      new Color(0F, 0.8F, 1F), new Color(0F, 0F, 1F), new Color(0.6F, 0F, 0.8F), Color.white
    };
    app.draw_normal = new Texture2D(1, 1);
    app.draw_over = new Texture2D(1, 1);
    app.fill_normal = new Texture2D(1, 1);
    app.fill_over = new Texture2D(1, 1);
    app.brush_normal = new Texture2D(1, 1);
    app.brush_selected = new Texture2D(1, 1);
    app.solidMaterial = new Material();
    app.borderMaterial = new Material();
    app.picture = picture;

    MenuItem("Pointer", 0F, 0F, 0.2F).transform.position = new Vector3(0F, 0F, -0.1F);
    for (int i = 0; i < 8; ++i) {
      MenuItem("Color-" + (i + 1), 5.55F + 0.9F * (i / 4), 4.5F - 0.9F * (i % 4), 0.7F);
    }
    for (int i = 0; i < 4; ++i) {
      MenuItem("Brush-" + (i + 1), 5.55F, 0.6F - 0.9F * i, 0.7F);
    }
    MenuItem("Draw", 6.45F, 0.6F, 0.7F);
    MenuItem("Fill", 6.45F, -0.3F, 0.7F);
    MenuItem("Cube", 6F, -3.6F, 1.2F);
    return picture;
  }

  private static GameObject Layer (CPKPicture picture, string name, float z) {
    GameObject layer = GameObject.CreatePrimitive(PrimitiveType.Cube);
    layer.name = name;
    layer.transform.parent = picture.transform;
    layer.transform.localPosition = new Vector3(0F, 0F, z);
    return layer;
  }

  private static GameObject MenuItem (string name, float x, float y, float size) {
    GameObject item = GameObject.CreatePrimitive(PrimitiveType.Cube);
    item.name = name;
    item.transform.position = new Vector3(x, y, 0F);
    item.transform.localScale = new Vector3(size, size, size);
    return item;
  }

  /// <summary>
  /// One frame: the mouse at (x, y) screen pixels from the bottom-left, the left button held or
  /// not, 1/30 s gone; Start on each behaviour not yet started, then Update on each.
  /// </summary>
  public static void Step (float x, float y, bool button) {
    Input.mousePosition = new Vector3(x, y, 0F);
    Input.previousButton = Input.button;
    Input.button = button;
    Time.deltaTime = 1F / 30F;
    foreach (MonoBehaviour b in Behaviours()) {
      if (started.Add(b)) Call(b, "Start");
    }
    Send("Update");
  }

  /// <summary>Calls the named message on each behaviour that runs, as the engine does.</summary>
  public static void Send (string message) {
    foreach (MonoBehaviour b in Behaviours()) {
      Call(b, message);
    }
  }

  // The behaviours of active objects; in edit mode only those marked ExecuteInEditMode.
  private static List<MonoBehaviour> Behaviours () {
    return GameObject.scene.Where(o => o.active).SelectMany(o => o.components).OfType<MonoBehaviour>()
      .Where(b => Application.isPlaying || b.GetType().IsDefined(typeof(ExecuteInEditMode), false)).ToList();
  }

  private static void Call (MonoBehaviour b, string message) {
    MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
    if (m != null) {
      m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
  }

  // PNG rows run from the top, texture rows from the bottom.
  public static Texture2D LoadPng (string path) {
    Png png = Png.Open(path);
    Color32[] pixels = new Color32[png.Width * png.Height];
    for (int y = 0; y < png.Height; ++y) {
      for (int x = 0; x < png.Width; ++x) {
        Pixel p = png.GetPixel(x, png.Height - 1 - y);
        pixels[y * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
      }
    }
    Texture2D texture = new Texture2D(png.Width, png.Height);
    texture.name = Path.GetFileName(path);
    texture.SetPixels32(pixels);
    return texture;
  }

  public static void SavePng (Texture2D texture, string path) {
    PngBuilder png = PngBuilder.Create(texture.width, texture.height, true);
    Color32[] pixels = texture.GetPixels32();
    for (int y = 0; y < texture.height; ++y) {
      for (int x = 0; x < texture.width; ++x) {
        Color32 c = pixels[y * texture.width + x];
        png.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, texture.height - 1 - y);
      }
    }
    File.WriteAllBytes(path, png.Save());
  }
}
