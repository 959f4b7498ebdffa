/*
 * Displays a string through either a SysFontText or a TextMesh, and picks between them in Awake:
 * the TextMesh is kept on Windows editor and player builds, and the SysFontText on other
 * platforms. UpdateText stores the new string, which AutoLineFeed may first wrap, and marks it
 * dirty. Update then sends the string and the box limits to the SysFontText once per change.
 * DoFadeEffect starts an alpha ramp that Update moves forward each frame, and the object is
 * deactivated when a fade-out ends. The size helpers turn renderer bounds into screen pixels using
 * the main camera.
 */
using UnityEngine;
using System;

public class csMsText : MonoBehaviour {
	public string strText;
	private bool bDirty = true;
	public csText.Type idText;
	 
	public SysFontText sft;
	public TextMesh tmDebug;

	private float tDuration = 1.0f;

	private const float fontScale = 0.0025f;

	/// <summary>
	/// Windows builds destroy the SysFontText object; every other platform destroys the TextMesh,
	/// clears the reference so the color and size helpers skip it, and enables the SysFontText.
	/// </summary>
	void Awake() {
		if ( Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer ) {
			if (sft) {
				Destroy ( sft.gameObject );
			}
		} else {
			if (tmDebug) Destroy (tmDebug.gameObject);
			tmDebug = null;
			if (sft) sft.gameObject.SetActive (true);
		}
	}

	void Start () {
		if ( sft )
			sft.SetRescaler( fontScale, fontScale );

		if ( idText != csText.Type.NONE )
			UpdateText(csText.get( idText ));
		bDirty = true;
	}
	

	public float fLimitBoxWidth, fLimitBoxHeight;

	int fFadeAction = 0; // 0 : none, 1 : fade in, -1 : fade out
	float tFade = 0;
	public int nLineFeed = 0;

	// Update is called once per frame
	void Update () {
		if ( bDirty ) {
			bDirty = false;
			_UpdateText();
		}

		// Example: with tDuration 2, after 0.5 s the alpha is 0.25 when fading in and 0.75 when
		// fading out.
		if ( fFadeAction != 0 ) {
			tFade += Time.deltaTime;
			float a = Mathf.Clamp( tFade / tDuration, 0, 1 );
			Color color = GetColor();
			color.a = fFadeAction == 1 ? a : 1 - a;
			SetColor( color );
			// Clamping lets a reach exactly 1, so the fade ends, and a finished fade-out also
			// hides the object.
			if ( a == 1 ) {
				if ( fFadeAction == -1 ) {
					gameObject.SetActive(false);
				}
				fFadeAction = 0;
			}
		}
	}

	/// <summary>
	/// Sets the starting alpha (0 for in, 1 for out) and activates the object so that Update runs
	/// the ramp from that value.
	/// </summary>
	public void DoFadeEffect(bool bIN, float tDuration = 1) {
		tFade = 0;
		this.tDuration = tDuration;
		Color color = GetColor();
		color.a = bIN ? 0 : 1;
		SetColor(color);
		fFadeAction = bIN ? 1 : -1;
		gameObject.SetActive(true);
	}

	public void OnLocaleChanged() {
		if ( idText != csText.Type.NONE ) {
			UpdateText( csText.get( idText ) );
		}
	}

	public MeshRenderer GetRenderer() {
		if ( sft )
			return sft.transform.GetComponent<MeshRenderer>();
		else
			return tmDebug.transform.GetComponent<MeshRenderer>();
	}

	public float GetPixelWidth() {
		if ( sft ) 
			return sft.TextWidthPixels;
		else {
			MeshRenderer ren = tmDebug.transform.GetComponent<MeshRenderer>();
			return ren.bounds.size.x * Camera.main.pixelWidth / Camera.main.orthographicSize; 
		}
	}

	public float GetPixelHeight() {
		if ( sft )
			return sft.getPixelSize().y;
		else {
			MeshRenderer ren = tmDebug.transform.GetComponent<MeshRenderer>();
			return ren.bounds.size.y * Camera.main.pixelHeight / Camera.main.orthographicSize; 
		}
	}

	public void SetColor(Color color) {
		if ( sft != null) sft.FontColor = color;
		if ( tmDebug != null) tmDebug.color = color;
	}

	/// <summary>
	/// The TextMesh color wins when both renderers exist, while SetColor writes to every renderer
	/// that is present.
	/// </summary>
	public Color GetColor() {
		if ( tmDebug != null ) 
			return tmDebug.color;
		else
			return sft.FontColor;
	}

