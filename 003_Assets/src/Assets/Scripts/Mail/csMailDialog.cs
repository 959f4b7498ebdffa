/*
 * Runs the mail screen as three pages (inbox, compose and sent list) held in tabsRoot, with only
 * the page whose index matches the Page value kept active. Switches made through CallGroup push
 * the page being left onto a static stack, so button 999 can step back. Start empties that stack.
 * Reply fills the compose page and opens it. ReloadSentList refreshes the sent list and then shows
 * it, by popping back when it is the previous page.
 */
using UnityEngine;
using System.Collections;

public class csMailDialog : csDialog {

	public enum Page
	{
		MailBox,
		WriteMail,
		SentList,
	}

	/// <summary>
	/// Indexed by the Page value cast to int, so the array order must follow the enum order: inbox,
	/// compose, sent.
	/// </summary>
	public Transform[] tabsRoot;

	
	protected static string strDialogPrefab = "Mail/pfMCDialog_MailBox";
	private Page CurrentPage;
	/// <summary>
	/// Static, so the history belongs to the class rather than to one dialog.
	/// </summary>
	public static System.Collections.Stack history = new System.Collections.Stack();


	public static csMailDialog Create(MonoBehaviour root) {
		GameObject go = (GameObject)Instantiate(Resources.Load(strDialogPrefab));
		csMailDialog dialog = go.GetComponent<csMailDialog>();
		dialog.root = root;
		
		return dialog;
	}
	
	
	// Use this for initialization
	override public void Start () {
		base.Start();
		csGameHelper.ShowBanner(true);
		
		history.Clear();
		Tab2Group(Page.MailBox);
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		
		csGameHelper.ShowBanner(false);
	}
	
	public void Reply(string strTarget, int toRID) {
		tabsRoot[(int)Page.WriteMail].GetComponent<csWriteMail>().SetNewMail(strTarget, toRID);
		CallGroup(Page.WriteMail);
	}
	public void ReloadSentList() {
		tabsRoot[(int)Page.SentList].GetComponent<csMailList>().Reload();
		// Going back when the sent list is on top of the history keeps it from being pushed a
		// second time after a send.
		if(history.Count > 0 && (int)history.Peek() == (int)Page.SentList)
			ReturnGroup();
		else Tab2Group(Page.SentList);
	}

	void CallGroup(Page nTab) {
		// Reopening the current page pushes nothing, so the history holds no back step that leads
		// to the same page.
		if(CurrentPage != nTab)
			history.Push(CurrentPage);
		Tab2Group(nTab);
	}
	bool ReturnGroup() {
		if (history.Count > 0) {
			Tab2Group((Page)history.Pop());
			return true;
		}
		return false;
	}
	void Tab2Group(Page nTab) {
		CurrentPage = nTab;
		for(int j = 0; j < tabsRoot.Length; j++)
			tabsRoot[j].gameObject.SetActive(j == (int)nTab);
	}

	public override bool OnClick(int idButton, object param)
	{
		switch(idButton)
		{
		case 1:	CallGroup(Page.WriteMail);	return true;
		case 2:	CallGroup(Page.SentList);	return true;
		// Goes to the base handler only when the history is empty and there is nowhere to go back
		// to.
		case 999:
			if(ReturnGroup()) {
			    return true;
			}
			break;
		}

		return base.OnClick(idButton, param);
	}
}
