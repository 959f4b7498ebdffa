/*
 * Builds a modal message box from a prefab, with a title, a message and a centred row of buttons
 * whose ids equal their array index, so a callback result of 0 means the first button. The newest
 * dialog is kept in the static instance. Each frame, Update resets the local scale to one.
 */
using UnityEngine;

public class csTopmostDialog : csDialog {
	public static csTopmostDialog instance = null;

	public static csTopmostDialog Create(MonoBehaviour root, Vector3 position, string strTitle, string strMsg, 
	                                     string[] strButton, csDialog.OnDialogResult callback = null) {
		GameObject go = (GameObject)Instantiate(Resources.Load("UI/pfTopMostDialog"), position, Quaternion.identity);
		csTopmostDialog dialog = go.GetComponent<csTopmostDialog>();
		dialog.msTitle.strText = strTitle;
		dialog.msMsg.strText = strMsg;
		dialog.root = root;
		// Spaces buttons 1.6 units apart and centres them on zero. Two buttons land at -0.8 and
		// 0.8, and one button lands at 0.
		float marginLeft = -(strButton.Length - 1) * 0.8f;
		for(int j = 0; j < strButton.Length; j++) {
			GameObject btn = (GameObject)Instantiate(Resources.Load("UI/txtCircleButton"));
			btn.transform.parent = go.transform;
			btn.transform.localPosition = new Vector3(marginLeft + j * 1.6f, -1.25f, -0.5f);
			btn.transform.localScale = Vector3.one * 1.2f;
			csSimpleButton csBtn = btn.GetComponent<csSimpleButton>();
			csBtn.handler = dialog;
			// The index becomes the button id, so callers test for result 0 to find the first
			// label.
			csBtn.id = j;
			csMsText csMS = btn.GetComponentInChildren<csMsText>();
			csMS.strText = strButton[j];
		}
		dialog.OnDialogResultDelegate = callback;

		dialog.SetLayer(dialog.transform);	// it needs recursive due to GUIText

		// Holds only the most recently created dialog.
		instance = dialog;
		return dialog;
	}

	public static csDialog Create(MonoBehaviour root, Vector3 position, string strTitle, string strMsg, 
	                                     string strButton, csDialog.OnDialogResult callback = null) {
		return Create(root, position, strTitle, strMsg, new string[]{strButton}, callback);
	}

	protected void SetLayer(Transform t) {
		t.gameObject.layer = this.gameObject.layer;
		for(int j = 0; j < t.childCount; j++)
			SetLayer(t.GetChild(j));
	}
	
	// Update is called once per frame
	void Update () {
		transform.localScale = Vector3.one;
	}
}
