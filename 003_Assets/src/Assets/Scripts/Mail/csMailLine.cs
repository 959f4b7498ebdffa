/*
 * Shows one mail as a row with sender, text, time and photo, plus delete, proceed and reply
 * buttons that are shown only when the mail's type, read flag and direction allow them. Button
 * presses route through OnClick to confirmation dialogs, and the confirmed action is forwarded to
 * the handler with the Mail. Setting bDirty makes Update redraw the row from info on the next
 * frame.
 */
using UnityEngine;

public class csMailLine : csSimpleButton {
	public Transform photo;
	public Transform back;
	public csMsText txtName;
	public csMsText txtMsg;
	public csMsText txtWhen;
	public GameObject goDelete;
	public GameObject goProceed;
	public GameObject goReply;

	public Mail info;
	[HideInInspector] public bool bDirty;

	public void UpdateInfo(Mail r) {
		info = r;
		if(r == null) return;
		
		// Read mail (bNew 0) is drawn at quarter alpha, and unread mail at full alpha.
		back.renderer.material.SetFloat("_Alpha", r.bNew == 0 ? 0.25f : 1f);
		string nick = r.name == string.Empty ? "…" : r.name;
		// Mail the local player sent shows the recipient's number above the name.
		if(r.fromRID == csGame.my.RID)
			nick = "To : (#" + r.toRID + ")\n" + nick;
		txtName.UpdateText(nick, 0, 0);
		txtMsg.UpdateText(info.strParam, 0, 0);
		// Mail from before today shows its date, and mail from today shows only its time.
		txtWhen.UpdateText(r.tmWhen.CompareTo(System.DateTime.Today) < 0 ? r.tmWhen.ToShortDateString() : r.tmWhen.ToShortTimeString(), 0, 0);
		
		// The photo is loaded only when a picture ID is present, and the texture is applied when
		// the callback fires.
		if(r.FID != null && r.FID.Length > 0) {
			csGame.theGame.LoadPicture(r.FID, delegate(string fid, Texture tex) {
				photo.renderer.material.mainTexture = tex;
			});
		}

		goDelete.SetActive(IsDeletable());
		goProceed.SetActive(IsProceedable());
		goReply.SetActive(IsReplyable());
	}

	bool IsProposal() { return info.nType == 200; }
	/// <summary>
	/// Own sent mail can be deleted only while bNew is 1. Types 1 to 3 can be deleted only once
	/// read, types 201 and 202 never, and types 0, 100 and any other type always.
	/// </summary>
	bool IsDeletable() { 
		if(info.fromRID == csGame.my.RID) {
			return info.bNew == 1;
		}
		else if(info.nType == 0 || info.nType == 100) {
			return true;
		} else if(info.nType >= 1 && info.nType <= 3) {
			return info.bNew == 0;
		} else if(info.nType == 201 || info.nType == 202) {
			return false;
		}
		return true;
	}
	bool IsReplyable() {
		// Mail with a sender number of 0 or 1 cannot be replied to.
		return info.fromRID > 1;
	}
	bool IsProceedable() { 
		// Only received mail qualifies: unread mail of types 1 to 3, or any type-200 proposal.
		return info.fromRID != csGame.my.RID && ((info.nType >= 1 && info.nType <= 3 && info.bNew > 0) || info.nType == 200); 
	}
	void OnDelete() {
		csTopmostDialog.Create(this, Vector3.zero, csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.MAIL_CONFIRM_DELETE), 
							   new string[]{csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL)}, 
		delegate(int result) {
			// Result 0 is the first button, OK. A proposal is forwarded as id 3 and other mail as
			// -1.
			if(result == 0 && handler) {
				handler.OnClick(IsProposal() ? 3 : -1, info);
			} 
			return false;
		});
	}

	void OnProceed() { 
		string strReward = string.Empty;
		// The text holds two message formats split by '/': index 0 is used for mail of types 1 to
		// 3 and index 1 for proposals.
		string[] src = csText.get(csText.Type.MAIL_CONFIRM_PROCEED).Split('/');
		switch(info.nType) {
		// For example, type 1 with nParam 500 gives "500 G". Any type other than 1 to 3 leaves the
		// reward empty.
		case 1:	strReward = info.nParam + " G";		break;
		case 2:	strReward = info.nParam + " MS";	break;
		case 3:	strReward = info.nParam + " Exp";	break;
		}

		string strMessage = string.Format(src[IsProposal() ? 1 : 0], strReward);
		csTopmostDialog.Create(this, Vector3.zero, csText.get(IsProposal() ? csText.Type.MAIL_PROPOSAL : csText.Type.MAIL_ADMIN), strMessage, 
		                       new string[]{ csText.get(csText.Type.OK), csText.get(csText.Type.CANCEL)}, 
		delegate(int result) {
			if(result == 0 && handler) {
				// A confirmed proposal is forwarded as id 1 and other mail as id 2.
				handler.OnClick(IsProposal() ? 1 : 2, info);
			} 
			return false;
		});
	}

	void OnReply() { 
		// Id 4 asks the handler to open the compose page addressed to the other party.
		handler.OnClick(4, info);
	}


	// Update is called once per frame
	override public void Update () {
		// Redraws here from a flag because handlers such as the list's reward callback mark the
		// row rather than redraw it directly.
		if(bDirty) {
			UpdateInfo(info);
			bDirty = false;
		}
		base.Update ();
	}

	protected override void OnClick() {
		if(handler)
			handler.OnClick(0, info);
	}
	
	public override bool OnClick(int idButton, object param) { 
		switch(idButton) {
		// Every action re-checks its own condition, so a press that arrives while its button is
		// not allowed returns false.
		case -1:	if(!IsDeletable() ) return false; OnDelete();	break;
		case  1:	if(!IsProceedable()) return false; OnProceed();	break;
		case  2:	if(!IsReplyable()  ) return false; OnReply();	break;
		}

		return base.OnClick(idButton, param);
	}

	protected override void OnDown() {
		// While the row is held down, the time replaces the name, and OnUp swaps them back.
		txtName.gameObject.SetActive(false);
		txtWhen.gameObject.SetActive(true);
		base.OnDown();
	}

	protected override void OnUp() {
		txtName.gameObject.SetActive(true);
		txtWhen.gameObject.SetActive(false);
		base.OnUp();
	}
}
