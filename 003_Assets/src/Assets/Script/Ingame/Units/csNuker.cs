/*
 * Drives a wheeled unit that has to come to a halt and play a transform animation before it can
 * launch a nuclear missile. A Nuke action moves the state from Truck to Wait4Stop, and NextFrame
 * brakes until speed drops under 0.1, then disables the component and plays the ready animation.
 * OnReady2Shoot enters Nuker and asks local input for a target, and OnCoordinateReceived fires the
 * missile locally or, as sync sender, broadcasts a NukeAt event. Any drive input or other accepted
 * action while in Nuker plays the reverse animation, and OnReady2Run returns the unit to Truck.
 */
using UnityEngine;

public class csNuker : csUnitBase
{

	public WheelCollider[] Wheels;
	public Transform[] tWheels;

	private enum State
	{
		Truck   = 0,	// can move
		Wait4Stop,		// waiting for stop
		Transform2Nuker,// transform
		Nuker,			// can launch nuclear rocket
		Transform2Truck	// transform
	}
	/// <summary>
	/// NextFrame applies drive forces only in Truck and Wait4Stop, and returns early in the other
	/// states.
	/// </summary>
	private State fSeizeState = State.Truck;
	private Vector3 posGroundZero;
	public Transform tMissilePod;
	/// <summary>
	/// Aux slot index of the pending nuke, used to check remaining charges and to pick fAuxModifier
	/// for the missile.
	/// </summary>
	int nUsingAux = 0;
	
	public override void AdjustCam (SmoothFollowAlign cam)
	{
		base.AdjustCam (cam);
		cam.distance = 12;
		cam.height = 8;
		cam.Targetheight = 4;
	}

	public override void Start ()
	{
		RotateSpeed = 20;
		base.Start ();
		ltq = 0;
		dzMuzzle = 0.3F;
		dCenter = 2.3F;
		MaxXAngleMuzzle = 10;

		// constraint unit moving
		rigidbody.centerOfMass = new Vector3(0, -0.1F, 0);
	}
	public override void OnDestroyed (int byRID)
	{
		base.OnDestroyed (byRID);
		for(int i=0; i< Wheels.Length; ++i)
		{
			Wheels[i].brakeTorque = float.MaxValue;
		}
	}
	public GameObject aniBody;
	public override void ProduceDestroyedEffect ()
	{
		csMobileHelper.ShowAnimation(aniBody, "Unit_NK_Destroy", true);
	}
	public override void CancelDestroyedEffect ()
	{
		csMobileHelper.ShowAnimation(aniBody, "Unit_NK_Destroy", false);
	}

	/// <summary>
	/// Nuke is handled entirely here and returns true without calling the base; any other action
	/// the base accepts also aborts a deployed nuker.
	/// </summary>
	public override bool DoAction (int nAux, Vector3 position)
	{
		var type = typeAux[nAux];
		
		if(type == Skill.Nuke)
		{
			NukeThem(nAux);
			return true;
		}
		
		if(base.DoAction(nAux, position) == true)
		{
			if(fSeizeState == State.Nuker)
			{
				CancelNuke();
			}
			return true;
		}
		return false;
	}

	void NukeThem (int nAux)
	{
		nUsingAux = nAux;
		// From Truck the request only starts the stop-and-deploy sequence, when already deployed
		// it reopens target selection, and in any other state a repeated request cancels.
		switch (fSeizeState) {
		case State.Truck:
			fSeizeState = State.Wait4Stop;
			nUsingAux = nAux;
			break;
		case State.Nuker:
			OnReady2Shoot ();
			break;
		default:
			CancelNuke ();
			break;
		}
	}

	void CancelNuke ()
	{
		fSeizeState = State.Transform2Truck;
		if(isLocalPlayer)
		{
			localInput.CancelMinimap();
		}
		// enabled stays false through the reverse animation; OnCoordinateReceived rejects targets
		// while it is false, and OnReady2Run sets it back.
		enabled = false;
		csMobileHelper.ShowAnimation(aniBody, "NUKER2015_ANI_02_BACK",true);
		
		if(csMobileHelper.bEffect)
		{
			tMissilePod.audio.Play();
		}
		ResetCam();
	}

