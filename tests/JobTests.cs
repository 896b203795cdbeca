/*
 * Drives the colouring scripts through the player's own scene and frame loop, then checks what
 * they leave in the scene objects, the layer materials and the pixels. Every test rebuilds the
 * scene with Player.BuildScene, either through Start, which also runs one idle frame so each
 * behaviour's Start has run, or directly (the editor test) or through Player.Main (the PNG test).
 * Mouse input always goes through Player.Step: a click is a pressed frame followed by a released
 * one, aimed at world points converted to screen pixels by ScreenOf. Results are read as Color32
 * values, rows from the bottom, from picture.texture, layer textures or the saved PNG.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job of ../shared/JOBS.md, then the rules they rest on, all through the player's scene
// and frame step.
public class JobTests {
  static readonly Color32 Black = new Color32(0, 0, 0, 255);
  static readonly Color32 White = new Color32(255, 255, 255, 255);
  /// <summary>
  /// The four child layers the tests expect the picture to hold while playing; the thumbnail test
  /// checks that all of them go inactive and then come back.
  /// </summary>
  static readonly string[] Layers = { "Fill Layer 1", "Fill Layer 2", "Draw Layer", "Lines" };

  /// <summary>
  /// Set by Start. The editor test assigns picture itself and leaves app unset.
  /// </summary>
  CPKPicture picture;
  CApplication app;

  // Line art: transparent, with an opaque line down the middle (x = w/2 - 1 and w/2).
  static Texture2D Art (int w, int h, Color32 line) {
    // A new stub texture starts as all zero bytes, so everything but the line is transparent
    // black.
    Texture2D art = new Texture2D(w, h);
    Color32[] pixels = art.GetPixels32();
    for (int y = 0; y < h; ++y) {
      pixels[y * w + w / 2 - 1] = line;
      pixels[y * w + w / 2] = line;
    }
    art.SetPixels32(pixels);
    return art;
  }

  void Start (params Texture2D[] textures) {
    // With no textures given, the scene gets one 60 by 60 picture with black lines at x = 29 and
    // 30.
    picture = Player.BuildScene(textures.Length > 0 ? textures : new[] { Art(60, 60, Black) }, false);
    app = GameObject.Find("Application").GetComponent<CApplication>();
    // This first frame is what runs every behaviour's Start, so the menu and picture are set up
    // before any test input.
    Idle(1);
  }

  // The bottom-left corner of the screen, where nothing is.
  static void Idle (int frames) {
    for (int i = 0; i < frames; ++i) Player.Step(1F, 1F, false);
  }

  static Vector3 ScreenOf (Vector3 world) {
    // The camera shows 2 × 5.7 = 11.4 world units over 760 pixels, which is 0.015 units a pixel,
    // and 1020 × 0.015 = 15.3 units across, half of it 7.65. With the camera at x = y = 0, world
    // (0, 0) maps to screen (510, 380).
    return new Vector3((world.x + 7.65F) / 0.015F, (world.y + 5.7F) / 0.015F, 0F);
  }

  static void Click (Vector3 screen) {
    // The pressed frame makes GetMouseButtonDown true and the released frame makes
    // GetMouseButtonUp true, so each click is exactly one down and one up.
    Player.Step(screen.x, screen.y, true);
    Player.Step(screen.x, screen.y, false);
  }

  static void Click (string name) {
    Click(ScreenOf(GameObject.Find(name).transform.position));
  }

  // The screen point over a pixel of the open picture.
  Vector3 Texel (float x, float y) {
    Transform t = picture.transform;
    Texture2D p = picture.picture;
    // The picture's lower-left corner is position minus half its scale, and a texel's centre lies
    // (x + 0.5) texel widths in. For the default 60-pixel art at x 0.3 and scale 9, texel x 10
    // gives 0.3 − 4.5 + 10.5 × 0.15 = −2.625, which is screen x 335.
    return ScreenOf(t.position - t.localScale / 2F + new Vector3((x + 0.5F) * t.localScale.x / p.width, (y + 0.5F) * t.localScale.y / p.height, 0F));
  }

  static Color32 At (Texture t, int x, int y) {
    // Rows are stored from the bottom, so (x, y) is at index y × width + x.
    return ((Texture2D)t).GetPixels32()[y * t.width + x];
  }

  Color32 Pixel (int x, int y) {
    return At(picture.texture, x, y);
  }

  static Material MaterialOf (string name) {
    return GameObject.Find(name).GetComponent<Renderer>().sharedMaterial;
  }

  Material LayerMaterial (string name) {
    return picture.transform.Find(name).GetComponent<Renderer>().sharedMaterial;
  }

  [Fact]
  public void StartSetsUpTheMenuAndPicture () {
    Start(Art(60, 60, Black), Art(60, 90, Black));
    for (int i = 1; i <= 8; ++i) Assert.Equal(app.colors[i - 1], MaterialOf("Color-" + i).color);
    Transform first = GameObject.Find("Picture-1").transform, second = GameObject.Find("Picture-2").transform;
    // The expected thumbnail layout: the first at y 2.3 with height 1.85, the second centred 1.85
    // + 0.3 lower at 0.15, and 90/60 = 1.5 times as tall because its art is.
    Assert.Equal(2.3F, first.position.y, 4);
    Assert.Equal(1.85F, first.localScale.y, 4);
    Assert.Equal(2.3F - 1.85F - 0.3F, second.position.y, 4);
    Assert.Equal(1.85F * 1.5F, second.localScale.y, 4);
    Assert.Null(GameObject.Find("Picture-3"));
    for (int i = 1; i <= 4; ++i) Assert.Equal(app.colors[0], MaterialOf("Brush-" + i).color);
    Assert.Equal(app.colors[0], picture.brushColor);
    Assert.Same(app.brush_selected, MaterialOf("Brush-3").mainTexture);
    Assert.Equal(22, picture.brushSize);
    Assert.Equal(CPKPicture.CPKColouringType.DRAW, picture.type);
    Assert.Same(app.draw_over, MaterialOf("Draw").mainTexture);
    Assert.Same(app.fill_normal, MaterialOf("Fill").mainTexture);
    Assert.False(Cursor.visible);
    Assert.NotNull(GameObject.Find("Pointer"));

    Player.BuildScene(new[] { Art(60, 60, Black) }, false);
    // BuildScene resets the platform to LinuxPlayer, so Android has to be set after it and before
    // the frame that runs Start.
    Application.platform = RuntimePlatform.Android;
    Idle(1);
    Assert.Null(GameObject.Find("Pointer"));
  }

  [Fact]
  public void ASwatchSetsTheBrushColourAndOnePastThePaletteGivesGray () {
    Start();
    Click("Color-4");
    Assert.Equal(app.colors[3], picture.brushColor);
    Assert.Equal(app.colors[3], MaterialOf("Brush-2").color);
    // Cutting the palette to four entries makes swatch 6 point past its end, where gray is
    // expected.
    app.colors = app.colors.Take(4).ToArray();
    Click("Color-6");
    Assert.Equal(Color.gray, picture.brushColor);
    Assert.Equal(Color.gray, MaterialOf("Brush-1").color);
  }

  [Fact]
  public void ABrushSetsItsSizeAndAloneIsMarked () {
    Start();
    // The sizes for Brush-1 to Brush-4 in order. The default 22 from the first test is Brush-3's
    // size, the one marked there.
    int[] sizes = { 8, 14, 22, 36 };
    for (int i = 1; i <= 4; ++i) {
      Click("Brush-" + i);
      Assert.Equal(sizes[i - 1], picture.brushSize);
      for (int k = 1; k <= 4; ++k) Assert.Same(k == i ? app.brush_selected : app.brush_normal, MaterialOf("Brush-" + k).mainTexture);
    }
  }

  [Fact]
  public void DrawAndFillSwitchTheColouringType () {
    Start();
    Click("Fill");
    Assert.Equal(CPKPicture.CPKColouringType.FILL, picture.type);
    Assert.Same(app.fill_over, MaterialOf("Fill").mainTexture);
    Assert.Same(app.draw_normal, MaterialOf("Draw").mainTexture);
    Click("Draw");
    Assert.Equal(CPKPicture.CPKColouringType.DRAW, picture.type);
    Assert.Same(app.draw_over, MaterialOf("Draw").mainTexture);
    Assert.Same(app.fill_normal, MaterialOf("Fill").mainTexture);
  }

  [Fact]
  public void AThumbnailOpensItsPictureAfterAnAdvertAndTheOpenOneIsCleared () {
    Texture2D second = Art(40, 80, Black);
    Start(Art(60, 60, Black), second);
    TextWriter console = Console.Out;
    StringWriter output = new StringWriter();
    // Console output is process-wide, so it is captured here to read the advert lines and restored
    // in the finally block.
    Console.SetOut(output);
    try {
      Vector3 thumbnail = ScreenOf(GameObject.Find("Picture-2").transform.position);
      // Only a pressed frame: the layers are expected to be hidden on that frame and back two idle
      // frames later.
      Player.Step(thumbnail.x, thumbnail.y, true);
      Assert.All(Layers, l => Assert.False(picture.transform.Find(l).gameObject.active));
      Idle(2);
      Assert.All(Layers, l => Assert.True(picture.transform.Find(l).gameObject.active));
      Assert.Same(second, picture.picture);
      Assert.Equal(9F, picture.transform.localScale.x);
      // The width stays 9 and the height follows the art, 9 × 80 / 40 = 18.
      Assert.Equal(18F, picture.transform.localScale.y);
      Assert.Equal(80, picture.texture.height);
      Assert.Contains("interstitial advert shown", output.ToString());

      Click(Texel(10, 40));
      Assert.Equal((Color32)app.colors[0], Pixel(10, 40));
      // Opening the same thumbnail again is expected to clear the painting, so texel (10, 40) goes
      // back to white.
      Click(thumbnail);
      Idle(2);
      Assert.Equal(White, Pixel(10, 40));
      // Exactly one line mentions an advert being shown across both openings.
      Assert.Single(output.ToString().Split('\n'), l => l.Contains("shown"));
    }
    finally {
      Console.SetOut(console);
    }
  }

  [Fact]
  public void ThePlayerWritesAStrokeUprightToPictureDotPng () {
    // Main writes picture.png to the current directory, so it runs in a fresh temporary directory,
    // and the working directory and standard input are restored afterwards.
    string dir = Directory.CreateTempSubdirectory().FullName, cwd = Directory.GetCurrentDirectory();
    TextReader stdin = Console.In;
    Player.SavePng(Art(100, 100, Black), Path.Combine(dir, "art.png"));
    // The picture spans screen x 230..830 and y 80..680, 6 screen pixels a texel.
    Console.SetIn(new StringReader("500 400 0\n290 200 1\n350 200 1\n350 200 0\n"));
    Directory.SetCurrentDirectory(dir);
    try {
      // The frames move the mouse, press at screen (290, 200), drag to (350, 200) and release.
      // (290 − 230) / 6 = 10 and (200 − 80) / 6 = 20, so the stroke runs from texel (10, 20) to
      // (20, 20).
      Assert.Equal(0, Player.Main(new[] { "art.png" }));
    }
    finally {
      Directory.SetCurrentDirectory(cwd);
      Console.SetIn(stdin);
    }
    Texture2D result = Player.LoadPng(Path.Combine(dir, "picture.png"));
    Color32 red = new Color32(255, 0, 0, 255);
    // Saving writes rows top first and LoadPng reverses them again, so matching texture
    // coordinates here show that the picture came out upright.
    Assert.Equal(red, At(result, 10, 20));
    Assert.Equal(red, At(result, 20, 20));
    Assert.Equal(red, At(result, 15, 30));
    Assert.Equal(White, At(result, 15, 32));
    Assert.Equal(White, At(result, 15, 79));
    Assert.Equal(Black, At(result, 49, 79));
    // No Cube click happens, so the cube has no texture and Main writes no cube.png.
    Assert.False(File.Exists(Path.Combine(dir, "cube.png")));
  }

  [Fact]
  public void StrokesJoinFramesEndOnReleaseAndTheBackgroundColourErases () {
    Start(Art(100, 100, Black));
    Click("Fill");
    Click("Color-4");
    Click(Texel(20, 50));
    Idle(20);
    Click("Draw");
    Click("Color-1");
    // Two pressed frames in a row: the stroke is expected to join texel (5, 10) to (40, 80). The
    // slope is 2, so texel (5 + i, 10 + 2i) for i up to 35 should be painted.
    Player.Step(Texel(5, 10).x, Texel(5, 10).y, true);
    Player.Step(Texel(40, 80).x, Texel(40, 80).y, true);
    Player.Step(Texel(40, 80).x, Texel(40, 80).y, false);
    for (int i = 0; i <= 35; ++i) Assert.Equal((Color32)app.colors[0], Pixel(5 + i, 10 + 2 * i));
    // A fresh click after the release: (60, 80), between (40, 80) and (80, 80), stays white, so
    // the earlier stroke is not continued.
    Click(Texel(80, 80));
    Assert.Equal(White, Pixel(60, 80));
    Click("Color-8");
    Click(Texel(22, 45));
    // Colour 8 is white, the background. Painting it on the red stroke is expected to show the
    // fill colour beneath rather than white.
    Assert.Equal((Color32)app.colors[3], Pixel(22, 45));
  }

  [Fact]
  public void AFillFloodsARegionUpToTheLinesAndTheImageEdge () {
    Start();
    Click("Fill");
    Click(Texel(10, 30));
    Idle(20);
    Color32 red = app.colors[0];
    // The fill should cover everything left of the line to the image's edges, from column 0 to 28.
    // The black line at 29 is not filled, and the right side keeps the white background.
    Assert.Equal(red, Pixel(0, 0));
    Assert.Equal(red, Pixel(0, 59));
    Assert.Equal(red, Pixel(28, 30));
    Assert.Equal(Black, Pixel(29, 30));
    Assert.Equal(White, Pixel(31, 30));
    Assert.Equal(White, Pixel(59, 0));
    // The picture's top-right corner, on the screen: a hit on its very edge.
    Click(new Vector3(830F, 680F, 0F));
    Idle(20);
    Assert.Equal(red, Pixel(59, 0));
  }

  [Fact]
  public void AFillFadesInThenSwapsBuffersAndRefusesLinesAndItsOwnColour () {
    Start();
    Click("Fill");
    Click(Texel(10, 30));
    Idle(7);
    // Seven frames in, the new fill is expected in Fill Layer 1 while Fill Layer 2 still holds the
    // old pixels at a partial alpha.
    float alpha = LayerMaterial("Fill Layer 2").color.a;
    Assert.InRange(alpha, 0.01F, 0.99F);
    Assert.Equal((Color32)app.colors[0], At(LayerMaterial("Fill Layer 1").mainTexture, 10, 30));
    Assert.Equal(White, At(LayerMaterial("Fill Layer 2").mainTexture, 10, 30));
    Idle(10);
    Assert.Equal((Color32)app.colors[0], At(LayerMaterial("Fill Layer 2").mainTexture, 10, 30));
    // After the fade completes, the tests expect the new colour in Fill Layer 2 at full alpha and
    // Fill Layer 1 moved to z 0.001.
    Assert.Equal(0.001F, picture.transform.Find("Fill Layer 1").localPosition.z);
    Assert.Equal(1F, LayerMaterial("Fill Layer 2").color.a);

    Color32[] before = picture.texture.GetPixels32();
    // A fill on the line texel (29, 30), then a fill in the region already in that colour: neither
    // should change any pixel.
    Click(Texel(29, 30));
    Idle(20);
    Click(Texel(10, 30));
    Idle(20);
    Assert.Equal(before, picture.texture.GetPixels32());
    Click("Color-6");
    // A fill in a new colour on the right region must leave the left region's red as it was.
    Click(Texel(50, 30));
    Idle(20);
    Assert.Equal((Color32)app.colors[0], Pixel(10, 30));
    Assert.Equal((Color32)app.colors[5], Pixel(50, 30));
  }

  [Fact]
  public void TheCubeTakesTheColouredPicture () {
    Start();
    Click(Texel(10, 10));
    Click("Cube");
    // The cube's texture is expected to hold the same pixels as the picture, including the dot
    // just drawn.
    Assert.Equal(picture.texture.GetPixels32(), ((Texture2D)MaterialOf("Cube").mainTexture).GetPixels32());
    Assert.Equal((Color32)app.colors[0], At(MaterialOf("Cube").mainTexture, 10, 10));
  }

  [Fact]
  public void ThePointerFollowsTheMouseAndTheCubeTurns () {
    Start();
    Player.Step(765F, 570F, false);
    Vector3 pointer = GameObject.Find("Pointer").transform.position;
    // Screen (765, 570) is three quarters of the way across and up, world (3.825, 2.85). The
    // pointer is expected at that x and 0.05 lower.
    Assert.Equal(0.25F * 15.3F, pointer.x, 4);
    Assert.Equal(0.25F * 11.4F - 0.05F, pointer.y, 4);
    // After the start frame and this one, each of the cube's angles is expected to be 3.
    Vector3 turn = GameObject.Find("Cube").transform.rotation.eulerAngles;
    Assert.Equal(3F, turn.x, 4);
    Assert.Equal(3F, turn.y, 4);
    Assert.Equal(3F, turn.z, 4);
  }

  [Fact]
  public void ClearDrawClearFillAndClearEachEmptyTheirLayers () {
    Start();
    Click(Texel(10, 10));
    Click("Fill");
    Click(Texel(50, 30));
    Idle(20);
    // ClearFill should remove only the fill: the drawn dot at (10, 10) survives until ClearDraw.
    picture.ClearFill();
    Assert.Equal(White, Pixel(50, 30));
    Assert.Equal((Color32)app.colors[0], Pixel(10, 10));
    picture.ClearDraw();
    Assert.Equal(White, Pixel(10, 10));

    Click(Texel(50, 30));
    Idle(20);
    Texture filled = LayerMaterial("Fill Layer 1").mainTexture;
    picture.Clear();
    // Uses == and not Assert.Null because a destroyed stub object is still a live reference and
    // only the overloaded operator reports it as null.
    Assert.True(filled == null);
    Assert.Equal(White, Pixel(50, 30));
    Assert.Equal(Black, Pixel(29, 30));
    Assert.True(picture.loaded);
  }

  [Fact]
  public void LiveSettingsClearRebuildTheBrushAndAreBounded () {
    Start();
    Color blue = new Color(0F, 0F, 1F);
    // Changing the background colour while playing should show in the picture after one frame.
    picture.backgroundColor = blue;
    Idle(1);
    Assert.Equal((Color32)blue, Pixel(10, 10));

    picture.brushSize = 4;
    picture.brushColor = Color.green;
    Click(Texel(10, 10));
    // With brush size 4, texel (9, 10) next to the click is painted and (13, 10) is not.
    Assert.Equal((Color32)Color.green, Pixel(9, 10));
    Assert.Equal((Color32)blue, Pixel(13, 10));

    picture.brushSize = 300;
    picture.borderSize = 2F;
    picture.borderColor = Color.green;
    Idle(1);
    // The expected bounds: a brush size of 300 becomes 250 and 0 becomes 1, and a border size of 2
    // becomes 1.
    Assert.Equal(250, picture.brushSize);
    Assert.Equal(1F, picture.borderSize);
    Assert.Equal(2F, picture.transform.Find("Border").localScale.x);
    Assert.Equal(Color.green, LayerMaterial("Border").color);
    picture.brushSize = 0;
    picture.borderSize = -1F;
    Idle(1);
    Assert.Equal(1, picture.brushSize);
    Assert.Equal(1F, picture.transform.Find("Border").localScale.y);
  }

  [Fact]
  public void TheEditorPreviewShowsBlackLinesOnTheBackgroundAndReleasesItsCopies () {
    // Edit mode: the Lines layer has no texture, and only behaviours marked ExecuteInEditMode run.
    picture = Player.BuildScene(new[] { Art(60, 60, new Color32(255, 0, 0, 255)) }, true);
    Material original = LayerMaterial("Back");
    Idle(1);
    Material back = LayerMaterial("Back"), lines = LayerMaterial("Lines");
    // The first edit-mode frame is expected to give Back a new material of its own, with red line
    // art shown as black lines on the background.
    Assert.NotSame(original, back);
    Assert.Equal(Black, At(back.mainTexture, 29, 10));
    Assert.Equal(White, At(back.mainTexture, 10, 10));
    picture.backgroundColor = new Color(0F, 0F, 1F);
    Idle(1);
    Assert.Equal(new Color32(0, 0, 255, 255), At(back.mainTexture, 10, 10));
    Texture shown = back.mainTexture;
    picture.picture = Art(40, 40, Black);
    Idle(1);
    // Assigning new art should destroy the previously shown texture and build one at the new
    // 40-pixel width.
    Assert.True(shown == null);
    Assert.Equal(40, back.mainTexture.width);

    // OnDestroy is expected to destroy the material copies made for Back and Lines, so both
    // compare equal to null.
    Player.Send("OnDestroy");
    Assert.True(back == null);
    Assert.True(lines == null);
  }
}
