/*
 * Text field that edits through the touch-screen keyboard. One static editing box and one static
 * keyboard are shared by all instances, so only one box edits at a time. Each OnGUI pass on the
 * editing box reads the keyboard text, trims it and cuts it to nMaxByte UTF-8 bytes. Done commits
 * the text through UpdateText, which shows it in msText and calls cbResult when it differs from
 * strDefault; cancel restores the shown text.
 */
using UnityEngine;

public class csMsInputBox : csMobileHelper {
	public delegate void OnCompleted(string strResult);

	public GUISkin skin;
	public string strMaking;
	public string strDefault = "";	
	
	public Transform uiBox;
	public csMsText msText;
	public int nMaxByte;
	public bool bMultiLine;

	private static csMsInputBox editing;
	private static TouchScreenKeyboard keyboard = null;

	public OnCompleted cbResult;

	void OnDestroy() {
		CloseKeyboard();
	}	
	
	public void UpdateText() {
		msText.UpdateText(strMaking, 0, 0);
		msText.gameObject.SetActive(true);		

		// cbResult fires only when the shown text differs from strDefault.
		if (cbResult != null && strDefault != msText.strText)
			cbResult(msText.strText);
	}	
	
	public void SetDefault(string txt) {
		strMaking = strDefault = txt;
		msText.UpdateText(strMaking, 0, 0);
		msText.gameObject.SetActive(true);
	}
	
	public int GetLength() {
		return msText.strText.Length;
	}

	/// <summary>
	/// Focusing commits the box that was editing before opening a new keyboard; unfocusing closes
	/// the keyboard only when no box is left editing.
	/// </summary>
	public void SetFocus(bool bFocus) {
		if (bFocus) {
			if (csMsInputBox.editing != null) {
				csMsInputBox.editing.UpdateText();
			}

			csMsInputBox.editing = this;
			keyboard = TouchScreenKeyboard.Open(editing.msText.strText, TouchScreenKeyboardType.Default, false, false, false, false, "");
		} else {
			if (csMsInputBox.editing == this)	csMsInputBox.editing = null;
			if (csMsInputBox.editing == null)	CloseKeyboard();
		}
	}
	
	public override bool OnClick(int idButton, System.Object param) {
		SetFocus(true);
		return true;
	}

	public void CloseKeyboard() {
		// With the keyboard open, it is only closed, without committing; a commit happens here
		// only when no keyboard exists but a box is still editing.
		if (keyboard != null) {
			keyboard.active = false;
			keyboard = null;
		} else 
			if (csMsInputBox.editing != null) {
				csMsInputBox.editing.UpdateText();
			}
		
		csMsInputBox.editing = null;
	}
	
	void OnGUI() {
		if (csTopmostDialog.instance)
			return;

		SetGUIMatrix();
		GUI.skin = skin;
		
		if (editing == this && keyboard != null) {
			// Runs each frame, so strMaking always holds the trimmed text cut to size.
			string txt = keyboard.text.Trim();
			strMaking = makeShort(txt, editing.nMaxByte);

			if (keyboard.wasCanceled) {
				strMaking = msText.strText;
				CloseKeyboard();
			} else if (keyboard.done) {
				UpdateText();
				CloseKeyboard();
			}
		}
	}

	private Rect GetRect(Transform ui) {
		Rect rc = new Rect();
		
		// Converts the renderer's world bounds into GUI coordinates through the inverse GUI matrix
		// and flips y against the 480 reference height.
		var zp = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.min));
		var zpM = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.max));
		rc.width = zpM.x - zp.x;
		rc.height = zpM.y - zp.y;
		rc.x = zp.x;
		rc.y = DefaultScreenHeight - zp.y - rc.height;
		
		return rc;
	}
	
	/// <summary>
	/// Drops characters from the end until the UTF-8 byte count fits, so "abc" with 2 bytes gives
	/// "ab" and multibyte characters are never split. If no prefix fits, for example an empty
	/// string or nBytes 0, raw is returned unchanged.
	/// </summary>
	private string makeShort(string raw, int nBytes) {
		char[] s = raw.ToCharArray();
		for (int i = s.Length; i > 0; i--) {
			if (System.Text.Encoding.UTF8.GetBytes(s, 0, i).Length <= nBytes) {
				return new string(s, 0, i);
			}
		}
		
		return raw;
	}
}