	public void OnCoordinateReceived(Vector3 pos)
	{
		// Ignores coordinates that arrive after a cancel, or when the slot has no charges left.
		if(enabled == false || nLeftAux[nUsingAux]<=0)
		{
			return;
		}
		posGroundZero = pos;
		// Offline units fire directly; the sync sender force-commits its state before broadcasting
		// NukeAt; a sync receiver does nothing here.
		if(!isSyncObject)
		{
			ShootNuke();
			SkillUsed(nUsingAux, null);
		}
		else if(isSyncSender)
		{
			_CommitSync(true);
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.NukeAt, RID, pos, true);
			SkillUsed(nUsingAux, null);
		}
	}
	private csNuclearMissile ShootNuke()
	{
		var missile = (GameObject)Instantiate((GameObject)csArena.ResourceLoad("Units/Projectile/", "pfNuclearMissile"));
		missile.layer = (int)Layers.Projectile;
		missile.transform.position = tMissilePod.position;
		missile.transform.localRotation = Quaternion.identity;
		var m = missile.GetComponent<csNuclearMissile>();
		m.SetInfo(this, posGroundZero, fAuxModifier[nUsingAux]);
		csArena.theArena.AddNuclearWarning();
		if(isLocalPlayer)
		{
			camFollow.target = missile.transform;
		}
		return m;
	}

	public void OnReady2Shoot()
	{
		enabled = true;
		fSeizeState = State.Nuker;
		if(isLocalPlayer)
		{
			if(IsAlive == false || nLeftAux[nUsingAux]<=0)
			{
				return;
			}
			localInput.GetCoordinate(OnCoordinateReceived);
		}
	}
	/// <summary>
	/// Fires at the given position and consumes the charge without the enabled and charge checks
	/// that OnCoordinateReceived makes.
	/// </summary>
	public void ShootNuke (Vector3 position)
	{
		posGroundZero = position;
		ShootNuke ();
		SkillUsed(nUsingAux, null);
	}
	public void OnReady2Run()
	{
		enabled = true;
		fSeizeState = State.Truck;
	}
	
	override public void NextFrame (float tq, float ang)
	{
		switch(fSeizeState)
		{
		case State.Truck:
			break;
		case State.Nuker:
			// Any throttle or steering while deployed cancels, and no drive force is applied in
			// this state.
			if(tq != 0 || ang != 0)
			{
				CancelNuke();
			}
			return;
		case State.Wait4Stop:
			// While a Rush effect is active, the stop is postponed.
			if(IsSuffering(Skill.Rush)) return;
			
			// Above 0.1 speed it zeroes steering and calls Stop each frame; once nearly still it
			// starts the deploy animation and leaves Wait4Stop.
			if(_velocity > 0.1F)
			{
				ang = 0;
				Stop ();
			}
			else
			{
				enabled = false;
				fSeizeState = State.Transform2Nuker;
				csMobileHelper.ShowAnimation(aniBody, "NUKER2015_ANI_01_READY",true);
				if(csMobileHelper.bEffect)
				{
					tMissilePod.audio.Play();
				}
			}
			break;
		default:
			return;
		}
		ang *=RotateSpeed;

		float vTex = 0;
		// Steering with no throttle gives a forward torque of 1 when localInput exists, so the
		// truck can turn, and ltq keeps that value.
		if(ang!=0 && tq==0)
		{
			bf = 0;
			if(localInput != null)
			{
				tq = ltq = 1;
			}
		}
		// The sign of wheel 2's rpm times throttle decides braking: rpm 50 with tq -1 gives -50,
		// so bf becomes five times BaseTorque, while matching signs clear it.
		if(Wheels[2].rpm * tq < 0)
		{
			bf = BaseTorque * 5;
		}
		if(Wheels[2].rpm * tq > 0)
		{
			bf = 0;
		}
		
		// When braking and wheel 2 has stopped, the brake locks at float.MaxValue; with networked
		// input and no vertical axis, throttle is dropped too.
		if(bf != 0 && Wheels[2].rpm == 0)
		{ 
			if(netInput != null && netInput.vertical == 0)
			{
				tq = 0;
				ltq = 0;
			}
			bf = float.MaxValue;
		}
		
		foreach (WheelCollider w in Wheels)
		{
			w.brakeTorque = bf!=0? bf : GetWheelResist(w.rpm);
			w.motorTorque = GetActualTorque (w.rpm) * tq;
		}
		// The two front wheels steer toward the target angle, changing by at most 30 degrees per
		// second.
		ang = Mathf.MoveTowards(Wheels[0].steerAngle, ang, Time.deltaTime*30);
		Wheels[0].steerAngle = ang;
		Wheels[1].steerAngle = ang;

		vTex = Wheels[3].rpm;
		
		tWheels[0].parent.localEulerAngles = new Vector3(0, ang, 0);
		
		if(engineSound && csMobileHelper.bEffect)
		{
			engineSound.pitch = 1f + Mathf.Abs(vTex)*0.005F;
		}
		
		// The six wheel meshes spin from wheel 3's rpm; rpm times 6 is degrees per second, since
		// one revolution per minute is 360/60 = 6 degrees per second.
		for(int i=0; i< 6; ++i)
		{
			tWheels[i].Rotate(Vector3.right, vTex*6 * Time.deltaTime);
		}
	}
}
