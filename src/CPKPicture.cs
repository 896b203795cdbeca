using UnityEngine;
using System.Collections.Generic;

//Picture to apply colouring
[ExecuteInEditMode]
public class CPKPicture:MonoBehaviour
{
    public enum CPKColouringType
    {
        FILL=0,
        DRAW=1
    };
  
    public CPKColouringType type=CPKColouringType.DRAW;
    public Texture2D picture;
    //Colour of space between colouring part and border
    public Color backgroundColor=Color.white;
    public Color brushColor=Color.green;
    public Color borderColor=Color.gray;
    public float borderSize=0.2f;
     
    //Draw specific attributes
    public int brushSize=4;

    //Fill Specific Attributes
    public float fillSpeed=0.5f;
    public bool setLines=true;

    //Shows if the current picture is in any way derived from the default picture 
    [HideInInspector]
    public bool matLoaded = false;

    private int backBuffer = 1;

    private GameObject cLayer;

    //Fields for each game object
    private GameObject back;
    private GameObject border;
    private GameObject bb1;
    private GameObject bb2;
    private GameObject bd;
    private GameObject lines;

    //Used to show if Start() sucessfully saved all references to the GameObjects 
    private bool isValid=false;

    //For DrawLine
    private bool hasPrevious=false;
    private Vector2 previousPoint=Vector2.zero;

    private Color32[] colors32Fill;
    private Color32[] colors32Draw;

    //For Fill
    private List<Color> fill=new List<Color>();

    private bool isFilling=false;

    private int texWidth;
    private int texHeight;

    //All the attributes that require a texture change
    private Color _backGroundColor=Color.white;
    private int _brushSize=4;
    private Color _brushColor=Color.white;
    private Texture2D _picture;
    private bool _loaded = true;
    private CPKColouringType _type = CPKColouringType.DRAW;

    private List<Vector2> stack=new List<Vector2>();

    private Color32 org;
    private Color32 bColor;

    private bool inFill=false;

    private float fillTime=0;

    public Texture2D texture{
        get{
            return GetTexture();
        }
    }

    public bool loaded{
        get{
            return _loaded;
        }
    }

    /// <summary>
    /// A different picture only sets _loaded false. UpdateApplication sees that picture differs
    /// from _picture on the next frame, rebuilds the layers and sets _loaded true. Passing the
    /// current picture again just clears it.
    /// </summary>
    public void LoadPicture(Texture2D newPicture){
        if (newPicture != picture) {
            picture = newPicture;
            _loaded = false;
			// Every new picture also loads and shows a full-screen advert.
			AdmobAd.Instance().LoadInterstitialAd(true);
			AdmobAd.Instance().ShowInterstitialAd();
        } else {
            Clear ();
        }
    }

    //Changes the layers so the pixel data can be read
    public void Clear(){
		FillLayers ();
        // Clearing resets to buffer 1, so bb1 is again the fill target and both buffers hold the
        // same cleared pixels.
        backBuffer = 1;
        SetBackBuffer ();
    }

    public void ClearDraw(){
        FillDraw();
    }

    //Clear the Fill layers so the pixel data can be read
    public void ClearFill(){
		FillFill ();
    }

    private Texture2D GetTexture(){
        Texture2D newPicture;
        Texture2D colorPotential;
        
		colorPotential = bb1.GetComponent<Renderer>().material.mainTexture as Texture2D;

        //Put all the color data together into one list
        List<Color32> colorFill = AddLines(AddDraw(new List<Color32>(colorPotential.GetPixels32())),false);
		
		newPicture = new Texture2D(colorPotential.width,colorPotential.height);
		newPicture.SetPixels32(colorFill.ToArray());

        //Don't forget to call apply after messing with a Texture2D
		newPicture.Apply();
		
		return newPicture;
    }
    
    //Code thats run when unity is in edit state
    private void StartEditor() {
        //Give the back and line objects their own materials
        if (!matLoaded) {
            // Each instance gets copies of its materials, so changes to the edited textures do not
            // reach the shared material asset. matLoaded keeps this from happening twice.
            back.GetComponent<Renderer>().sharedMaterial = new Material(back.GetComponent<Renderer>().sharedMaterial);
            lines.GetComponent<Renderer>().sharedMaterial = new Material(lines.GetComponent<Renderer>().sharedMaterial);
            matLoaded = true;
        }
    }
    
