/*
 * Fetches the inbox or the sent list from the server, parses each record into a Mail, and stacks
 * one csMailLine row per mail in a scroll view. The component stays disabled from request to
 * reply, and OnClick ignores presses while it is disabled. Row actions arrive through OnClick and
 * issue read, delete or reply requests. Their callbacks update the local list and set bDirty, and
 * Update then rebuilds the layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mail	{
	public string name;
	public string FID;
	public string strParam;

	public int id;
	public int nType;
	public int fromRID;
	public int toRID;
	public int nParam;
	public int bNew;
	public System.DateTime tmWhen;

	public csMailLine line;

	public Mail(int id, int fromRID, int toRID, int nType, int nParam, int bNew, int tmWhen, string strParam, string name, string FID) {
		this.id = id;
		this.fromRID = fromRID;
		this.toRID = toRID;
		this.nType = nType;
		this.nParam = nParam;
		this.name = name;
		this.FID = FID;
		this.bNew = bNew;
		this.strParam = strParam;
        // tmWhen is Unix seconds converted to local time. For example, 86400 is 2 January 1970
        // UTC.
        this.tmWhen = new System.DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(tmWhen).ToLocalTime();
	}
}

public class csMailList : csMobileHelper {
	
	public csScrollView viewMail;		// scroll areas

	// for Template
	public GameObject pfLine;

	public Mail selected;
	public csMsText strNotify;
	public csMailDialog root;

	/// <summary>
	/// True for the sent-list instance, which changes how records are read and which clicks are
	/// accepted.
	/// </summary>
	public bool bSent = false;

	// Use this for initialization
	override public void Start () {
		base.Start();
		Reload();
	}

	public void Reload() {
		if(csGame.theGame != null) {
			if(bSent)
				csGame.theGame.RequestSentMailList(OnParseAsp);
			else
				csGame.theGame.RequestMailList(OnParseAsp);

			csGame.theGame.ShowWait(true);
			// Kept disabled until OnParseAsp runs, which also stops OnClick from acting on a list
			// that is being replaced.
			enabled = false;
		}
	}

	List<Mail> mails = new List<Mail>();
	bool bDirty = true;
	// Update is called once per frame
	public void Update () {
		if(bDirty) {
			strNotify.gameObject.SetActive(mails.Count == 0);
	
			RedrawMails(viewMail);
			bDirty = false;
		}
	}

	void OnParseAsp(csTextFile asp){
		enabled = false;

		mails.Clear();
		viewMail.Clear();

		// Records are read only when scene 11 exists. Otherwise the list stays empty and Update
		// shows the notice.
		if(asp.readScene(11)) {
			while(asp.readNextScene()) {
				mails.Add(Read(asp));
			}
		}

		csGame.theGame.ShowWait(false);
		enabled = true;
		
		bDirty = true;
	}

	/// <summary>
	/// The sent list reads argument 1 as the recipient and uses the local player as the sender; the
	/// inbox does the reverse. The next three text lines are taken in order as message, name and
	/// picture ID.
	/// </summary>
	Mail Read(csTextFile asp) {
		return new Mail(asp.getIntArg(0),
		                bSent ? csGame.my.RID : asp.getIntArg(1),
		                !bSent ? csGame.my.RID : asp.getIntArg(1),
		                asp.getIntArg(2),
		                asp.getIntArg(3),
						asp.getIntArg(4),
						asp.getIntArg(5),
						asp.readNextLine(),
						asp.readNextLine(),
						asp.readNextLine()
						);
	}

	void RedrawMails(csScrollView view) {
		Vector3 vec = Vector3.zero;

		view.enabled = false;
		// The view is hidden and disabled while rows are moved.
		view.gameObject.SetActive(false);

		foreach (Mail eachMail in mails) {
			Transform t;
			if(eachMail.line != null)
				t = eachMail.line.transform;
			else
				t = CreateLine(pfLine, eachMail);

			t.parent = view.document;
			Vector3 size = csGraphics.GetBounds(t, true).size;
			// The first row sets a half-row offset. Each row then moves down by its own height, so
			// rows 2 units tall land at y -1, -3, -5 when the local scale is 1.
			if(vec.x == 0) {
				vec.y = size.y * view.document.worldToLocalMatrix.m11 / 2f;
				vec.x = size.x * view.document.worldToLocalMatrix.m00 / 2f;
			}
			vec.y -= size.y * view.document.worldToLocalMatrix.m11;
			t.localPosition = vec;
		}
		view.gameObject.SetActive(true);
		view.enabled = true;
		view.SetDirty();
	}

	void DeleteMail(int id) {
		Mail r = mails.Find(delegate(Mail match) {
			return match.id == id;
		});
		if(r != null) {
			if(r.line != null)
				Destroy(r.line.gameObject);

			// Keeps the global new and old mail counters in step with the removed entry.
			if(r.bNew > 0) csGame.nNewMail --;
			else		   csGame.nOldMail --;
			mails.Remove(r);
		}
		bDirty = true;
	}

	public Transform CreateLine(GameObject pf, Mail info) {
		GameObject go = (GameObject)Instantiate(pf);
		// Scales the new row by this list's world scale.
		go.transform.localScale *= transform.lossyScale.x;
		csMailLine view = go.GetComponent<csMailLine>();
		info.line = view;
		view.handler = this;
		view.UpdateInfo(info);
		return go.transform;
	}

	public override bool OnClick(int idButton, object param)
	{
		if(enabled == false) return false;
		// The sent list accepts only delete (-1) and reply (4).
		if(bSent && idButton != -1 && idButton != 4) return false;

		Mail mail = (Mail)param;
		switch(idButton)
		{
		// Row taps (0), proposal proceed (1) and proposal delete (3) only record the selection.
		default:
			selected = mail;
			break;

		// Proceeding on admin mail: the mail is marked read first. A reward is applied only when
		// the server's argument 3 is 1. Type 3 (Exp) passes 0 gold and 0 MS to UpdateBonus.
		case 2:
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestMailRead(mail.id, delegate(csTextFile src) {
				mail.bNew = 0;
				bDirty = true;
				if(src.getIntArg(3) == 1) {
					int nGold = mail.nType == 1 ? mail.nParam : 0;
					int nMS   = mail.nType == 2 ? mail.nParam : 0;
					csGame.theGame.UpdateBonus(nGold, nMS, delegate(int cbBonus) { 
						csGame.theGame.ShowWait(false);
						mail.line.bDirty = true;
					});
				} else {
					csGame.theGame.ShowWait(false);
				}
			});
			
			break;

		// Replies to the other party: the sender when this player is the recipient, and the
		// recipient otherwise.
		case 4: root.Reply(mail.name, csGame.my.RID == mail.toRID ? mail.fromRID : mail.toRID); break;
		
		case -1:
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestMailDelete(mail.id, delegate(csTextFile src) {
				csGame.theGame.ShowWait(false);
				// Removes the mail whose id the server returns, not the clicked id. An id that is
				// not found removes nothing but still triggers a redraw.
				DeleteMail(src.getIntArg(2));
			});
			break;
		}

		return true;
	}
}
