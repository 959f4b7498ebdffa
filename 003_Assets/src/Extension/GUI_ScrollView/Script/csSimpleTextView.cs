/*
 * Draws an IMGUI text panel from a file read by csTextFile: scene 1 gives the title, 10 the body,
 * 11 the action buttons and 12 a toggle label. The body scrolls by dragging with touch on Android
 * and iOS, or the mouse elsewhere, and keeps a decaying fling after release. Pointer positions are
 * divided by rx and ry to match the region's design-resolution units. setText marks the body
 * height as unknown with -1 so OnGUI remeasures it and resets scrolling. Each action button passes
 * the integer argument at its index to callback, or to csGame.OnEventResult when no callback is
 * set.
 */
using UnityEngine;

public class csSimpleTextView : csMobileHelper {

	public string strPath;
	public GUISkin Skin;
	public Rect region;
	
	string strTitle;
	string strBody;
	string strToggle;
	
	float Height;	
	float dt;
	
	float rx, ry;

	string[] strActions;
	public OnEventResult callback;
	public bool bToggle;

	// text reader
	csTextFile txt = new csTextFile();

	Vector2 scrollPosition = Vector2.zero;
	Vector2 hingePosition = Vector2.zero;

	Vector2 dV = Vector2.zero;
	Vector2 dScrollV = Vector2.zero;
	/// <summary>
	/// Fling speed drops by this many units per second each second, e.g. 2500 stops in 2 seconds.
	/// </summary>
	float damperScroll = 1250.0f;
	
	
	public override void Start()
	{		
		base.Start();
		// If the file fails to open, the previous texts are kept.
		if( strPath != null ) setText(strPath);
	
		// Screen size over design size, e.g. a screen twice the design width gives rx 2.
		ry = Screen.height / csMobileHelper.DefaultScreenHeight;
		rx = Screen.width / csMobileHelper.DefaultScreenWidth;		
	}

	public void setText( string strPath ) 
	{
		// text title
		if( !txt.open( strPath ) ) return;
		if( txt.readScene(1 ) ) strTitle = txt.readWholeSceneText();		
		if( txt.readScene(10) ) strBody = txt.readWholeSceneText();

		// Slashes and newlines both separate action labels; each piece becomes one button.
		if( txt.readScene(11) ) strActions = txt.readWholeSceneText().Trim().Split(new char[]{'/','\n'});
		if( txt.readScene(12) ) strToggle = txt.readWholeSceneText();

		// -1 makes the next OnGUI measure the new body and reset the scroll.
		Height = -1;
	}

	public float calcHeight(string str, float width)
	{
		GUIContent cont = new GUIContent(str);
		GUIStyle body = Skin.GetStyle("Label");
		
		return body.CalcHeight(cont, width);
	}
	
	
	void UpdateTouch()
	{
		foreach( Touch t in Input.touches )
		{
			Vector2 posPointer = new Vector3(t.position.x/rx, t.position.y/ry);			
			// pointer in region
			if( region.Contains(posPointer) )
			{
				if( t.phase == TouchPhase.Began )
				{
					hingePosition = posPointer;
					dt = 0.0f;
					dV.Set(0,0);
					dScrollV.Set(0,0);
				}
				if( t.phase == TouchPhase.Moved )
				{
					Vector2 vOffset = posPointer - hingePosition;
					dt += Time.deltaTime;
					scrollPosition += vOffset;
					
					
					// A sample is taken on any movement, or after 0.05 s still, which feeds zero
					// and slows the estimate.
					if( vOffset != Vector2.zero || dt >= 0.05f )
					{ 
						// Running average weighting the new sample by a quarter, e.g. dV 0 and a
						// 10-unit move over 0.05 s (sample 200) gives dV 50.
						dV = (dV*3f + vOffset/dt)/ 4f;
						dt = 0.0f;
					}
					
					hingePosition = posPointer;
				}
				
				if( t.phase == TouchPhase.Ended )
				{
					hingePosition.Set(0,0);
					// The last drag velocity becomes the fling.
					dScrollV = dV;
				}
			}
		}	
		
	}
	public void Update()
	{
		if( Application.platform == RuntimePlatform.Android
		 || Application.platform == RuntimePlatform.IPhonePlayer )
		{
			UpdateTouch();
		}
		else
		{
			Vector2 posPointer = new Vector3(Input.mousePosition.x/rx, Input.mousePosition.y/ry);
			
			
			// pointer in region
			if( region.Contains(posPointer) )
			{
				if( Input.GetMouseButtonDown(0) || Input.GetButtonDown("Fire1") )
				{
					hingePosition = posPointer;
					
					dt = 0.0f;
					dV.Set(0,0);
					dScrollV.Set(0,0);
				}
				if( Input.GetMouseButton(0) )						
				{
					Vector2 vOffset = posPointer - hingePosition;
					
					dt += Time.deltaTime;
					scrollPosition += vOffset;
				
					if( vOffset != Vector2.zero || dt >= 0.05f )
					{
						dV = (dV*3f + vOffset/dt)/ 4f;
						dt = 0.0f;
					}					
					
					hingePosition = posPointer;
					// Returning while the button is held skips the fling step below.
					return;
				}
				else if( Input.GetMouseButtonUp(0) )
				{
					hingePosition.Set(0,0);				
					dScrollV = dV;
				}
			
			}
		}
		
			
		scrollPosition += dScrollV * Time.deltaTime;
		// Each axis decays towards zero separately and never overshoots.
		dScrollV.Set( Mathf.MoveTowards(dScrollV.x, 0, damperScroll*Time.deltaTime),
					Mathf.MoveTowards(dScrollV.y, 0, damperScroll*Time.deltaTime) );
	}
	
