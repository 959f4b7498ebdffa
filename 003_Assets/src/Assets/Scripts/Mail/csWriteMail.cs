/*
 * Edits the recipient and body of a new mail through the touch-screen keyboard, which OnGUI polls
 * each frame. Button 100 checks the draft and sends it, and the reply shows a result dialog and,
 * on success, reloads the dialog's sent list. The server callback sets bDirty, so Update redraws
 * the inputs on the next frame.
 */
using UnityEngine;

[System.Serializable]
public class csInputBox {
	/// <summary>
	/// Holds the draft text, which is copied to msText only when UpdateText runs.
	/// </summary>
	public string strMaking;
	public Transform uiBox;
	public csMsText msText;
	/// <summary>
	/// Limit on the draft's UTF-8 byte length, applied through makeShort.
	/// </summary>
	public int nMaxByte;
    public bool bMultiLine;

    public void UpdateText() {
        msText.UpdateText(strMaking, 0, 0);
		msText.gameObject.SetActive(true);
    }
}

public class csWriteMail : csMobileHelper {
	public GUISkin skin;
	public csInputBox[] inputs;

	private csInputBox editing;
	private TouchScreenKeyboard keyboard;
	public csMailDialog root;
	public int toRID = 0;

	private bool bDirty;

	void OnDestroy() {
		CloseKeyboard();
	}
	// Update is called once per frame
	void Update () {
		if(bDirty) {
			bDirty = false;
			updateDisplay();
			csGame.theGame.ShowWait(false);
		}
	}

	/// <summary>
	/// Input 0 is the recipient and input 1 is the body, so the array needs at least two entries. A
	/// nonzero toRID addresses the mail by number instead of by the typed name.
	/// </summary>
	public void SetNewMail(string strReceiver = "", int toRID = 0) {
		this.toRID = toRID;
		inputs[0].strMaking = strReceiver;
		inputs[1].strMaking = string.Empty;

		updateDisplay();
	}

	void updateDisplay() {
		foreach(csInputBox input in inputs) {
			input.UpdateText();
		}
	}

	/// <summary>
	/// Checks the displayed text rather than the draft. The recipient must be longer than 2
	/// characters and must not equal the player's own name, ignoring case. The body must not be
	/// empty, and the player needs at least 100 gold.
	/// </summary>
	bool IsMailCompleted() {
		if(inputs[0].msText.strText.Length <= 2) return false;
		if(inputs[1].msText.strText.Length == 0) return false;
		if(csGame.my.Name.ToUpper() == inputs[0].msText.strText.ToUpper()) return false;
		if(csGame.my.Gold < 100) {
			csTopmostDialog.Create(this,  Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY) + "\n< 100 Gold", csText.get(csText.Type.OK), delegate(int react) {
				return false;
			});
			return false;
		}
		return true;
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton) {
		default:
			// Any other id picks an input box. The box being left is redrawn first so that its
			// draft is not lost.
			if(idButton >= 0 && idButton < inputs.Length) {
				if(editing != null) editing.UpdateText();
				editing = inputs[idButton];
				keyboard = TouchScreenKeyboard.Open(editing.msText.strText, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
			}
			break;
		case 100:
			CloseKeyboard();
			
			if(IsMailCompleted() == false)
				return false;
		
			csGame.theGame.ShowWait(true);
			// A reply mail is sent to the number in toRID, and a new mail to the typed name.
			csGame.theGame.RequestMailWrite((toRID != 0 ? toRID.ToString() : inputs[0].msText.strText), inputs[1].msText.strText, delegate(csTextFile src) {
				bDirty = true;
				string strMessage = string.Empty;
				csGame.theGame.ShowWait(false);
				// Argument 3 below zero is an error code. Any other value is stored as the
				// player's new gold.
				switch(src.getIntArg(3)) {
				default:// send OK
					csGame.my.Gold = src.getIntArg(3);
					SetNewMail();
					// After a send, the first line of scene 11 fills the success message.
					src.readScene(11);
					strMessage = string.Format(csText.get(csText.Type.MAIL_SEND_OK), src.readNextLine());
					root.ReloadSentList();
					break;

				case -2:
				case -1:
					inputs[0].strMaking = string.Empty;
					inputs[0].msText.UpdateText(string.Empty, 0, 0);
					strMessage = csText.get(csText.Type.MAIL_SEND_FAILED);
					break;

				case -3:
					strMessage = csText.get(csText.Type.GARAGE_NOT_ENOUGH_MONEY);
					break;
				}
				
				csTopmostDialog.Create(this,  Vector3.zero, string.Empty, strMessage, csText.get(csText.Type.OK), delegate(int react) { 
					return false;
				});
			});
			break;
		}

		return true;
	}
	
	void CloseKeyboard() {
	    if ((keyboard != null) && keyboard.active) {
	        keyboard.active = false;
	        keyboard = null;
		}
		if(editing != null) editing.UpdateText();
		
		editing = null;
	}
	
	/// <summary>
	/// Truncates the trimmed keyboard text into the draft every frame. Cancel restores the last
	/// displayed text, and Done commits the draft.
	/// </summary>
	void OnGUI() {
		SetGUIMatrix();
		GUI.skin = skin;

		if (editing != null && keyboard != null) {
			editing.strMaking = makeShort(keyboard.text.Trim(), editing.nMaxByte);
			if (keyboard.wasCanceled) {
				editing.strMaking = editing.msText.strText;
				CloseKeyboard();
			}
			else if (keyboard.done)	{
                editing.UpdateText();
				CloseKeyboard();
			}
		}
	}

	/// <summary>
	/// Converts the renderer's world bounds to GUI coordinates and flips y, because GUI rectangles
	/// count from the top of the screen.
	/// </summary>
	Rect GetRect(Transform ui) {
		Rect rc = new Rect();
		Vector3 min, max;
		min = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.min));
		max = GUI.matrix.inverse.MultiplyPoint(Camera.main.WorldToScreenPoint(ui.renderer.bounds.max));
		rc.width = max.x - min.x;
		rc.height = max.y - min.y;
		rc.x = min.x;
		rc.y = DefaultScreenHeight - min.y - rc.height;
		return rc;
	}

	/// <summary>
	/// Returns the longest prefix that fits the byte limit. For example, "héllo" with a limit of 3
	/// gives "hé" (1 + 2 bytes).
	/// </summary>
	string makeShort(string raw, int nBytes) {
		char[] chars = raw.ToCharArray();
		for(int j = chars.Length; j > 0; j--) {
			if(System.Text.Encoding.UTF8.GetBytes(chars, 0, j).Length <= nBytes)
				return new string(chars, 0, j);
		}
		return raw;
	}
}
