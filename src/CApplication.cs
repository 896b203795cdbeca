/*
 * A Unity controller for a colouring screen. On Start it finds scene objects by name, tints the
 * palette swatches, stacks clickable thumbnails built from the textures array, and sets the
 * default brush size and draw mode on the CPKPicture. Each Update does one of two things: while a
 * picture switch is pending, it waits for picture.loaded and then re-enables the picture's layers;
 * otherwise, on a left click, it raycasts the mouse against swatches, brushes, mode buttons,
 * thumbnails and the spinning cube. Selections live in currentColor, mode and pictureRatio, and
 * pictureRatio is indexed in thumbnail creation order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CApplication : MonoBehaviour {

  public Texture2D[] textures;
  public Color[] colors;
  public int[] sizes;
  public Texture2D draw_normal;
  public Texture2D draw_over;
  public Texture2D fill_normal;
  public Texture2D fill_over;
  public Texture2D brush_normal;
  public Texture2D brush_selected;

  public Material solidMaterial;
  public Material borderMaterial;
  public CPKPicture picture;

  /// <summary>
  /// Builds one thumbnail group at vertical offset py and returns the height it used plus a 0.3
  /// gap, so the next one stacks below. Width is fixed at 1.85 and height follows the texture's
  /// aspect. For example, a 512x256 texture gives ratio 0.5, sy 0.925 and a return of 1.225.
  /// </summary>
  private float CreatePicture (float py, Texture2D texture) {
    GameObject o = new GameObject();
    o.transform.parent = pictureContainer.transform;

    GameObject pic = GameObject.CreatePrimitive(PrimitiveType.Cube);
    GameObject back = GameObject.CreatePrimitive(PrimitiveType.Cube);
    GameObject border = GameObject.CreatePrimitive(PrimitiveType.Cube);

    float sx = 1.85f;    
    float ratio = (float)texture.height / texture.width;
    float sy = sx * ratio;

    pic.transform.parent = o.transform;
    border.transform.parent = o.transform;
    back.transform.parent = o.transform;
    
    pic.transform.localPosition = new Vector3(0F, 0F, 0F);
    pic.transform.localScale = new Vector3(1F, 1F, 0.01F);
    pic.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180f);
    pic.GetComponent<Renderer>().material = solidMaterial;
    pic.GetComponent<Renderer>().material.mainTexture = texture;
    pic.name = "Picture";
    
    back.transform.localPosition = new Vector3(0F, 0F, 0F);
    back.transform.localScale = new Vector3(1F, 1F, 0.01F);
    back.GetComponent<Renderer>().material = solidMaterial;
    back.GetComponent<Renderer>().material.color = picture.backgroundColor;
    back.name = "Back";
    
    // The border is scaled to 1.04 and offset 0.002 along z from the picture and back cubes, so
    // its edges extend past them.
    border.transform.localPosition = new Vector3(0F, 0F, 0.002F);
    border.transform.localScale = new Vector3(1.04F, 1.04F, 0.01F);
    border.GetComponent<Renderer>().material = borderMaterial;
    border.GetComponent<Renderer>().material.color = picture.borderColor;
    border.name = "Border";
    
    o.transform.position = new Vector3(-6.2F, 2.3F - py, -0.1F);
    o.transform.localScale = new Vector3(sx, sy, 0.1f);
    // The name uses the count just after adding, so the object named Picture-N pairs with
    // pictureRatio[N-1], which CheckPictures relies on.
    pictureRatio.Add(ratio);
    o.name = "Picture-" + pictureRatio.Count;

    // CheckPictures raycasts against this collider on the group object, not against the child
    // cubes.
    o.AddComponent<BoxCollider>();
    
    return sy + 0.3F;
  }


  /// <summary>
  /// pos sums the returned heights, so the first thumbnail sits at y 2.3 and each later one sits
  /// lower by the previous height plus 0.3. This requires an object named Application.
  /// </summary>
  private void SetPictures () {
    pictureContainer = new GameObject();
    pictureContainer.name = "Pictures";
    pictureContainer.transform.parent = GameObject.Find("Application").gameObject.transform;
    float pos = 0F;
    for (int i = 0; i < textures.Length; ++i) {
      pos += CreatePicture(pos, textures[i]);
    }
  }

  private void SetColors () {
    // Swatches Color-1 to Color-8 take colors[0] to colors[7]; a missing swatch or a short array
    // leaves that swatch unchanged.
    for (int i = 1; i <= 8; ++i) {
      GameObject col = GameObject.Find("Color-" + i);
      if (col != null && colors.Length >= i) {
        col.GetComponent<Renderer>().material.color = colors[i-1];
      }
    }
  }

  /// <summary>
  /// Every brush icon and picture.brushColor take the current colour, or gray when currentColor
  /// exceeds the length of colors.
  /// </summary>
  private void SetBrushColors () {
    for (int i = 1; i <= 4; ++i) {
      GameObject brush = GameObject.Find("Brush-" + i);
      if (brush != null) {
        if (colors.Length >= currentColor) {
          brush.GetComponent<Renderer>().material.color = colors[currentColor-1];
        }
        else {
          brush.GetComponent<Renderer>().material.color = Color.gray;
        }
      }
    }
    if (colors.Length >= currentColor) {
      picture.brushColor = colors[currentColor-1];
    }
    else {
      picture.brushColor = Color.gray;
    }
  }

  /// <summary>
  /// The active mode's button gets its "over" texture and the other button gets its normal one.
  /// </summary>
  private void SetModeMenuItems () {
    if (mode == "draw") {
      draw.GetComponent<Renderer>().material.mainTexture = draw_over;
      fill.GetComponent<Renderer>().material.mainTexture = fill_normal;
    }
    else {
      draw.GetComponent<Renderer>().material.mainTexture = draw_normal;
      fill.GetComponent<Renderer>().material.mainTexture = fill_over;
    }
  }

  /// <summary>
  /// One-based to match the Color-N object names.
  /// </summary>
  private int currentColor = 1;
  private string mode = "draw";
  private List<float> pictureRatio = new List<float>();
  private GameObject pointer;
  private GameObject draw;
  private GameObject fill;
  private GameObject cube;
  private GameObject pictureContainer;
  /// <summary>
  /// A non-null value means a picture switch is pending, and clicks are ignored until it loads.
  /// </summary>
  private Texture2D nextPicture;
  /// <summary>
  /// Zero marks the first pending frame, so LoadPicture is called once per switch.
  /// </summary>
  private float nextTime;
  private float rot;

	/// <summary>
	/// Start expects Pointer, Draw, Fill, Cube and Brush-3 to exist, since .gameObject on a null
	/// Find result throws. Colours come before brush colours so the brushes can read the palette.
	/// </summary>
	void Start () {
    pointer = GameObject.Find("Pointer").gameObject;
    draw = GameObject.Find("Draw").gameObject;
    fill = GameObject.Find("Fill").gameObject;
    cube = GameObject.Find("Cube").gameObject;

    SetColors();
    SetPictures();
    SetBrushColors();

    // DEFAULT
    picture.brushSize = 22;
    // Size 22 matches the Brush-3 case in CheckBrushes, so the highlighted icon agrees with the
    // brush size.
    GameObject.Find("Brush-3").gameObject.GetComponent<Renderer>().material.mainTexture = brush_selected;

    mode = "draw";
    picture.type = CPKPicture.CPKColouringType.DRAW;
    SetModeMenuItems();
    
    Cursor.visible = false;

    // On Android and iOS the pointer is hidden, and Update skips moving it on those platforms.
    if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
      pointer.gameObject.active = false;
    }
	}

  /// <summary>
  /// The first swatch the ray hits wins, and the brushes are recoloured right away.
  /// </summary>
  private void CheckColors () {
    for (int i = 1; i <= 8; ++i) {
      GameObject col = GameObject.Find("Color-" + i);
      RaycastHit hit;
      if (col != null && col.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
        currentColor = i;
        SetBrushColors();
        break;        
      }
    }    
  }

  /// <summary>
  /// Only Picture-1 to Picture-4 are tested. A hit hides the drawing layers and resizes the picture
  /// to width 9 and height 9 times the ratio, then leaves the loading to Update.
  /// </summary>
  private void CheckPictures () {
    for (int i = 1; i <= 4; ++i) {
      GameObject o = GameObject.Find("Picture-" + i);
      RaycastHit hit;
      if (o != null && o.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
        nextPicture = o.transform.FindChild("Picture").GetComponent<Renderer>().material.mainTexture as Texture2D;
        picture.transform.Find("Fill Layer 1").gameObject.active = false;
        picture.transform.Find("Fill Layer 2").gameObject.active = false;
        picture.transform.Find("Draw Layer").gameObject.active = false;
        picture.transform.Find("Lines").gameObject.active = false;
        picture.transform.localScale = new Vector3(9F, 9F * pictureRatio[i-1], 1F);
      }
    }    
  }

  /// <summary>
  /// Brush-1 to Brush-4 map to sizes 8, 14, 22 and 36. After a hit, all four icons are retextured,
  /// so all four objects must exist.
  /// </summary>
  private void CheckBrushes () {
    for (int i = 1; i <= 4; ++i) {
      GameObject o = GameObject.Find("Brush-" + i);
      RaycastHit hit;      
      if (o != null && o.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
        switch (i) {
          case 1: picture.brushSize = 8; break;
          case 2: picture.brushSize = 14; break;
          case 3: picture.brushSize = 22; break;
          case 4: picture.brushSize = 36; break;
        }
        for (int k = 1; k <= 4; ++k) {
          o = GameObject.Find("Brush-" + k);
          if (k == i) {
            o.GetComponent<Renderer>().material.mainTexture = brush_selected;
          }
          else {
            o.GetComponent<Renderer>().material.mainTexture = brush_normal;
          }
        }
        break;
      };
    }            
  }

  /// <summary>
  /// Draw is tested before Fill, so Draw wins if the ray hits both.
  /// </summary>
  private void CheckMode () {
    RaycastHit hit;
    if (draw.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
      mode = "draw";
      picture.type = CPKPicture.CPKColouringType.DRAW;
      SetModeMenuItems();
    }
    else if (fill.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
      mode = "fill";
      picture.type = CPKPicture.CPKColouringType.FILL;
      SetModeMenuItems();
    }
  }

  private void CheckCubeImageTransfer () {
    RaycastHit hit;
    if (cube.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)) {
      // The cube's material is given a snapshot: picture.texture composes a new texture each time.
      cube.GetComponent<Renderer>().material.mainTexture = picture.texture;
    }    
  }
  
	/// <summary>
	/// Every Update, the cube spins and the pointer follows the mouse, whether or not a load is
	/// pending.
	/// </summary>
	void Update () {
    if (nextPicture != null) {
      if (nextTime == 0F) {
        picture.LoadPicture(nextPicture);
      }
      nextTime += Time.deltaTime;
      // The layers stay hidden until the picture reports loaded, which may take several frames.
      if (picture.loaded) {
        picture.transform.Find("Fill Layer 1").gameObject.active = true;
        picture.transform.Find("Fill Layer 2").gameObject.active = true;
        picture.transform.Find("Draw Layer").gameObject.active = true;
        picture.transform.Find("Lines").gameObject.active = true;
        nextPicture = null;
        nextTime = 0F;
      }
    }   
    else if (Input.GetMouseButtonDown(0)) {
      CheckColors();
      CheckBrushes();
      CheckMode();
      CheckPictures();      
      CheckCubeImageTransfer();
    }    
    
    // cube rotation
    rot += Time.deltaTime * 45F;
    // rot grows by 45 degrees per second and is applied to all three axes.
    cube.transform.rotation = Quaternion.Euler(new Vector3(rot, rot, rot));
    
    if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
      // Viewport coordinates are shifted so the screen centre is 0, giving a range of -0.5 to 0.5.
      // They are then scaled to world units, so a cursor at the right edge gives x 7.65, and y is
      // lowered by 0.05.
      Vector3 cursor_vp = Camera.main.ScreenToViewportPoint(Input.mousePosition) + new Vector3(-0.5F, -0.5F, 0F);
      pointer.transform.position = new Vector3(cursor_vp.x * 15.3F, cursor_vp.y * 11.4F, -0.1F) + new Vector3(0F, -0.05F, 0F);	    
    }
  }
}