	public void OnGUI()
	{
		SetGUIMatrix();

		GUI.skin = Skin;

		
		// Title
		float w = 0;
		float vw, vh;
		float x = region.xMin, y=region.yMin;
		

		GUI.Box(new Rect(x, y-40, region.width, 30), strTitle);

		// Body
		if( strBody != null )
		{	
			GUI.Box(new Rect(region.xMin-2, region.yMin-2, region.width+4, region.height+4), string.Empty);
			

			// Width reserved for the vertical scrollbar and its margins, taken from the text
			// width.
			w = Skin.GetStyle("verticalslider").fixedWidth + Skin.GetStyle("verticalslider").margin.horizontal;
	
			// calc height
			if( Height == -1 )
			{
				Height = calcHeight( strBody, region.width-w );
				scrollPosition.Set(0,0);
				dScrollV.Set(0,0);
			}
			
			
			// scroll up limiting
			if( scrollPosition.y <= 0 )
			{
				scrollPosition.y = 0;
				dScrollV.y = 0;
			}
			// scroll down limiting
			vh = Height - region.height;
			if( vh > 0)
			{
				if( scrollPosition.y >= vh )
				{
					scrollPosition.y  = vh;
					dScrollV.y = 0;
				}
			}

			// The scroll view may hand back a changed position, which is kept.
			scrollPosition = GUI.BeginScrollView(region, scrollPosition,	new Rect(0, 0, region.width-w, Height)); 
			
			// begin scroll view
			GUI.Label(new Rect(0,0, region.width-w, Height), strBody );
			GUI.EndScrollView();
		}

		y += region.height + 4;


		// Actions
		if( strActions != null )
		{
			vw = 160.0f;
			// Buttons are right-aligned 160 apart, e.g. xMax 800 with two actions puts them at 492
			// and 652, each 136 wide.
			w = region.xMax - strActions.Length * vw + 12f;
			for( int i = 0; i < strActions.Length; i++ )
			{
				// create button
				if( GUI.Button(new Rect(w, y, vw-24, 50), strActions[i] ) )
				{
					// Scene 11 is reread so getIntArg reads the action arguments.
					txt.readScene(11);
					if( callback != null ) callback( txt.getIntArg(i), txt ); 
						else csGame.OnEventResult( txt.getIntArg(i), txt );
				}
				
				w += vw;
			}
			y += 50;
		} 


		// The label is prefixed with [V] when on and a bracketed full-width space when off.
		if( strToggle != null ) bToggle = GUI.Toggle(new Rect(x, y, region.width, 50), bToggle, (bToggle?"[V]":"[\u3000]")+strToggle);

		
	}
}