    /// <summary>
    /// Copies the layer just filled into the other buffer and flips backBuffer. SetBackBuffer then
    /// puts the copy in front at full alpha and makes the other layer the target for the next fill.
    /// </summary>
    private void SwapBackBuffer() {
        if (backBuffer == 1) {
            Texture2D t = bb2.GetComponent<Renderer> ().material.mainTexture as Texture2D;
            t.SetPixels32 ((bb1.GetComponent<Renderer> ().material.mainTexture as Texture2D).GetPixels32 ());
            t.Apply ();
            backBuffer = 2;
        } else {
            Texture2D t = bb1.GetComponent<Renderer> ().material.mainTexture as Texture2D;
            t.SetPixels32 ((bb2.GetComponent<Renderer> ().material.mainTexture as Texture2D).GetPixels32 ());
            t.Apply ();
            backBuffer = 1;
        }
        SetBackBuffer ();
    }

    private void SetBackBuffer(){
        switch (type){
            case CPKColouringType.DRAW:
                cLayer = bd;
            break;
            
            case CPKColouringType.FILL:
                bb2.active = true;
                // The layer at z 0.001 sits in front and is the one faded. cLayer is always the
                // layer at z 0.002, so the next fill is drawn behind it and revealed by the fade.
                if (backBuffer == 1) {
                    bb2.transform.localPosition = new Vector3(0, 0, 0.001f);
                    bb1.transform.localPosition = new Vector3(0, 0, 0.002f);
                    bb2.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
                    bb1.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);

                    cLayer = bb1;
                } else {
                    bb1.transform.localPosition = new Vector3(0, 0, 0.001f);
                    bb2.transform.localPosition = new Vector3(0, 0, 0.002f);
                    bb1.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
                    bb2.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
                    cLayer = bb2;
                }
            break;
        }
    }

    //Creates the flood size, slow function dont call it often
    private void FillSize(){
        //First we approximate a circle
        int length=brushSize/2;
        int yy;
        int offset=length;
        int yOffset=length;
        fill.Clear();

        //Fills in the rest as clear
        for (int i=0;i<brushSize*brushSize;i++){
            fill.Add(Color.clear);
        }

        // Builds a brushSize by brushSize disc mask. Example: brushSize 4 gives length 2, and x =
        // -2, -1, 0, 1 gives yy = 0, 1, 2, 1, so all indices stay in 0..15.
        for (int x=-length;x<length;x++){
            yy=(int)Mathf.Sqrt(length*length-x*x);
            for (int y=-yy;y<yy;y++){
                fill[(y+yOffset)*brushSize+(x+offset)]=brushColor;
            }
        }
        _brushSize=brushSize;
        _brushColor=brushColor;
    }

    //Sets all line pixels to black for calculation of fill
    private void SetLines(){
        Texture2D lineDrawings=lines.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
        Color[] originalScribbles=lineDrawings.GetPixels();

        //Sets any pixel to black, keeping its alpha
        for (int i=0;i<originalScribbles.Length;i++){
            // This changes the picture texture itself (the lines material uses the picture). RGB
            // becomes black and alpha is kept, so Fill can recognise line pixels as opaque black.
            originalScribbles[i]=new Color(0,0,0,originalScribbles[i].a);
        }

        lineDrawings.SetPixels(originalScribbles);
        lineDrawings.Apply();        
    }
    
    //Overlays the lines in the correct place for colouring
    private List<Color32> AddLines(List<Color32> colors32,bool clear){
        Texture2D lineDrawings=lines.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
        Color[] originalScribbles=lineDrawings.GetPixels();
        
        if (clear){
			colors32.Clear();
        }
        
        for (int y=0;y<lineDrawings.height;y++) {
            for (int x=0;x<lineDrawings.width;x++) {
                // With clear set, the list is rebuilt in row order from the background colour.
                // Otherwise existing entries are overwritten in place, and the list must already
                // hold width*height entries.
                if (clear){
                    //Doesn't require any previous colour data
                    colors32.Add(backgroundColor);
                    // Pixels with more than half opacity count as line. Indexing uses texWidth, so
                    // the lines texture must have the same width as the fill texture. Both come
                    // from picture.
                    if (originalScribbles[y*texWidth+x].a>0.5f){
                        colors32[colors32.Count-1]=originalScribbles[y*texWidth+x];
                    }
                }else{
                    if (originalScribbles[y*texWidth+x].a>0.5f){
						colors32[y*texWidth+x]=originalScribbles[y*texWidth+x];
                    }
                }
            }
        }
        return colors32;
    }

    private List<Color32> AddDraw(List<Color32> colors32){
		Texture2D colorDraws=bd.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
		Color[] drawnColors=colorDraws.GetPixels();
		
		for (int y=0;y<colorDraws.height;y++) {
			for (int x=0;x<colorDraws.width;x++) {
				// Any pixel with nonzero alpha in the draw layer replaces the fill colour. Erased
				// pixels have alpha 0 and are skipped.
				if (drawnColors[y*texWidth+x].a>0){
					//Replace the color if we have drawn on a pixel there
					colors32[y*texWidth+x]=drawnColors[y*texWidth+x];
				}
			}
		}
		return colors32;
    }

    //Just empties the Draw Texture
    private void FillDraw(){
        // The draw layer is emptied to the background colour with alpha 0, so it is invisible over
        // the fill layers.
        Color32 fill=new Color32((byte)(backgroundColor.r*255),(byte)(backgroundColor.g*255),(byte)(backgroundColor.b*255),0);
        
        for (int i=0;i<colors32Draw.Length;i++){
            colors32Draw[i]=fill;
        }

        (bd.GetComponent<Renderer>().material.mainTexture as Texture2D).SetPixels32(colors32Draw);
        (bd.GetComponent<Renderer>().material.mainTexture as Texture2D).Apply();
    }

    //Just empties the Fill Texture
    private void FillFill(){
        List<Color32> fill=new List<Color32>();
        fill=AddLines(fill,true);

        colors32Fill=fill.ToArray();
        (bb1.GetComponent<Renderer>().material.mainTexture as Texture2D).SetPixels32(colors32Fill);
        (bb1.GetComponent<Renderer>().material.mainTexture as Texture2D).Apply();
        (bb2.GetComponent<Renderer>().material.mainTexture as Texture2D).SetPixels32(colors32Fill);
        (bb2.GetComponent<Renderer>().material.mainTexture as Texture2D).Apply();
    }
    
    //Empties all the layers that are exposed to the user
    private void FillLayers(){
        // Clear out the Background buffer as well as the Draw layer
         
        List<Color32> colors32=new List<Color32>();
        //Make sure buffer exists before manipulation 
        if (bb1 == null) {
            bb1 = back;
        }

        // texWidth and texHeight come from this new texture, so every pixel array below is sized
        // to the current picture. The previous texture is destroyed first so none build up.
        if (bb1.GetComponent<Renderer>().sharedMaterial.mainTexture != null) {
            DestroyImmediate(bb1.GetComponent<Renderer>().sharedMaterial.mainTexture);
        }
        bb1.GetComponent<Renderer>().sharedMaterial.mainTexture = new Texture2D(picture.width, picture.height);
        Texture2D backTexture2D=bb1.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
        texWidth=backTexture2D.width;
        texHeight=backTexture2D.height;
        
        Texture2D fillLayer2Texture2D = null;
        //Don't want to do this during the editor phase 
        if (Application.isPlaying){
            //When the Drawing Layer is no longer needed destroy it so there is no memory leakage
            if (bd.GetComponent<Renderer>().material.mainTexture != null){
                DestroyImmediate(bd.GetComponent<Renderer>().material.mainTexture);
            }
            bd.GetComponent<Renderer>().sharedMaterial.mainTexture = new Texture2D(picture.width,picture.height);
            Texture2D drawTexture2D = bd.GetComponent<Renderer> ().material.mainTexture as Texture2D;
            // colors32Draw gets its length from the new texture. FillDraw then overwrites every
            // entry.
            colors32Draw = drawTexture2D.GetPixels32 ();

            //Empty all previously drawn colours
            FillDraw();

            if (bb2.GetComponent<Renderer>().material.mainTexture != null) {
                DestroyImmediate(bb2.GetComponent<Renderer>().material.mainTexture);
            }
            bb2.GetComponent<Renderer>().sharedMaterial.mainTexture = new Texture2D(picture.width, picture.height);
            fillLayer2Texture2D = bb2.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
        }

        //Turn all the potential lines into their black pixel form
        if (setLines){
            SetLines();
        }

        //Get the potential lines in color32 form
        colors32=AddLines(colors32,true);

        colors32Fill=colors32.ToArray();
        backTexture2D.SetPixels32(colors32Fill);
        backTexture2D.Apply();

        
		//The second fill layer only exists while playing
        if ((Application.isPlaying) && (fillLayer2Texture2D != null)) {
            fillLayer2Texture2D.SetPixels32(colors32Fill);
            fillLayer2Texture2D.Apply();
        }
        
        // Recording the colour stops UpdateEditor and UpdateApplication from clearing again every
        // frame.
        _backGroundColor=backgroundColor;
        FillSize();
    }

    //Update function provided when in Editor Mode
    private void UpdateEditor(){
        //Only load a new picture if the picture isn't the same
        if (lines.GetComponent<Renderer>().sharedMaterial.mainTexture!=picture && picture!=null){
            lines.GetComponent<Renderer>().sharedMaterial.mainTexture=picture;
            if (back.GetComponent<Renderer>().sharedMaterial.mainTexture!=null){
                DestroyImmediate(back.GetComponent<Renderer>().sharedMaterial.mainTexture);
            }
            back.GetComponent<Renderer>().sharedMaterial.mainTexture=new Texture2D(picture.width,picture.height);
			FillLayers();
            _backGroundColor=backgroundColor;
        }
        
        if (backgroundColor!=_backGroundColor){
            FillLayers();
        }
    }

    private void OnDestroy(){
        // In edit mode the materials copied in StartEditor and the back texture are destroyed
        // here, so they do not build up each time the scene is reloaded or the mode changes.
        if (!Application.isPlaying){
            //So there is no memory Leakage when switching between modes use destroyImmediate
            if (back!=null){
                if (back.GetComponent<Renderer>().sharedMaterial.mainTexture!=null){
                    DestroyImmediate(back.GetComponent<Renderer>().sharedMaterial.mainTexture);
                }
                DestroyImmediate(back.GetComponent<Renderer>().sharedMaterial);
            }
            
            if (lines!=null){
                DestroyImmediate(lines.GetComponent<Renderer>().sharedMaterial);
            }
        }
    }

    //Setup the game manually
    private void Start(){
        
        Transform t;
        
        //Get a reference to all the objects
        t=this.gameObject.transform.FindChild("Back");
        if (t!=null){
            back=t.gameObject;
        }
        
        t=this.gameObject.transform.FindChild("Lines");
        if (t!=null){
            lines=t.gameObject;
        }
        
        t=this.gameObject.transform.FindChild("Border");
        if (t!=null){
            border=t.gameObject;
        }

        if ((back==null) || (lines==null)) {
            isValid=false;
            Debug.LogError("Colouring Picture ["+name+"] has an invalid structure!");
            return;
        }
        
        //Keep tracking of attributes that need texture change
        _type=type;
        _picture=picture;
        
        //Assume the object is valid
        isValid=true;
        // bb1 is the Back object itself. bd and bb2 are runtime clones of it and exist only while
        // playing.
        bb1=back;
        
        if (!Application.isPlaying){
            StartEditor();
        }
        else{
            //Give the back base object a mesh
            NewMesh(back);
            
            //Create the clone of back, 2 Textures for flood and 1 for Draw
            bd = Instantiate(back);
            bd.transform.parent=bb1.transform.parent;
            bd.transform.localScale=bb1.transform.localScale;
            bd.GetComponent<Renderer>().material.mainTexture=null;
            bd.GetComponent<Renderer>().material.color=new Color(1,1,1,1);

            // The draw layer sits in front of both fill layers, whose z values are 0.001 and
            // 0.002.
            bd.transform.localPosition = new Vector3(0, 0, 0.0005f);
            bd.name="Draw Layer";

            bb2 = Instantiate(back);
            bb2.transform.parent=bb1.transform.parent;
            bb2.GetComponent<Renderer>().material.mainTexture=null;
            bb2.transform.localScale=bb1.transform.localScale;
            bb2.GetComponent<Renderer>().material.color=new Color(1,1,1,1);
            bb2.transform.localPosition = new Vector3(0, 0, 0.002f);
            bb2.name="Fill Layer 2";
            bb1.name = "Fill Layer 1";

            // Layers must be filled before SetBackBuffer, because it reads backBuffer and
            // positions bb2, which this sets up.
            FillLayers();

            SetBackBuffer();
            
            //Create a mesh we can modify on the fly
            NewMesh(lines);
        }
    }
    
    //Creates a mesh to the correct parameters
    private Mesh NewMesh(GameObject g){
		MeshFilter mf = g.GetComponent<MeshFilter> ();
		
		Vector2 bounds = new Vector2 (1.0f, 1.0f);
		
		Mesh mesh = new Mesh ();
		
		// A unit quad centred on the origin. Hit points offset by half the scale then map from 0
		// to 1 across it.
		mesh.vertices = new Vector3[] {
			new Vector3 (bounds.x / 2 * -1, bounds.y / 2, 0),
			new Vector3 (bounds.x / 2, bounds.y / 2, 0),
			new Vector3 (bounds.x / 2, bounds.y / 2 * -1, 0),
			new Vector3 (bounds.x / 2 * -1, bounds.y / 2 * -1, 0)
		};
		mesh.triangles = new int[] {
			0, 1, 2,
            2, 3, 0
		};
		// The UV order sets how the textures are oriented on the quad, and so how pixel indices
		// line up with hit positions.
		Vector2[] uvs = new Vector2[] {
			new Vector2 (1, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 1),
			new Vector2 (1, 1)
		};
		mesh.uv = uvs;
		mesh.RecalculateBounds ();
		mesh.RecalculateNormals ();
		
		//Assign the Mesh to the filter
		mf.mesh = mesh;
		return mesh;
	}
    
    private Color32 GetColor(Vector2 point){
        int x=(int)(point.x);
        int y=(int)(point.y);
        
        // Points outside the texture report the brush colour. Fill never starts on a
        // brush-coloured seed, so these points never equal org and the fill stays inside the
        // image.
        if ((x>=0) && (x<texWidth) && (y>=0) && (y<texHeight)){
            return colors32Fill[y*texWidth+x];
        }
        return bColor;
    }
    
    //Continues the flood fill with the points left on the stack
    private bool Fill(){
        return Fill(false,Vector2.zero);
    }

    private bool Fill(Vector2 point){
        return Fill(true,point);
    }
    
    /// <summary>
    /// Flood fill with an explicit stack instead of recursion, so large regions cannot overflow the
    /// call stack. Only pixels that match the seed colour exactly, compared as Color32, are
    /// painted, and neighbours are checked in four directions only, so regions that touch
    /// diagonally stay separate.
    /// </summary>
    private bool Fill(bool newFill,Vector2 point){
        inFill=true;
        Vector2 cPoint=Vector2.zero;

        bColor=new Color32((byte)(255.0f*brushColor.r),(byte)(255.0f*brushColor.g),(byte)(255.0f*brushColor.b),(byte)(255.0f*brushColor.a));
        
        if (newFill){
            // The hit point is given relative to the object's lower-left corner, in world units
            // from 0 to localScale. Example: scale 2 and texWidth 512 turn x = 1.0 into pixel 256.
            // A hit on the top or right edge gives texWidth or texHeight, so it is kept on the last
            // pixel.
            int px=Mathf.Min((int)((point.x/transform.localScale.x)*texWidth),texWidth-1);
            int py=Mathf.Min((int)((point.y/transform.localScale.y)*texHeight),texHeight-1);
            
            point=new Vector2(px,py);
            org=colors32Fill[(int)point.y*texWidth+(int)point.x];
            
            // A seed that already has the brush colour, or is opaque black, starts no fill.
            // SetLines turns line pixels black, so clicking a line does nothing, and refilling
            // with the same colour cannot loop forever.
            if ((org.Equals(bColor)) || (org.Equals(new Color32(0,0,0,255)))){
                return false;
            }
            
            stack.Add(point);
        }

        // Each popped pixel is painted before its neighbours are tested, so a painted pixel no
        // longer matches org and is not pushed again from its other neighbours.
        while (stack.Count>0){
            cPoint=stack[stack.Count-1];
            stack.RemoveAt(stack.Count-1);
            colors32Fill[(int)cPoint.y*texWidth+(int)cPoint.x]=bColor;
            
            Vector2 newCPoint=cPoint+new Vector2(1,0);
            if (GetColor(newCPoint).Equals(org)){
                stack.Add(newCPoint);
            }
            
            newCPoint=cPoint+new Vector2(-1,0);
            if (GetColor(newCPoint).Equals(org)){
                stack.Add(newCPoint);
            }
            
            newCPoint=cPoint+new Vector2(0,1);
            if (GetColor(newCPoint).Equals(org)){
                stack.Add(newCPoint);
            }
            
            newCPoint=cPoint+new Vector2(0,-1);
            if (GetColor(newCPoint).Equals(org)){
                stack.Add(newCPoint);
            }
        }
        
        // The whole result goes to the current layer, cLayer, in one upload. The loop drains the
        // stack completely and this always returns false, so isFilling ends after a single call.
        Texture2D cl=cLayer.GetComponent<Renderer>().material.mainTexture as Texture2D;
        cl.SetPixels32(colors32Fill);
        cl.Apply();
        return false;
    }
    
    //Draw a single point on the layer
    private void DrawPoint(Vector2 point){
        int x=(int)(point.x);
        int y=(int)(point.y);
        int length=(brushSize/2);
        int cx=0,cy=0;
        
        // Brushes of 1 or 2 pixels paint a plain square from the point, without the disc mask.
        if (brushSize<3){
            for (int i=x;i<x+brushSize;i++){
                for (int j=y;j<y+brushSize;j++){
                    if ((i>=0) && (i<texWidth) && (j>=0) && (j<texHeight)){
                        //Force Brush
                        colors32Draw[j*texWidth+i]=brushColor;
                    }
                }
            }
        }
        else{
            for (int i=(x-length);i<=(x+length);i++){
                cy=0;
                for (int j=(y-length);j<=(y+length);j++){
                    if ((i>=0) && (i<texWidth) && (j>=0) && (j<texHeight)){
                        // cx runs along x and cy along y, which matches the
                        // fill[(y)*brushSize+(x)] layout FillSize builds. The breaks stop at
                        // brushSize, because 2*length+1 can be one more than the mask width.
                        if ((brushColor.Equals(fill[cy*brushSize+cx]))){
                            //Painting with the background colour erases the draw layer
                            if (brushColor!=backgroundColor){
                                colors32Draw[j*texWidth+i]=brushColor;
                            }else{
								colors32Draw[j*texWidth+i]=new Color32((byte)(backgroundColor.r*255),(byte)(backgroundColor.g*255),(byte)(backgroundColor.b*255),0);
                            }
                        }
                    }
                    cy++;
                    if (cy==brushSize) break;
                }
                cx++;
                if (cx==brushSize) break;
            }
        }
    }
        
    //Draws Points interpolating to make sure the brush strokes aren't far appart. Uses bressenhams line interpolation
    private void Draw(Vector2 point){
        // Same local-to-pixel mapping as Fill. The point stored is in pixels, which is what the
        // interpolation below expects.
        int x=(int)((point.x/transform.localScale.x)*texWidth);
        int y=(int)((point.y/transform.localScale.y)*texHeight);
        
        point=new Vector2(x,y);
        
        //Interpolate from the previous point if there is one
        if (hasPrevious){
            int px=(int)(previousPoint.x);
            int py=(int)(previousPoint.y);

            int dx=(int)(Mathf.Abs(point.x-px));
            int dy=(int)(Mathf.Abs(point.y-py));
            
            int sx=-1;
            if (px<(int)(point.x)){
                sx=1;
            }
            int sy=-1;
            if (py<(int)(point.y)){
                sy=1;
            }
            
            //Increment speeds up for larger brush sizes
            if (brushSize>40){
                sx*=(brushSize/10);
                sy*=(brushSize/10);
            }

            // Bresenham stepping between the last and current pointer positions, so fast strokes
            // leave no gaps.
            int err=dx-dy;
            int e2=0;
            while (true){

                DrawPoint(new Vector2(px,py));

                if ((px==(int)(point.x)) && (py==(int)(point.y))){
                    break;
                }

                e2=(2*err);

                if (e2>-dy){
                    err-=dy;
                    px+=sx;
                    if ((sx>0) && (px>(int)(point.x))){
                        px=(int)(point.x);
                    }

                    if ((sx<0) && (px<(int)(point.x))){
                        px=(int)(point.x);
                    }
                }
                
                if (e2<dx){
                    err+=dx;
                    py+=sy;
                    
                    if ((sy>0) && (py>(int)(point.y))){
                        py=(int)(point.y);
                    }
                    
                    if ((sy<0) && (py<(int)(point.y))){
                        py=(int)(point.y);
                    }

                }
            }
        }
        else{
            DrawPoint(point);
        }
        
        Texture2D draw=bd.GetComponent<Renderer>().material.mainTexture as Texture2D;
        draw.SetPixels32(colors32Draw);
        draw.Apply();
        hasPrevious=true;
        previousPoint=point;
    }


    private void UpdateApplication(){
        //React to any changes live, essentially a clear
        if (backgroundColor!=_backGroundColor){
            Clear();
        }
        
        //Recalculate flood fill to brush
        if ((brushSize!=_brushSize) || (_brushColor!=brushColor)){
            FillSize();
        }
        
        //Reset the buffers on a change of type
        if (_type!=type){
            backBuffer=1;
            SetBackBuffer();
            _type=type;
        }

        //Notice change in Picture

        if (picture!=_picture){
            lines.GetComponent<Renderer>().sharedMaterial.mainTexture=picture;
            
            if (back.GetComponent<Renderer>().sharedMaterial.mainTexture!=null){
                DestroyImmediate(back.GetComponent<Renderer>().sharedMaterial.mainTexture);
            }
            
            back.GetComponent<Renderer>().sharedMaterial.mainTexture=new Texture2D(picture.width,picture.height);
            Clear();
            
            _picture = picture;
            _loaded = true;
        }

        Color fillColor;
        
        if (inFill){
            //Change fade status
            fillTime+=Time.deltaTime;
            if (fillTime>=fillSpeed){
                fillTime = fillSpeed;
                inFill=false;
            }
            
            // The front layer fades from alpha 1 to 0 over fillSpeed seconds and shows the newly
            // filled layer behind it. Example: fillSpeed 0.5 and 0.25 s elapsed give alpha 0.5.
            fillColor=new Color(1,1,1,(1.0f-fillTime/fillSpeed));
            
            if (backBuffer==1){
                bb2.GetComponent<Renderer>().material.color=fillColor;
            }
            else{
                bb1.GetComponent<Renderer>().material.color=fillColor;
            }
            
            // After the fade, the filled layer's pixels are copied into the other buffer and their
            // depth order is swapped, so both layers match before the next fill starts.
            if (!inFill){
                SwapBackBuffer();
                fillTime=0;
            }
        }

        RaycastHit hit;

        //Established Colour On Click
        switch (type){
            case CPKColouringType.FILL:
                // Clicks are ignored while a fade runs. This keeps colors32Fill and the two
                // buffers in step.
                if (!inFill){
                    if (isFilling){
                        //Keep Flood Filling until there is no more stack
                        isFilling=Fill();
                    }
                    else{
                        if (Input.GetMouseButtonDown(0)){
                            if (cLayer.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)){
                                isFilling=Fill(hit.point-transform.position+(transform.localScale/2.0f));
                            }
                        }
                    }
                }
            break;

            case CPKColouringType.DRAW:
                if (Input.GetMouseButton(0)){
                    if (cLayer.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity)){
                        Draw(hit.point-transform.position+(transform.localScale/2.0f));
                    }
                }else{
                    // Releasing the button ends the stroke, so the next press does not join it to
                    // the previous point.
                    if (Input.GetMouseButtonUp(0)){
                        hasPrevious=false;
                    }
                }
            break;
        }
    }
    
    private void Update(){
        //Don't do Anything if the object is invalid
        if (!isValid){
            return;
        }
        
        //House Keeping, bound the brush size
        if (brushSize<1){
            brushSize=1;
        }
        
        if (brushSize>250){
            brushSize=250;
        }

        //Bound the Border Size
        if (borderSize<0){
            borderSize=0;
        }
        
        if (borderSize>1.0f){
            borderSize=1.0f;
        }

        //Double check existance of border object
        if (border==null){
            Transform t=this.gameObject.transform.FindChild("Border");
            if (t!=null){
                border=t.gameObject;
            }
        }
        border.GetComponent<Renderer>().sharedMaterial.color=borderColor;
        // The border is scaled to 1 + borderSize, with borderSize kept in 0..1, so it extends from
        // 0 to 100 percent past the picture.
        border.transform.localScale=new Vector3(1.0f+borderSize,1.0f+borderSize,0.001f);
        
        if (!Application.isPlaying){
            UpdateEditor();
        }
        else{
            UpdateApplication();
        }
    }

}
