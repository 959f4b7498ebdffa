/*
 * Runs a single persistent tutorial. When nSubStep is -1, Update opens a help dialog for the step,
 * and the user's reaction sets nSubStep to 0. InCC then enables only buttons matching
 * idWaiting[nStep][nSubStep] and advances half a second after the awaited button is released.
 * Entering the arena forces step 7, steps 7–9 advance on game conditions, and the player's unit
 * dying jumps to step 11. Steps 10–12 end after a reaction; the "Tutorial" pref is cleared except
 * from step 11.
 */
using UnityEngine;

public class csTutorialManager : csMobileHelper
{
	public static csTutorialManager theInstance=null;
	int nStep=0;
	csAdvHelpDialog dlg;
	[HideInInspector]
	public csSimpleButton btnWaiting;

	float tAction=0;
	int[][] idWaiting={	null, 
						new int[]{-1},
						new int[]{22,-1},
						new int[]{101},
						new int[]{-1,201,15},
						new int[]{101,-1},
						new int[]{300},
						null,
						null,
						null,
						null, null, null};
	int nSubStep=-1;
// Unity Engine
	// Attached with new GameObject
	public override void Awake(){
		// The pref defaults to 1, so the tutorial runs until it is set to 0. A second instance
		// destroys itself.
		if(PlayerPrefs.GetInt("Tutorial",1)==0 || theInstance!=null){
			Destroy(gameObject);
			return;
		}
		// Returning from the arena resumes at step 10.
		if(csArena.infoReturn!=null){
			nStep=10;
			nSubStep=-1;
		}
	}

	override public void Start ()
	{
		theInstance=this;
		DontDestroyOnLoad(this);
		base.Start();
	}
	
	void Update ()
	{
		// No button gating happens on the frame a dialog is created.
		if(dlg==null&&nSubStep==-1){
			dlg=csAdvHelpDialog.Create(nStep+csText.Type.TUTORIAL1,3,OnUserReact);
			return;
		}
		InCC();
		if(csArena.theArena){
			if(nStep<7){
				nStep=7;
				nSubStep=-1;
			}
			if(csArena.theArena.myUnit!=null && csArena.theArena.myUnit.IsAlive==false){
				nStep=11;
				nSubStep=-1;
			}

			ProgressSubstep();
		}
	}
	bool CanClick(csSimpleButton cs){
		// Dialog buttons are always clickable, and a null row allows every button.
		if(idWaiting[nStep]==null||cs.handler==dlg)return true;
		// Button 300 on the area dialog is allowed, and focused, only when the focused area
		// belongs to the player's team.
		if(idWaiting[nStep][nSubStep]==300
		&& cs.handler==csCommandCenter.theCC.dlgArea){
			bool returnValue = (csAreaSelectButton.focused!=null && csGame.my.idTeam==csAreaSelectButton.focused.idTeam);
			if(csCommandCenter.theCC.dlgArea!=null 
				&& csAreaSelectButton.focused!=null 
				 && cs.id==300)
				{
					csInputHelper.theInstance.FocusButton((csGame.my.idTeam==csAreaSelectButton.focused.idTeam)?cs:null);
					return returnValue;
				}
			return true;
		}
		if(cs.gameObject.activeInHierarchy && cs.id==idWaiting[nStep][nSubStep]){
			cs.enabled=true;
			if(csInputHelper.theInstance.FocusButton(cs)){
				btnWaiting=cs;
				return true;
			}
		}
		return false;
	}
	void EnableAllButtons(bool bEnable){
		foreach(csSimpleButton item in csSimpleButton.instances)
		item.enabled=bEnable;
	}
	void InCC(){
		if(dlg!=null||nSubStep<0)return;
		// A tAction of 0 means the awaited button has not been pressed, so gating is refreshed
		// only then.
		if(tAction==0){
			foreach(csSimpleButton cs in csSimpleButton.instances){
				if(CanClick(cs)){
					cs.enabled=true;
				} else cs.enabled=false;
			}
		}
		// tAction is refreshed on every frame the button is held, so the 0.5 s delay counts from
		// the last held frame.
		if(btnWaiting==null)ProgressSubstep();else
		if(btnWaiting.react.on){
			tAction=Time.time;
		} else {
			if(tAction>0&&btnWaiting.enabled){
				btnWaiting.enabled=false;
				csInputHelper.theInstance.FocusButton(null);
			}
			if(tAction>0&&tAction<Time.time-0.5f){
				tAction=0;
				ProgressSubstep();
			}
		}
	}

	void OnTutorialFail()
	{
		nStep=11;
		nSubStep=-1;
	}
	/// <summary>
	/// Cases that return keep the current substep. break falls through to the increment. For
	/// example, step 2 has the row {22,-1}: substep 1 becomes 2, which reaches the length 2, so the
	/// flow moves to step 3 with substep -1 and a new dialog.
	/// </summary>
	void ProgressSubstep(){
		switch(nStep){
		case 4:
			if(nSubStep!=1)break;
			if(csCommandCenter.theCC.unitinfo.unit.unitTag!=csUnitBase.Type.MZ)return;
			if(csCommandCenter.theCC.RepairElroRo()>0){
				OnTutorialFail();
				return;
			}
			break;
		case 6:
			if(csCommandCenter.theCC.dlgArea!=null 
				&& csAreaSelectButton.focused!=null 
				&& csGame.my.idTeam==csAreaSelectButton.focused.idTeam)
				break;
			return;
		case 7:
			if(csArena.theArena.AmITriggerRefinery()){
				nStep=8;
				nSubStep=-1;
			}
			return;
		case 8: // Move mech to refinery and gathare
			if(csArena.theArena.myUnit!=null)csArena.theArena.myUnit.Stop();
			if(csArena.infoReturn!=null&&csArena.infoReturn.Gold>0 && nSubStep>=0){
				nStep=9;
				nSubStep=-1;
			}
			return;
		case 9: // Back to CommandCenter
			if(csCommandCenter.theCC!=null){
				nStep=10;
				nSubStep=-1;
			}
			return;
		case 10:
		case 11:
		case 12: // last steps wait for the user's reaction
			return;
		}
		nSubStep++;
		// The success sound plays only while no dialog is open.
		if(dlg==null){
			csSimpleSpotSound.Create("Good",Vector3.zero);
		}
		if(idWaiting[nStep]==null ||nSubStep>=idWaiting[nStep].Length){
			nStep++;
			nSubStep=-1;
		}
	}
	// true accepts user's reaction
	bool OnUserReact(int key){
		// A negative key before step 10 jumps straight to step 12.
		if(key<0&&nStep<10){nStep=12;return true;}
		if(nStep>=10){
			if(nStep!=11)PlayerPrefs.SetInt("Tutorial",0);
			EnableAllButtons(true);
			Destroy(gameObject);
		} else {
			// Substep 0 starts gating on the step's first awaited id.
			nSubStep=0;
		}
		return false;
	}
}
