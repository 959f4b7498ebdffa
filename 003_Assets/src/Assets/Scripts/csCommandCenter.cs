/*
 * Drives a lobby scene with three areas: garage, information and transport. The camera Animator
 * stores the current area as an integer and the zoom state as a bool. OnClick changes these
 * values, and LateUpdate polls them every frame: it calls OnEnterArea once for each area change
 * and OnStay on every settled frame. The static unitFocused is the selected unit that the garage,
 * skill and avatar code all read. Start must run before anything else, because it caches the
 * Animator hashes, the query strings and the garage dialog position that later calls depend on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;

public class csCommandCenter : csMobileHelper {
	#region VARIABLES
	/// <summary>
	/// These values are written straight into the Animator's area parameter. Garage, Information
	/// and Transport form the cycle used by buttons 100/101 and by the modulo arithmetic in
	/// UpdateArea. uninitialzed only seeds lastArea, so that the first LateUpdate always fires
	/// OnEnterArea.
	/// </summary>
	private enum Area {
		Garage = -1,
		Information = 0,
		Transport = 1,
		uninitialzed = -2
	}

	[Header("Unit Focus")]
	public csPlayerInfo 		unitinfo;
	public GameObject			lightFocus;
	/// <summary>
	/// This is static, so GetFocusedUnitSkillName can read it without an instance. Most garage and
	/// skill methods use it without a null check.
	/// </summary>
	public static csUnitBase	unitFocused;
	/// <summary>
	/// Indexed only as 0..4 (loops of five and modulo 5), so this array needs at least five
	/// entries.
	/// </summary>
	public csUnitBase[]			units;
	
	[Header("Camera Control")]
	public Camera				mainCam;
	public Camera				uiCam;
	/// <summary>
	/// Set whenever the area or zoom changes. LateUpdate clears it once the Animator reaches a
	/// state tagged "ready", and OnStay is skipped while it is set.
	/// </summary>
	private bool 				bDirty = true;
	private Animator			camAnim;
	private int					hkZoom;
	private int					hkArea;
	private Area				lastArea = Area.uninitialzed;
	public csMsText 			msPrevArea;
	public csMsText 			msNextArea;
	public GameObject			goReturn;
	
	[Header("Information")]
	public TextMesh				txtGrade;
	public Transform			photo;
	public Transform			barExp;
	public Transform			flag;
	public csMsText 			msLevel;
	public csMsText 			msID;
	public csMsText 			msUserName;
	public csMsText 			msGold;
	public csMsText 			msElroRo;
	public csMsText 			msMail;
	public csMsText 			msQuery;
	public csAdvHelpDialog 		dlgInformation;
	/// <summary>
	/// Serves both as the index into strQuerys and as the offset from INT_HELP for the information
	/// help page. Buttons 21/22 move it and wrap it around.
	/// </summary>
	private int					nIndexInformation;
	private string[]			strQuerys;
	public csScrollText			news;
	
	[Header("Transport")]
	public csTransporter		transporter;
	public GameObject			btnEnter;
	public Transform			posMission;
	public csAdvHelpDialog 		dlgTransport;
	public csAreaSelectDialog	dlgArea;
	
	[Header("Garage")]
	public csMsText				msTextRepair;
	public Transform			uiGarage;
	public Transform			Xtra;
	public UnityEngine.Object	pfSkill;
	public UnityEngine.Object	pfResearch;
	public csAdvHelpDialog		dlgGarage;
	public csSkillCommand[]		skillCommands;
	private Vector3				defaultGaragePosition;
	/// <summary>
	/// The last repair cost shown. OnStay compares it with the current cost, so the garage text is
	/// rebuilt only when the cost changes.
	/// </summary>
	private int 				nDisplayedRepairMS;
	
	[Header("Misc. Dialog")]
	private csUpgradeSkillDialog dlgUpgradeSkill;
	public Transform			UIRoot;
	
	public AudioClip			bgm;
	
	public static csCommandCenter theCC;
	/// <summary>
	/// A one-shot request, consumed by OnStay while zoomed in the garage, to rebind the skill
	/// commands to unitFocused.
	/// </summary>
	private bool				bResetSkill;
	#endregion
	
	#region	MONO_BEHAVIOUR
	public override void Start() {
		theCC = this;
		if(csGame.theGame) {
			csGame.theGame.CrashPassed();
		}
		
		// Cached before ReselectDefault runs, because SelectAsDefault moves the dialog next to the
		// unit and the later zoom-out steps restore this position.
		defaultGaragePosition = dlgGarage.gameObject.transform.position;
		strQuerys = csText.get(csText.Type.QUERY_INT).Split('/');
		camAnim = mainCam.GetComponent<Animator>();
		// The hashes and camAnim must exist before ReselectDefault. SelectAsDefault reaches IsZoom
		// through RepairElroRo and UpdateRepairTime.
		hkZoom = Animator.StringToHash("bZoom");
		hkArea = Animator.StringToHash("nArea");
		csControl.loadSkillIcon();
		
		csGame.playBGM(bgm, this.transform.position);
		ReselectDefault();
		UpdateUserInfo();
		UpdateUnits();
		
		if(csGame.net != null) {
			// The room id is the team id plus 2. ChangeSide uses the same formula so that the room
			// follows the team.
			csGame.net.EnterRoom(csGame.my.idTeam + 2);
			csGame.net.cbTalk = csGame.theGame.OnNewsListener;
		}
		
		if(csArena.infoReturn != null) {
			csGame.theGame.ShowWait(true);
			// Readiness time grows with stars used: UsedStar * 0.144 * 3600 / 20 seconds. For 100
			// stars that is 100 * 25.92 = 2592 seconds.
			unitinfo.info.tmWhen = DateTime.UtcNow.AddSeconds(csArena.infoReturn.UsedStar * 0.144f * 3600f / 20f);
			csGame.theGame.LinkRoot();
			csGame.theGame.ShowInterstitial();
		}
		else {
			csGame.theGame.PrepareInterstitial();
		}
	}
	
	/// <summary>
	/// Only sets the parameter. LateUpdate notices the new area on a later frame and runs
	/// OnEnterArea from there.
	/// </summary>
	private void MoveTo(Area dst) {
		camAnim.SetInteger(hkArea, (int)dst);
		bDirty = true;
	}
	
	private Area GetArea() {
		return (Area)camAnim.GetInteger(hkArea);
	}
	
	/// <summary>
	/// Re-enables the Animator, because zooming in the garage disables it. The room hook runs after
	/// the bool is set and reads the area, which is unchanged.
	/// </summary>
	private void Zoom(bool bZoomIn) {
		bDirty = true;
		camAnim.SetBool(hkZoom, bZoomIn);
		camAnim.enabled = true;
		if(bZoomIn) {
			OnZoomInRoom();
		} else {
			OnZoomOutRoom();
		}
	}
	
	private bool IsZoom() {
		return camAnim.GetBool(hkZoom);
	}
	
	private bool isTag(string tag, int nLayer = 0){
		return camAnim.GetCurrentAnimatorStateInfo(nLayer).IsTag(tag);
	}
	
	private bool isName(string name, int nLayer = 0){
		return camAnim.GetCurrentAnimatorStateInfo(nLayer).IsName(name);
	}
	
	private void EnableNavigation(bool bEnable) {
		msPrevArea.transform.parent.gameObject.SetActive(bEnable);
		msNextArea.transform.parent.gameObject.SetActive(bEnable);
	}
	
	/// <summary>
	/// Level is a float. Its integer part picks the grade name and its fraction fills the
	/// experience bar. For 25.4: index clamp(24.4, 0, 23) gives 23, the suffix is " 1" (25 - 24),
	/// and the bar ratio is 0.4.
	/// </summary>
	public void UpdateUserInfo() {
		float nLevel = csGame.my.Level();
		string strGrade = (csText.get(csText.Type.FANCY_LEVEL_NAME).Split('/')[(int)Mathf.Clamp(nLevel - 1, 0, 23)]);
		if(nLevel >= 24) {
			strGrade += (" " + ((int)nLevel - 24));
		}
		msLevel.UpdateText(strGrade, 0f, 0f);
		msID.UpdateText("ID " + csGame.my.RID, 0f, 0f);
		msUserName.UpdateText(csGame.my.Name, 0f, 0f);
		barExp.renderer.material.SetFloat("_Ratio", nLevel - (int)nLevel);
		txtGrade.text = csGame.my.Grade();
		if(!string.IsNullOrEmpty(csGame.my.URL)) {
			// The picture loads asynchronously. The callback sets both the profile photo and the
			// cached profile texture.
			csGame.theGame.LoadPicture(csGame.my.URL, delegate(string url, Texture texture) {
				photo.renderer.material.mainTexture = texture;
				csGame.my.imgProfile = texture;
			});
		}
		// The "#,#0" format adds group separators, so 12345 becomes "12,345 G".
		msGold.UpdateText(string.Format("{0:#,#0} G", csGame.my.Gold), 0f, 0f);
		msElroRo.UpdateText(string.Format("{0:#,#0} MS", csGame.my.Purchased), 0f, 0f);	
		// Shown as new mail over total mail.
		msMail.UpdateText(csGame.nNewMail + "/" + (csGame.nNewMail + csGame.nOldMail), 0f, 0f);
	}

	/// <summary>
	/// Labels come from NAV_MENU1 plus a 0..2 offset. In Garage (-1) the previous label is (2)%3 =
	/// 2 and the next is (4)%3 = 1. In Transport (1) they are 1 and 0.
	/// </summary>
	private void UpdateArea() {
		
		int nArea = (int)GetArea();
		msPrevArea.UpdateText(csText.get(csText.Type.NAV_MENU1 + (nArea + 3) % 3), 0f, 0f);
		msNextArea.UpdateText(csText.get(csText.Type.NAV_MENU1 + (nArea + 5) % 3), 0f, 0f);
	}
	
	/// <summary>
	/// Empty means the ranking was not requested yet. While a request is pending it holds the
	/// loading text, and afterwards it holds the formatted list.
	/// </summary>
	private string strCacheRank = string.Empty;
	
	private void LateUpdate() {
		if(bDirty && isTag("ready", 0)) {
			bDirty = false;
			UpdateArea();
		}
		
		// Compared every frame, so OnEnterArea fires exactly once for each area change, including
		// the first frame.
		Area nNewArea = GetArea();
		if(nNewArea != lastArea) {
			OnEnterArea(nNewArea);
			lastArea = nNewArea;
		}
		
		if(!bDirty) {
			OnStay(nNewArea);
		}
		
		goReturn.SetActive(IsZoom());
		EnableNavigation(!IsZoom());
		
		// A counter rather than a flag. Each frame consumes one refresh, so N pending refreshes
		// are spread over N frames.
		if(csGame.nDirty > 0) {
			--csGame.nDirty;
			UpdateUserInfo();
			UpdateUnits();
			bResetSkill = true;
		}
	}

	/// <summary>
	/// Returns false when the click was ignored or refused.
	/// </summary>
	public override bool OnClick(int idButton, object param = null) {
		if(!enabled) {
			return false;
		}

		// While a tutorial runs, only the button it is waiting for is accepted.
		if(csTutorialManager.theInstance != null) {
			if(csTutorialManager.theInstance.btnWaiting == null || csTutorialManager.theInstance.btnWaiting.id != idButton) {
				return false;
			}
		}
		
		// Ids below 1000 close the upgrade dialog. Skill buttons 2000-2099 leave it open so that
		// ShowUpgradeSkillDialog can reuse it.
		if(idButton < 1000 && dlgUpgradeSkill) {
			dlgUpgradeSkill.Close();
		}
		
		switch(idButton) {
		// Toggles the zoom. Zooming in must pass CanEnter, but zooming out is always allowed.
		case -1:
			if(!IsZoom() && !CanEnter()) {
				return false;
			}
			Zoom(!IsZoom());
			break;
			
		case 10:
			csItemShopDialog.Create().defaultTab = 0;
			break;
		
		case 11:
			csItemShopDialog.Create().defaultTab = 1;
			break;
		
		case 12:
			csItemShopDialog.Create().defaultTab = 2;
			break;
			
		case 13:
			csItemShopDialog.Create().defaultTab = 3;
			break;
			
		case 14:
			csMailDialog.Create(this);
			break;
			
		case 15:
			csGame.theGame.ShowWait(true);
			// Forces an avatar upload, then zooms out only if the server accepted it and the unit
			// is fully ready.
			UpdateServerAvatar(true, delegate(int nResult) {
				if(nResult >= 0 && unitinfo.info.GetReadyRate() >= 1f) {
					Zoom(false);
				}
				else {
					csSimpleSpotSound.Create("ButtonFail");
				}
				csGame.theGame.ShowWait(false);
			});
			break;
			
		case 21:
			// Wraps backwards: with four queries, index 0 goes to 3.
			nIndexInformation--;
			if(nIndexInformation < 0) {
				nIndexInformation = strQuerys.Length - 1;
			}
			UpdateDialogText(csText.Type.INT_HELP + nIndexInformation);
			break;

		case 22:
			nIndexInformation++;
			if(nIndexInformation >= strQuerys.Length) {
				nIndexInformation = 0;
			}
			UpdateDialogText(csText.Type.INT_HELP + nIndexInformation);
			break;
		
		case 23:
			string 	url 	= "https://bbs.example/MobileBBS/Login.asp?param=";
			// The fields are separated by '\b' characters and then base64-URL encoded before being
			// appended to the address.
			string	query	= "9\b0\b" + csGame.my.RID + "\b" + csGame.myOrgName + "\b" + csLocale.getLanguage();
			query = csTextFile.StringToBase64URLSafe(query);
			csGameHelper.OpenBrowser(url + query, new Rect(0, 0, Screen.width * 0.9f, Screen.height * 0.9f), null);
			break;
			
		case 24:
			csRankView.Create(this);
			break;
			
		case 25:
			csYellDialog.Create(this);
			break;
		
		// Cycles forward Garage, Information, Transport and back to Garage. Case 101 cycles the
		// other way.
		case 100:
			Zoom(false);
			MoveTo(GetArea() == Area.Transport ? 
				Area.Garage : GetArea() + 1);
			break;
			
		case 101:
			Zoom(false);
			MoveTo(GetArea() == Area.Garage ? 
				Area.Transport : GetArea() - 1);
			break;
			
		case 200:
			// (i + 4) % 5 steps back one unit with wraparound, so index 0 selects unit 4.
			OnTargetChanged(units[(GetIndex() + 4) % 5]);
			SelectAsDefault();
			break;
			
		case 201:
			OnTargetChanged(units[(GetIndex() + 1) % 5]);
			SelectAsDefault();
			break;
			
		case 300:
			// JoinWar's result is returned directly, so a refused join reports the click as not
			// handled.
			return JoinWar();
		
		case 999:
			csOptionsDialog.Create(this);
			break;
			
		default:
			// Maps to a skill value by subtraction: button 2003 opens skill 3.
			if(idButton >= 2000 && idButton < 2100) {
				ShowUpgradeSkillDialog((csUnitBase.Skill)(idButton - 2000));
			}
			break;
		}
		return true;
	}
	
	/// <summary>
	/// The dialog is chosen by where typeHelp falls in the enum. From QUERY_STRING_BEGIN up to
	/// INT_HELP is transport (form 0), from INT_HELP up to ENG_HELP is information (form 2), and
	/// the rest is garage (form 1). The text is split on '/' into a title and a body that may hold
	/// format placeholders. Each call first disables the query buttons, and only the cases with a
	/// yes/no callback turn them back on.
	/// </summary>
	private void UpdateDialogText(csText.Type typeHelp) {
		csAdvHelpDialog dlgAdv = null;
		int nForm = 3;
		if(typeHelp < csText.Type.QUERY_STRING_BEGIN) {
			return;
		}

		if(typeHelp < csText.Type.INT_HELP) {
			nForm = 0;
			dlgAdv = dlgTransport;
		} else if(typeHelp < csText.Type.ENG_HELP) {
			nForm = 2;
			dlgAdv = dlgInformation;
		} else {
			nForm = 1;
			dlgAdv = dlgGarage;
		}
		
		dlgAdv.typeHelp = typeHelp;
		dlgAdv.EnableQuery(false, null);
		string[] temp = csText.get(typeHelp).Split('/');
		switch(typeHelp) {
		case csText.Type.TRN_REPORT:
			// Reads csArena.infoReturn, so it must run before OnEnterArea clears that field.
			temp[1] = string.Format(temp[1], csArena.infoReturn.Gold, csArena.infoReturn.Gadget, csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[(int)unitFocused.unitTag], csArena.infoReturn.UsedStar);
			break;
			
		case csText.Type.TRN_DESTROYED:
		case csText.Type.TRN_NOTREADY:
			temp[1] = string.Format(temp[1], csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[(int)unitFocused.unitTag]);
			break;
		
		case csText.Type.ENG_REPAIR:
			// The assignment records the cost being shown, so OnStay does not redraw at once.
			temp[1] = string.Format(temp[1], nDisplayedRepairMS = RepairElroRo());
			dlgGarage.EnableQuery(true, cbForceRepair);
			break;
			
		case csText.Type.ENG_VEHICLE_HELP:
			temp[1] = string.Format(temp[1], csText.get(csText.Type.GARAGE_UNITINFO).Split('/')[(int)unitFocused.unitTag]);
			break;
		
		case csText.Type.INT_TEAM_CHANGE:
			// Team change costs 1000 * (1 + UsedStar), capped at 10000. Three stars cost 4000, and
			// nine or more cost 10000.
			temp[1] = string.Format(temp[1], Mathf.Min(1000 * (1 + csGame.my.UsedStar), 10000));
			dlgAdv.EnableQuery(true, cbChangeSide);
			break;
		
		case csText.Type.INT_COMBAT:
			// The rank is stored zero-based and shown one-based.
			temp[1] = string.Format(temp[1], csGame.my.Win, csGame.my.Lose, csGame.my.Gadget, csGame.my.UsedStar, csGame.my.nRank + 1, csGame.my.Grade());
			break;
			
		case csText.Type.INT_BARTER:
			temp[1] = string.Format(temp[1], GadgetBarterRate(), csGame.my.Gadget);
			dlgAdv.EnableQuery(true, cbBarterGadget);
			break;
			
		case csText.Type.INT_RANK:
			// While the cache is empty, the first view starts a seven-entry request and shows the
			// loading text. parseRank later fills the cache and redraws.
			if(string.IsNullOrEmpty(strCacheRank)) {
				QueryRanking(7);
				strCacheRank = csText.get(csText.Type.AREA_LOADING);
			}
			temp[1] = string.Format(temp[1], strCacheRank);
			break;
		}
		
		dlgAdv.Refresh(temp[0], temp[1], nForm);
	}
	
	private void OnEnterArea(Area newArea) {
		// Hidden on every area change. OnStay shows it again when the garage is zoomed.
		uiGarage.gameObject.SetActive(false);
		switch(newArea) {
		case Area.Garage:
			if(unitFocused != null) {
				OnTargetChanged(unitFocused);
			} else {
				ReselectDefault();
			}
			dlgGarage.gameObject.transform.position = defaultGaragePosition;
			UpdateDialogText((RepairElroRo() == 0) ? csText.Type.GARAGE_HELP : csText.Type.GARAGE_REPAIR_HELP);
			break;

		case Area.Information:
			// If a battle result is pending on arrival in Information, the camera is sent on to
			// Transport with navigation hidden, and the report is shown there.
			if(csArena.infoReturn != null) {
				Zoom(false);
				MoveTo(Area.Transport);
				EnableNavigation(false);
			}
			UpdateFlag();
			UpdateDialogText(csText.Type.INT_HELP + nIndexInformation);
			break;

		case Area.Transport:
			if(csArena.infoReturn != null) {
				// Exactly 100 stars selects the perfect report. Clearing infoReturn afterwards
				// means the report is shown only once.
				UpdateDialogText((csArena.infoReturn.UsedStar == 100) ? csText.Type.TRN_REPORT_PERFECT : csText.Type.TRN_REPORT);
				csArena.infoReturn = null;
			} else {
				UpdateDialogText(csText.Type.TRN_HELP);
			}
			break;
		}
	}
	
	/// <summary>
	/// Runs every frame once bDirty is clear.
	/// </summary>
	private void OnStay(Area area) {
		switch(area) {
		case Area.Information:
			msQuery.UpdateText(strQuerys[nIndexInformation], 0f, 0f);
			break;
			
		case Area.Transport:
			btnEnter.SetActive(transporter.isIdle());
			break;
			
		case Area.Garage:
			// Called every frame, partly for its side effects: UpdateRepairTime refreshes the
			// countdown and the destroyed state.
			int nNewRepairMS = RepairElroRo();
			uiGarage.gameObject.SetActive(unitFocused != null && IsZoom());
			if(IsZoom()) {
				// With the Animator off, SmoothFollowAlign2 controls the camera while zoomed in
				// the garage.
				camAnim.enabled = false;
				mainCam.GetComponent<SmoothFollowAlign2>().target = unitFocused.transform;
				if(bResetSkill) {
					bResetSkill = false;
					ResetSkill(unitFocused);
				}
				// Redraws only on a change. When a repair finishes the cost drops to 0 and the
				// text switches to GARAGE_HELP_FORCE.
				if(nDisplayedRepairMS != nNewRepairMS) {
					nDisplayedRepairMS = nNewRepairMS;
					UpdateDialogText(nNewRepairMS > 0 ? csText.Type.GARAGE_REPAIR_HELP : csText.Type.GARAGE_HELP_FORCE);
				}
			}
			
			unitinfo.gameObject.SetActive(unitFocused != null);
			lightFocus.SetActive(unitinfo.unit != null);
			if(unitinfo.unit != null) {
				// A factor of 3 * deltaTime moves the light part of the remaining distance each
				// frame toward a point 10 units above the unit's center.
				lightFocus.transform.position = Vector3.Lerp(lightFocus.transform.position, unitinfo.unit.posCenter + 10f * Vector3.up, 3f * Time.deltaTime);
			}
			
			break;
		}
	}
	
	/// <summary>
	/// Only Transport is gated. The unit's readiness rate must reach 1 before zooming in is
	/// allowed.
	/// </summary>
	private bool CanEnter() {
		Area currentArea = GetArea();
		if(currentArea == Area.Transport) {
			if(unitinfo.info == null || unitinfo.info.GetReadyRate() < 1f) {
				UpdateDialogText(csText.Type.TRN_NOTREADY);
				csSimpleSpotSound.Create("Illegal", Vector3.zero);
				return false;
			} else {
				UpdateDialogText(csText.Type.TRN_HELP);
			}
		}
		return true;
	}
	
	/// <summary>
	/// In Transport, zooming in opens the area selector. In the garage it focuses the unit and
	/// hands the camera to SmoothFollowAlign2.
	/// </summary>
	private void OnZoomInRoom() {
		switch(GetArea()) {
		case Area.Transport:
			dlgArea = csAreaSelectDialog.Create(this, UIRoot);
			break;
		
		case Area.Garage:
			SelectAsDefault();
			camAnim.enabled = false;
			mainCam.GetComponent<SmoothFollowAlign2>().enabled = true;
			break;
		}
	}
	
	/// <summary>
	/// Undoes OnZoomInRoom: closes the selector, or restores the default unit, dialog position,
	/// text and Animator camera control.
	/// </summary>
	private void OnZoomOutRoom() {
		switch(GetArea()) {
		case Area.Transport:
			if(dlgArea) {
				dlgArea.Close();
			}
			break;
			
		case Area.Garage:
			ReselectDefault();
			if(dlgUpgradeSkill) {
				dlgUpgradeSkill.Close();
			}
			dlgGarage.gameObject.transform.position = defaultGaragePosition;
			UpdateDialogText(RepairElroRo() == 0 ? csText.Type.GARAGE_HELP : csText.Type.GARAGE_REPAIR_HELP);
			camAnim.enabled = true;
			mainCam.GetComponent<SmoothFollowAlign2>().enabled = false;
			break;
		}
	}
	#endregion
	
	#region TRANSPORT
	/// <summary>
	/// Base rate clamp(3 - level/10, 1, 2) plus a loss term clamp(Lose*5/(Win+Lose+1), 0, 1) using
	/// integer division, truncated, with a minimum of 1. At level 12 with 10 wins and 5 losses: 1.8
	/// + (25/16 = 1) = 2.8, which becomes 2.
	/// </summary>
	private int GadgetBarterRate() {
		return Mathf.Max(1, (int)(Mathf.Clamp(3f - csGame.my.Level() / 10f, 1f, 2f) + Mathf.Clamp(csGame.my.Lose * 5 / (csGame.my.Win + csGame.my.Lose + 1), 0, 1)));
	}
	
	private bool cbChangeSide(int nSelect) {
		// 1 confirms the change, and any other choice returns to the first information page. It
		// always returns true.
		if(nSelect == 1) {
			ChangeSide();
		}
		else {
			UpdateDialogText(csText.Type.INT_HELP);
		}
		return true;
	}
	
	private void ChangeSide() {
		csGame.theGame.ShowWait(true);
		// Teams are 0 and 1, so 1 - idTeam asks for the other one. If the callback reports an
		// unchanged team, it is treated as a resource shortage.
		csGame.theGame.ChangeTeam(1 - csGame.my.idTeam, delegate(int newTeam) {
			if(newTeam != csGame.my.idTeam) {
				csSimpleSpotSound.Create("SingleBraaam");
				csGame.my.idTeam = newTeam;
				csGame.theGame.UpdateFMSTopic();
				UpdateFlag();
				if(csGame.net != null) {
					csGame.net.EnterRoom(csGame.my.idTeam + 2);
				}
			}
			else {
				csGame.theGame.OnShortageOfResource(false);
			}
			csGame.theGame.ShowWait(false);
		});
	}


	public void QueryRanking(int n) {
		csGame.theGame.ShowWait(true);
		csGame.theGame.RequestRanking(0, n, parseRank);
	}
	
	/// <summary>
	/// The header scene 11 carries the player's current and last rank. Each later scene appends a
	/// grade name, derived from the level of its second argument, followed by the next text line.
	/// </summary>
	private void parseRank(csTextFile asp) {
		csGame.theGame.ShowWait(false);
		if(!asp.readScene(11)) {
			return;
		}

		csGame.my.nRank = asp.getIntArg(0);
		csGame.my.nLastRank = asp.getIntArg(1);

		string[] levels = csText.get(csText.Type.FANCY_LEVEL_NAME).Split('/');
		StringBuilder cacheRank = new StringBuilder(100);
		while(asp.readNextScene()) {
			cacheRank.AppendFormat("{2} {5}, ", asp.getIntArg(0), asp.getIntArg(4), 
									levels[Mathf.Clamp((int)Player.CalcLevel(asp.getIntArg(1)) - 1, 0, 23)],
									asp.getIntArg(2) + csText.get(csText.Type.RANK_KILL), 
									asp.getIntArg(3) + csText.get(csText.Type.RANK_DEATH), 
									asp.readNextLine());
		}
		
		strCacheRank = cacheRank.ToString();
		// Redraws only if the information dialog is still on the rank page.
		if(dlgInformation.typeHelp == csText.Type.INT_RANK) {
			UpdateDialogText(csText.Type.INT_RANK);
		}
	}
	
	public void UpdateFlag() {
		// Team 1 gets dark red, and every other team gets blue.
		flag.renderer.material.color = csGame.my.idTeam == 1 ? new Color(0.5f, 0f, 0f) : new Color(0f, 0.235f, 0.663f);
		// For this flag value the profile picture is used, or no texture when there is no URL. Any
		// other value loads Resources "imgFlag/<flag>".
		if(csGame.my.flag == 8099) {
			if(!string.IsNullOrEmpty(csGame.my.URL)) {
				csGame.theGame.LoadPicture(csGame.my.URL, delegate(string url, Texture texture) {
					flag.renderer.material.mainTexture = texture;
				});
			} else {
				flag.renderer.material.mainTexture = null;
			}
		} else {
			flag.renderer.material.mainTexture = (Texture)Resources.Load("imgFlag/" + csGame.my.flag);
		}
	}
	#endregion
	
	#region GARAGE
	/// <summary>
	/// Needs at least 10 gadgets. Returns true only when a sale request was sent; a shortage plays
	/// the fail sound and returns false.
	/// </summary>
	private bool cbBarterGadget(int nSelect) {
		if(nSelect == 1) {
			if(csGame.my.Gadget >= 10) {
				csGame.theGame.ShowWait(true);
				csGame.theGame.Sell10GadgetAsMS(GadgetBarterRate(), delegate(int nValue) {
					csSimpleSpotSound.Create("Operation");
					UpdateDialogText(csText.Type.INT_BARTER);
					csGame.theGame.ShowWait(false);
				});
				return true;
			}
			else {
				csSimpleSpotSound.Create("ButtonFail");
			}
		}
		return false;
	}
	
	/// <summary>
	/// Packs the unit tag into bits 24-31 and the three skill slots into bits 0-7, 8-15 and 16-23.
	/// Tag 2 with skills 3, 5, 1 gives 0x02010503. The value is uploaded when forced or when it
	/// differs from the stored avatar. Otherwise cb receives it at once, or -1 if the tag is
	/// invalid, and callers treat a negative value as failure.
	/// </summary>
	public void UpdateServerAvatar(bool bForce, csGame.OnInfoUpdated cb = null) {
		int nAvatarInfo = -1;
		
		if(csItemHelper.IsValid((int)unitFocused.unitTag)) {
			nAvatarInfo = (int)unitFocused.unitTag << 24 | (int)unitFocused.typeAux[0] | (int)unitFocused.typeAux[1] << 8 | (int)(unitFocused.typeAux[2]) << 16;
			if(bForce || csGame.my.Avatar != nAvatarInfo) {
				csGame.theGame.ChangeAvatar(nAvatarInfo, cb);
				return;
			}
		}

		if(cb != null) {
			cb(nAvatarInfo);
		}
	}
	
	/// <summary>
	/// Disabling the component makes OnClick refuse input during the 10-second wait before the
	/// scene loads.
	/// </summary>
	IEnumerator Transport(csGame.Scene newScene) {
		enabled = false;
		yield return new WaitForSeconds(10f);
		csGame.CallLevel(newScene, true);
	}
	
	/// <summary>
	/// Needs a Player on the unit, which UpdateUnits creates only for owned units, and both skill
	/// slots filled. On success the wait screen stays up while the warfare job is queued. On
	/// failure the transporter is reset.
	/// </summary>
	public bool JoinWar() {
		if(unitFocused.player == null) {
			return false;
		}
	
		if(unitFocused.typeAux[0] == csUnitBase.Skill.None || unitFocused.typeAux[1] == csUnitBase.Skill.None) {
			csDialog.Create(this, (Vector3.back * 2f), csText.get(csText.Type.GARAGE_WARN), csText.get(csText.Type.GARAGE_NOSKILL), csText.get(csText.Type.OK), null);
			return false;
		}
	
		Zoom(false);
		transporter.nextAction = csTransporter.Action.Fly;
		csGame.theGame.ShowWait(true);
		UpdateServerAvatar(true, delegate(int nResult) {
			if(nResult >= 0) {
				csGame.theGame.CrashSetPoint();
				csGame.MainJob.Enqueue(csGame.JOB.REQUEST_WARFARE);
			}
			else {
				transporter.reset();
				csGame.theGame.ShowWait(false);
			}
		});
		
		return true;
	}
	
	public void OnJoinWarLimited(bool bServerUpdate = false) {
		// Marshals the reset, the wait-screen removal and the notice onto the UI thread.
		csGame.theGame.RunOnUIThread(delegate() {
			transporter.reset();
			csGame.theGame.ShowWait(false);
			csSpotMessage.Create(new SystemNotifyMessage(csText.get(bServerUpdate ? csText.Type.INT_LIMIT_SERVER : csText.Type.INT_LIMIT), 5f, false));
		});
	}
	
	/// <summary>
	/// Converts the remaining seconds into 10-minute blocks, rounded up and clamped to 0..1000. 61
	/// seconds gives 1, 600 gives 1 and 601 gives 2.
	/// </summary>
	public int RepairElroRo() {
		return Mathf.Clamp(Mathf.CeilToInt(UpdateRepairTime() / 60f / 10), 0, 1000);
	}
	
	public void SelectAsDefault() {
		if(dlgUpgradeSkill) {
			dlgUpgradeSkill.Close();
		}
		
		// Places the garage dialog at a fixed offset from the unit, with depth forced to 45.
		Vector3 newPosition = unitFocused.transform.position + new Vector3(-3.23f, 3.59f, 0f);
		newPosition.z = 45f;
		dlgGarage.gameObject.transform.position = newPosition;
		unitinfo.SetMyUnit(unitFocused);
		UpdateDialogText(RepairElroRo() > 0 ? csText.Type.GARAGE_REPAIR_HELP_FORCE : csText.Type.GARAGE_HELP_FORCE);
	}
	
	private bool cbForceRepair(int nSelect) {
		// 1 pays the current cost. Declining returns to the repair page.
		if(nSelect == 1) {
			int nRequiredMS = RepairElroRo();
			csGame.theGame.ShowWait(true);
			csGame.theGame.RequestRepair((int)(unitFocused.unitTag), nRequiredMS, delegate(int resultItem) {
				csGame.theGame.ShowWait(false);
				UpdateDialogText(csText.Type.ENG_VEHICLE_HELP);
			});
		} else {
			UpdateDialogText(csText.Type.ENG_REPAIR);
		}
		
		return true;
	}
	
	public void ReselectDefault() {
		// The top byte of the saved avatar is the unit tag, as packed by UpdateServerAvatar. If no
		// unit matches, the focus is left unchanged.
		int idMech = csGame.my.Avatar >> 24;
		for(int i = 0; i < 5; ++i) {
			if((int)units[i].unitTag == idMech) {
				OnTargetChanged(units[i]);
			}
		}
		SelectAsDefault();
	}
	
	private int GetIndex() {
		for(int i = 0; i < 5; ++i) {
			if(units[i] == unitFocused) {
				return i;
			}
		}
		// Falls back to 0 when the focus is not in the array.
		return 0;
	}
	
	private void OnTargetChanged(csUnitBase focus) {
		// A null focus keeps the current unit but still requests a skill rebind.
		if(focus != null) {
			unitFocused = focus;
			mainCam.GetComponent<SmoothFollowAlign2>().target = focus.transform;
			if(dlgUpgradeSkill) {
				dlgUpgradeSkill.Close();
			}
		}
		bResetSkill = true;
	}
	
	/// <summary>
	/// Returns the repair seconds left, or 0 with no focus or no item. It also shows an mm:ss
	/// countdown only while zoomed, so 125 seconds shows "02:05".
	/// </summary>
	private int UpdateRepairTime() {
		int nLeftSecond = 0;
		if(unitFocused == null) {
			msTextRepair.gameObject.SetActive(false);
			return nLeftSecond;
		}
		
		ShopItem curItem = csItemHelper.GetItem((int)unitFocused.unitTag);
		if(curItem != null) {
			nLeftSecond = curItem.GetLeftSecond();
			msTextRepair.gameObject.SetActive(nLeftSecond > 0 && IsZoom());
			if(nLeftSecond > 0) {
				msTextRepair.UpdateText(string.Format("{0:00}:{1:00}", nLeftSecond / 60, nLeftSecond % 60), 0f, 0f);
			}
			// Keeps the destroyed effect in step with readiness. Health 0 and 1 act as markers, so
			// each effect starts or cancels once instead of every frame.
			if(curItem.GetReadyRate() <= 0f && unitFocused.health_point > 0f) {
				unitFocused.ProduceDestroyedEffect();
				unitFocused.health_point = 0f;
			} else if(curItem.GetReadyRate() > 0f && unitFocused.health_point == 0f) {
				unitFocused.CancelDestroyedEffect();
				unitFocused.health_point = 1f;
			}
		}
		return nLeftSecond;
	}
	
	public void UpdateUnits() {
		// Units without a shop item are left untouched. Owned ones unpack nParam into three skill
		// slots, in the same byte layout as the avatar's low 24 bits.
		foreach(csUnitBase mech in units) {
			ShopItem shopItem = csItemHelper.GetItem((int)mech.unitTag);
			if(shopItem != null) {
				int nParam = shopItem.nParam;
				mech.typeAux[0] = (csUnitBase.Skill)(nParam & 0xff);
				mech.typeAux[1] = (csUnitBase.Skill)((nParam >> 8) & 0xff);
				mech.typeAux[2] = (csUnitBase.Skill)((nParam >> 16) & 0xff);
				mech.player = new Player();
				mech.player.strSpec = csItemHelper.GetSpec(mech.unitTag);
				mech.name = csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[(int)mech.unitTag];
				if(mech.spec != null) {
					mech.spec.ApplySpecString(mech.unitTag, mech.player.strSpec, UnitSpec.Spec.AP, UnitSpec.Spec.idSkin);
					mech.name += UnitSpec.NameTag(mech);
				}
				mech.Reset();
			}
		}
		unitinfo.SetMyUnit(unitFocused);
	}
	
	/// <summary>
	/// Searches the mech's six available skills and returns -1 if the skill is not among them.
	/// </summary>
	public static int GetSkillIndex(int idMech, csUnitBase.Skill skill) {
		for(int i = 0; i < 6; ++i) {
			if(csSkillCommand.AvailSkills[idMech, i] == skill) {
				return i;
			}
		}
		return -1;
	}
	
	public bool IsInstalled(csUnitBase.Skill skill) {
		// Only the first two slots count; the third slot is shown separately through Xtra.
		return unitFocused.typeAux[0] == skill || unitFocused.typeAux[1] == skill;
	}
	
	public static string GetFocusedUnitSkillName(int idx) {
		return csText.get(csText.Type.GARAGE_UNITSKILL).Split('/')[(int)csSkillCommand.AvailSkills[(int)unitFocused.unitTag, idx]];
	}
	#endregion
	
	#region GARAGE - SKILL_INSTALL
	private void ResetSkill(csUnitBase unit) {
		foreach(csSkillCommand command in skillCommands) {
			command.SetUnit(unit);
		}
		// The third slot picks the Xtra texture.
		Xtra.renderer.material.mainTexture = (Texture)csControl.texSkills[(int)unit.typeAux[2]];
	}

	/// <summary>
	/// The skill must be one of the mech's six, and the research flag at that index decides. The
	/// first match wins.
	/// </summary>
	private bool isAvailableSkill(int newSkill) {
		int idMech = (int)unitFocused.unitTag;
		for(int i = 0; i < 6; ++i) {
			if(newSkill == (int)csSkillCommand.AvailSkills[idMech, i]) {
				return csGame.IsResearched(idMech, i);
			}
		}
		
		return false;
	}
	
	public bool OnUpdateSkill(int newSkill, int nSlot) {
		int count = 0;
		
		// 새로 선택하는 스킬이 현재 장착가능하지 않은 경우 리턴
		if(!isAvailableSkill(newSkill)) {
			return false;
		}
		
		// Empties any slot whose skill is no longer usable or equals the new one, so the same
		// skill never sits in both slots.
		for(int i = 0; i < 2; ++i) {
			if(!isAvailableSkill((int)unitFocused.typeAux[i]) ||
				(int)unitFocused.typeAux[i] == newSkill) {
				ClearSlot(i);
			}
		}
		
		// If more than two commands still report installed, both slots are cleared. Otherwise only
		// the target slot is cleared before the new skill is written.
		foreach(csSkillCommand command in skillCommands) {
			if(command.IsInstalled()) {
				count++;
			}
		}
		
		if(count > 2) {	// 이중 슬롯 초과
			ClearSlot(0);
			ClearSlot(1);
		}
		else {
			ClearSlot(nSlot);
		}
		
		if((int)unitFocused.typeAux[nSlot] == 0) {
			unitFocused.typeAux[nSlot] = (csUnitBase.Skill)newSkill; 
		}
		
		csGame.theGame.ShowWait(true);
		// An unforced upload, so the server is contacted only if the packed avatar changed. The
		// method returns true before that reply arrives.
		UpdateServerAvatar(false, delegate(int result) {
			foreach(csSkillCommand command in skillCommands) {
				command.SetUnit(unitFocused);
			}
			csSimpleSpotSound.Create("ButtonAction");
			csGame.theGame.ShowWait(false);
		});
		
		return true;
	}
	
	public void ResetSkillDefault() {
		// Restores the mech's first two available skills, then forces an upload.
		for(int i = 0; i < 2; ++i) {
			unitFocused.typeAux[i] = csSkillCommand.AvailSkills[(int)unitFocused.unitTag, i];
		}
		
		csGame.theGame.ShowWait(true);
		UpdateServerAvatar(true, delegate(int result) {
			csGame.theGame.ShowWait(false);
		});
	}
	
	private void ClearSlot(int nSlot) {
		// Uninstalls every command that shows this slot's skill before marking the slot empty.
		foreach(csSkillCommand command in skillCommands) {
			if(command.GetSkillType() == unitFocused.typeAux[nSlot]) {
				command.Install(false);
			}
		}
		unitFocused.typeAux[nSlot] = csUnitBase.Skill.None;
	}
	
	private void ShowUpgradeSkillDialog(csUnitBase.Skill skill = csUnitBase.Skill.Rush, bool bForce = false) {
		int idMech = (int)unitFocused.unitTag;
		if(dlgUpgradeSkill != null) {
			// An open dialog for the same mech is reused by switching its skill, unless bForce is
			// set. Otherwise it is closed and rebuilt from a temporary UnitSpec, and no dialog is
			// built when the spec string is null.
			if(bForce || dlgUpgradeSkill.idMech != (int)unitFocused.unitTag) {
				dlgUpgradeSkill.Close();
			} else {
				dlgUpgradeSkill.SetSkill(skill);
				return;
			}
		}
		string spec = csItemHelper.GetSpec(unitFocused.unitTag);
		if(spec == null) {
			return;
		}
		UnitSpec tempSpec = new UnitSpec();
		tempSpec.ApplySpecString(unitFocused.unitTag, spec, UnitSpec.Spec.AP, UnitSpec.Spec.idSkin);
		dlgUpgradeSkill = (csUpgradeSkillDialog)csUpgradeSkillDialog.Create(idMech, tempSpec);
		dlgUpgradeSkill.transform.parent = UIRoot;
		dlgUpgradeSkill.SetSkill(skill);
		dlgUpgradeSkill.SetCallBack(null);
	}
	#endregion
}
