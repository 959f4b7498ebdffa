/*
 * Creates the text-view dialog from a Resources prefab and routes its view's events. A dialog
 * result delegate that returns true consumes an event; otherwise the dialog closes and
 * csGame.OnEventResult decides the return value.
 */
using UnityEngine;

public delegate bool OnEventResult(int nResult, csTextFile src);

public class csTextView : csDialog {
	public csSimpleTextView view;

	protected static string strDialogPrefab = "UI/pfMCDialog_TextView";

	public static csDialog Create(MonoBehaviour root) {
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csTextView dlg = go.GetComponent<csTextView>();
		dlg.root = root;
		dlg.view.callback = dlg.OnEvent;
		return dlg;
	}

	public void setText(string strPath) {
		view.strPath = strPath;
		view.setText(strPath);
	}

	bool OnEvent(int nResult, csTextFile src) {
		if (OnDialogResultDelegate != null && OnDialogResultDelegate(nResult))
			return true;
		Close();
		return csGame.OnEventResult(nResult, src);
	}
}
