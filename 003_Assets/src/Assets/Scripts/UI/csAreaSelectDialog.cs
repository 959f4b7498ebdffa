/*
 * Shows a map of areas beside a rotating planet model and lets the player pick one to join. Start
 * asks the game for area data, stores its first line as a version string and builds one button per
 * listed area in a staggered grid. UpdateInfo reads csAreaSelectButton.focused, a static shared
 * with the buttons, and refreshes the room id, texts, captain hint and particle rates. It also
 * sets a target angle that Update eases the planet toward each frame. The go button joins the war
 * only when CanGo finds the focused area reachable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class csAreaSelectDialog : csDialog {
	const float CX = 0, CY = 1.15f;
	public UnityEngine.Object	pfAreaButton;
	public Transform mars;
	public csMsText	msInfo, msServer;
	public ParticleSystem	psRed, psBlue;
	List<csAreaSelectButton> areas = new List<csAreaSelectButton>();
	csCommandCenter		cc;
	Quaternion	qLook;
	Vector2		vEuler;
	string		strSVN;
	public csAdvHelpDialog captain;
	public static csAreaSelectDialog Create(csCommandCenter cc, Transform uiRoot) {
		GameObject	goDialog = (GameObject)GameObject.Instantiate(Resources.Load("UI/pfMCDialog_AreaSlect"), uiRoot.position, Quaternion.identity);
		csAreaSelectDialog dialog = goDialog.GetComponent<csAreaSelectDialog>();
		goDialog.transform.parent = uiRoot;
		dialog.cc = cc;
		return dialog;
	}
	public override void Start() {
		base.Start();
		if(csGame.theGame == null)	return;
		csGame.theGame.ShowWait(true);
		msMsg.UpdateText(csText.get(csText.Type.AREA_LOADING));
		// The first line of the reply is read before the scene list, so it becomes strSVN, which
		// is shown in every later info text.
		csGame.theGame.RequestAreaInfos(delegate(csTextFile asp) {
			strSVN	= asp.readNextLine();
			if(asp.readScene(100))	placeButtons(asp);
			csGame.theGame.ShowWait(false);
		});
	}
	void Update() {
		mars.localEulerAngles =  new Vector3(
			Mathf.LerpAngle(mars.localEulerAngles.x, vEuler.x, Time.deltaTime), 
			Mathf.LerpAngle(mars.localEulerAngles.y, vEuler.y, Time.deltaTime), 
			mars.localEulerAngles.z
		);
	}
	void placeButtons(csTextFile asp) {
		areas.Clear();
		while(asp.readNextScene()) {
			//	because the old layout, we need the transform
			int 	 id	= asp.getIntArg(0); 
			int		 i	= id%10; 
			int		 j	= id/10; 
			// The tens digit picks the row, alternating around zero: odd j goes up to (j+1)/2 and
			// even j goes down to -j/2. For id 41, i=1 and j=4, so the button is placed at column
			// 0, row -2.
			if(j!=0)	j = (j&1)==0 ? -j/2 : (j+1)/2;
			csAreaSelectButton	button	= placeButton(id, i-1, j);
			//	area's team
			button.idTeam	= asp.getIntArg(1);
			button.nDefLevel= asp.getIntArg(2);
			button.nLevel	= asp.getIntArg(3);
			button.nRed		= asp.getIntArg(4);
			button.nBlue	= asp.getIntArg(5);
			areas.Add(button);
		}
		// Default focus is the team's home area (1 or 7); if another team owns it, the fallback is
		// area 41 or 37.
		if(csAreaSelectButton.focused == null) {
			// focus on main world
			int idArea	= csGame.my.idTeam == 0 ? 1 : 7;
			csAreaSelectButton.focused	= areas.Find(delegate(csAreaSelectButton area) { return area.id == idArea; });
			if(csAreaSelectButton.focused.idTeam != csGame.my.idTeam)	idArea = csGame.my.idTeam==0?41:37;
			csAreaSelectButton.focused	= areas.Find(delegate(csAreaSelectButton area) { return area.id == idArea; });
			UpdateInfo();
		}
	}
	csAreaSelectButton placeButton(int id, int i, int j) {
		float	x	= -2.805f;
		float	w	= 0.93f;
		float	h	= 0.82f;
		// Odd rows are shifted right by half a button width, staggering the grid.
		x			+= w*(j&1)/2;
		GameObject	go	= (GameObject)Instantiate(pfAreaButton);
		go.transform.parent	 =	transform;
		go.transform.localPosition	= new Vector3(x+w*i, j*h+CY, -0.1f);
		go.transform.localScale		= Vector3.one;
		csAreaSelectButton button	= go.GetComponentInChildren<csAreaSelectButton>();
		button.id		= id;
		button.handler	= this;
		return button;
	}
	void updateCaptain(csText.Type help) {
		string[] helps	= csText.get(help).Split('/');
		captain.Refresh(helps[0], string.Format(helps[1], csAreaSelectButton.focused.id.ToString()));
	}
	void UpdateInfo() {
		csAreaSelectButton area	= csAreaSelectButton.focused;
		csGame.Server_RoomID	= area.id;
		// The info text has two '/'-separated forms, one for own-team areas and one for others,
		// filled with the level and the default level.
		msMsg.UpdateText(string.Format(csText.get(csText.Type.AREA_INFO).Split('/')[area.idTeam == csGame.my.idTeam ? 0 : 1], area.nLevel, area.nDefLevel));
		// captain
		if(CanGo()) {
			int enemies	= csGame.my.idTeam == 0 ? area.nRed : area.nBlue;
			// Areas 37 and 41 always get the look hint; own-team areas with no enemy markers get
			// join, and all others get fight.
			updateCaptain(area.id == 37||area.id==41 ? csText.Type.TRN_LOOK
				: csGame.my.idTeam == area.idTeam && enemies == 0 ? csText.Type.TRN_JOIN : csText.Type.TRN_FIGHT);
		}
		else {
			updateCaptain(csText.Type.TRN_CANNOTGO);
		}
		if(area) {
			Vector2	v	= area.GetLocation();
			// The location is mapped to angles: x spans a full turn and y spans half a turn around
			// its midpoint, both offset by 18 degrees.
			vEuler.y		= 360*v.x + 180 + 18;
			vEuler.x		= 180*(v.y-0.5f) + 18;
			msInfo.UpdateText("Area "+area.id+"\n@"+strSVN);
			msInfo.SetColor(csGame.my.idTeam == area.idTeam ? Color.green : area.idTeam < 0 ? Color.yellow : Color.red);
			// flag world
			psRed.emissionRate	= area.nRed / psRed.startLifetime;
			psBlue.emissionRate	= area.nBlue / psBlue.startLifetime;
		}
	}
	override public bool OnClick(int idButton, object param) {
		switch(idButton) {
		//	ports to fight
		case 300:
			if(CanGo())	cc.JoinWar();
			else {
				// can't arrive
				csSpotMessage.Create(new SystemNotifyMessage(csText.get(csText.Type.AREA_NOT_ACCESSIBLE), 3, false));
				// Returning false reports the click as unhandled when the area can't be reached.
				return false;
			}
			break;
		//	area selected
		default:
			UpdateInfo();
			break;
		}
		return true;
	}
	bool CanGo() {
		int myTeam	= csGame.my.idTeam;
		// check privilege : world's boss only for boss
		if(csAreaSelectButton.focused == null)	return false;
		int myArea	= csAreaSelectButton.focused.id;
		// The home area is always reachable for its own team.
		if(myTeam == 0 && myArea == 1 || myTeam == 1 && myArea == 7)	return true;
		foreach(csAreaSelectButton area in areas) {
			// area linked to current area who's in the same team?
			if(area.id == myArea && area.idTeam == myTeam
				// u're neighbor outside in the same team but stopped in another area? same distance
				|| area.idTeam == myTeam && CheckDistance(area, csAreaSelectButton.focused) < 1)	return true;
		}
		return false;
	}
	float CheckDistance(csAreaSelectButton b1, csAreaSelectButton b2) {
		return (b1.transform.position-b2.transform.position).magnitude;
	}
}