	/// <summary>
	/// Converts the pixel width to world units with the main camera, then divides out the
	/// SysFontText scaler and the object's world scale to get the SysFontText pixel limit.
	/// </summary>
	public void SetWordWrap( int pixelWidth ) {
		if (sft) {
			float scaleX = Camera.main.ScreenToWorldPoint(new Vector3(pixelWidth, 0, 0)).x - Camera.main.ScreenToWorldPoint(Vector3.zero).x;

			sft.MaxWidthPixels = (int)(scaleX / sft.sysFontScaler.x / transform.lossyScale.x);
		}
	}

	/// <summary>
	/// Counts the lines as the number of newlines plus one; for "a\nb" the loop finds the newline
	/// at index 1, then none, and returns 2.
	/// </summary>
	public int GetLineCount() {
		int lpos = 0;
		int ncnt = 0;
		while ( lpos >= 0 ) {
			++ncnt;
			++lpos;
			lpos = strText.IndexOf('\n', lpos );
		}
		return ncnt;
	}

	/// <summary>
	/// Wraps text so each line's weighted width stays within charCount: characters above code 256
	/// weigh engcharlen (1, or 0.5 in the ru locale) and all others weigh 0.5. A space or
	/// punctuation mark records the last soft break point.
	/// </summary>
	public static string AutoLineFeed( string strNew, float charCount ) {
		float flen = 0f;
		float lenLastPos = 0f;
		float engcharlen = 1f;
		string strTemp = string.Empty;
		int icharLastPos = 0;
		if ( csLocale.getLocale() == csLocale.language.ru ) engcharlen = 0.5f;
		for ( int i = 0; i < strNew.Length; i++ ) {
			char c = strNew[i];
			flen += ( c > 256 ) ? engcharlen : 0.5f;
			if ( c == '\n' ) {
				flen = lenLastPos = 0;
				icharLastPos = i+1;
			} 
			// If the part after the last soft break fits in half a line, the newline is inserted
			// back at that break; otherwise a hard break goes before this character. Example: with
			// charCount 5 on "hello world", flen reaches 5.5 at 'd' and the tail after "hello " is
			// 2.5, so the newline goes after the space and flen becomes 2.5.
			if ( flen > charCount ) {
				if ( flen - lenLastPos <= charCount * 0.5f ) {
					strTemp = strTemp.Insert(strTemp.Length-(i-icharLastPos), "\n");
					icharLastPos++;
					flen -= lenLastPos;
					lenLastPos = 0;
				}
				else {
					strTemp += '\n';
					flen = 0;
					lenLastPos = 0;
					icharLastPos = i;
				}
			} else if (" ,.;:、。?!」".IndexOf(c) >= 0) {
				icharLastPos = i+1;
				lenLastPos = flen;
			}
			strTemp +=c;
		}
		return strTemp;
	}

	public void UpdateText( string strNew, float widthLimitPixel = 0, float heightLimitPixel = 0 ) {
		if (strNew != strText) {
			if (nLineFeed > 0)
				strText = AutoLineFeed(strNew, nLineFeed);
			else
				strText = strNew;
			bDirty = true;
		}
	}

	public bool IsUpdated() {
		if ( sft != null )
			return sft.IsUpdated();	
		return true;
	}

	/// <summary>
	/// A box limit replaces the stored limit only when it is positive, so a zero field keeps the
	/// earlier value.
	/// </summary>
	private void _UpdateText() {
		if (fLimitBoxWidth > 0)
			_wl = fLimitBoxWidth;
		if (fLimitBoxHeight > 0)
			_hl = fLimitBoxHeight;
		if (sft != null) {
			sft.SetMaxWidth(_wl, _hl);
			sft.Text = strText;
			sft.Update();
		}
	}

	/// <summary>
	/// Resets the rotation for a moment so the axis-aligned bounds give the unrotated width and
	/// height, then restores it.
	/// </summary>
	Vector2 GetNormalArea( Renderer ren ) {
		Quaternion q = ren.transform.rotation ;
		ren.transform.rotation = Quaternion.identity;
		Vector2 normal = new Vector2(ren.bounds.size.x, ren.bounds.size.y );
		ren.transform.rotation = q;
		return normal;
	}
	/// <summary>
	/// Projects both the size vector and the world origin to the screen and takes their absolute
	/// difference.
	/// </summary>
	public Vector2 GetNormalScreenSize( Renderer ren ) {
		Vector2 normal = GetNormalArea(ren);
		
		Vector3 normalVec = Camera.main.WorldToScreenPoint(new Vector3( normal.x, normal.y, 0 ));
		Vector3 centerVec = Camera.main.WorldToScreenPoint(Vector3.zero);
		
		return new Vector2( Mathf.Abs(centerVec.x - normalVec.x), Mathf.Abs(normalVec.y - centerVec.y));
	}

	float _wl,_hl;

}
