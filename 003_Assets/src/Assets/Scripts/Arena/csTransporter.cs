/*
 * Drives a rigidbody transporter through a small state machine. Callers set nextAction directly or
 * call Hover or reset, and FixedUpdate acts on nextAction every physics step, setting Animator
 * parameters and adding forces. Landing hovers toward a height of -5 once the animator reaches
 * "StandBy". A ground hit while hovering switches to OpenCargo, which waits for the craft to
 * nearly stop, opens the cargo and returns to Idle. The Reset coroutine restores the pose captured
 * in Start and then lands again. Start must run first, since it assigns the animator and the hash
 * keys.
 */
using UnityEngine;
using System.Collections;

public class csTransporter : csMobileHelper
{
	public float fTrust=2400;
	float fPowerRatio=1;
	float fHoverHeight=30;
	// Animation Info
	Animator ani;
	/// <summary>
	/// Hashes of the Animator parameter names; they are computed once in Start and used for every
	/// SetFloat, SetBool and GetBool call.
	/// </summary>
	int hkTrust,hkLiftOff,hkCargoOpen;

	Vector3 posOrg;
	Quaternion qOrg;
	
	public enum Action {Idle,Reset,Landing,OpenCargo,LiftOff,Hover,Fly};
	public Action nextAction=Action.Idle;
	Action lastAction=Action.Idle;
	// Use this for initialization
	public override void Start ()
	{
		posOrg=transform.position;
		qOrg=transform.rotation;
		ani=GetComponent<Animator>();
		hkTrust=Animator.StringToHash("fTrust");
		hkLiftOff=Animator.StringToHash("bLiftOff");
		hkCargoOpen=Animator.StringToHash("bCargoOpen");
	}
	public void reset(){
		nextAction=Action.Idle;
		StartCoroutine("Reset");
	}
	/// <summary>
	/// Velocities are zeroed first, then the pose is restored one physics step later, and Landing
	/// is queued last.
	/// </summary>
	IEnumerator Reset(){
		rigidbody.velocity=Vector3.zero;
		rigidbody.angularVelocity=Vector3.zero;
		yield return new WaitForFixedUpdate();
		rigidbody.transform.position=posOrg;
		rigidbody.transform.rotation=qOrg;
		nextAction=Action.Landing;
	}
	bool isName(string name,int nLayer=0)
	{
		return ani.GetCurrentAnimatorStateInfo(nLayer).IsName(name);
	}
	bool isTag(string tag,int nLayer=0)
	{
		return ani.GetCurrentAnimatorStateInfo(nLayer).IsTag(tag);
	}

	public bool isIdle(){
		return nextAction==Action.Idle;
	}

	public void Hover(float targetHeight){
		fHoverHeight=targetHeight;
		fPowerRatio=1;
		ani.SetFloat(hkTrust,1);
		nextAction=Action.Hover;
	}
	/// <summary>
	/// The force uses the ratio before adjustment, so any change takes effect on the next step.
	/// Above the target the ratio moves halfway toward 0.25, below it halfway toward 1.5. For
	/// example, starting at 1 while above the target, it becomes 0.625 and then 0.4375.
	/// </summary>
	void Hovering()
	{
		float powerPrev=fPowerRatio;
		rigidbody.AddRelativeForce(Vector3.up*fTrust*fPowerRatio);
		if(transform.position.y>fHoverHeight){
			fPowerRatio=(fPowerRatio+0.25f)/2;
		}
		else fPowerRatio=(fPowerRatio+1.5f)/2;
		// If the predicted height five seconds ahead falls below -10, the ratio is recomputed from
		// powerPrev toward 1.5 instead. For example, powerPrev 0.625 gives 1.0625.
		if(rigidbody.position.y+rigidbody.velocity.y*5<-10)fPowerRatio=(powerPrev+1.5f)/2;
	}
	void FixedUpdate ()
	{
		bool bChanged=false;
		// bChanged is true only on the first step after nextAction changes, so the Landing and Fly
		// setup blocks run once per entry.
		if(nextAction!=lastAction){
			lastAction=nextAction;
			bChanged=true;
		}
		switch(nextAction){
		case Action.OpenCargo:
			ani.SetFloat(hkTrust,0);
			if(rigidbody.velocity.magnitude<0.1f){
				ani.SetBool(hkCargoOpen,true);
				csSimpleSpotSound.Create("ButtonAction",Vector3.zero);
				nextAction=Action.Idle;
			}
			break;
		case Action.LiftOff:
			if(ani.GetBool(hkCargoOpen)){
				ani.SetBool(hkCargoOpen,false);
			} else {
				if(isName("StandBy"))Hover(30);
			}
			break;
		case Action.Hover:
			Hovering();
			break;
		case Action.Reset:
			// reset() sets nextAction to Idle, so the Reset coroutine starts only once per
			// request.
			reset();
			break;
		case Action.Landing:
			if(bChanged){
				fHoverHeight=0;
				fPowerRatio=1;
				ani.SetBool(hkLiftOff,false);
				ani.SetFloat(hkTrust,1);
				ani.SetBool(hkCargoOpen,false);
			}
			if(isName("StandBy"))Hover(-5);
			break;
		case Action.Fly:
			if(bChanged){
				ani.SetBool(hkLiftOff,false);
				ani.SetFloat(hkTrust,1f);
			}
			if(ani.GetBool(hkCargoOpen)){
				ani.SetBool(hkCargoOpen,false);
			} else {
				// While the animator state is still tagged "cargo open", no force is applied.
				if(isTag("cargo open"))break;
				if(transform.position.y>5f){
					ani.SetBool(hkLiftOff,true);
					rigidbody.AddRelativeForce(Vector3.back*fTrust*2);
				}
				rigidbody.AddRelativeForce(Vector3.up*fTrust*1.5f);
			}
			break;
		}
	}

	void OnCollisionEnter(Collision col)
	{
		// Cargo opens only when a ground collision happens during Hover, which is the state that
		// both Landing and LiftOff end in.
		if(col.gameObject.layer==(int)csUnitBase.Layer.Ground && nextAction==Action.Hover){
			nextAction=Action.OpenCargo;
		}
	}
}
