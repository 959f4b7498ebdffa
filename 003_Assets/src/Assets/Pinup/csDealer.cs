/*
 * Runs a wheeled unit whose walk clip follows its drive wheel and whose Scorch skill fires napalm
 * guided missiles. DoAction picks targets, adds a Scorch effect sized 0.2 per shot, and stores the
 * shot count. NextFrame then releases shots as the effect's tDuration allows. Each shot sends a
 * net event unless this copy is a sync receiver, spends one aux charge, and advances the outlet
 * index. The rest of NextFrame sets motor, brake and turn from the wheel, and eases the idle walk
 * clip to a rest pose.
 */
using UnityEngine;

public class csDealer : csUnitBase
{
    /// <summary>
    /// This normalized time of the walk clip is the standing pose; Start parks the clip here, and
    /// idle frames ease back to it.
    /// </summary>
    const float stopFrame = 0.6f;

	public WheelCollider wheelEngine;
	public GameObject pfNapalm;
	public Transform[] outlets;
	int nNapalmLeft;
    int nOutletOrder = 0;
	int nScorchingAux;

    public csUnitBase[] targets;
    public AnimationState walkState;

    public override void AdjustCam(SmoothFollowAlign cam)
    {
        base.AdjustCam(cam);
        cam.distance = 13f;
        cam.height = 9f;
        cam.Targetheight = 6f;
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed( byRID );

		wheelEngine.brakeTorque = float.MaxValue;
		walkState.speed = 0;
		// Clearing the count stops any pending Scorch shots, and speed 0 freezes the walk clip.
		nNapalmLeft = 0;
    }

    public override void ProduceDestroyedEffect()
    {
        animation.Play("Unit_DD_Destroy");
    }

    public override void CancelDestroyedEffect()
    {
        csMobileHelper.ShowAnimation(gameObject, "Unit_DD_Destroy", false);
    }

    public override void RevisionControl()
    {
        base.RevisionControl();
        GunPower = 5.5f;
        GunPiercing = 2.75f;
        // SkillCoolTime is static, so this sets the Scorch cooldown for every unit that reads the
        // array.
        csUnitBase.SkillCoolTime[(int)Skill.Scorch] = 12;

        // 장갑을 성능실험 중 top heavy 문제 발생
        armor = 6f; org_AP = 60f;
        rigidbody.angularDrag = 5.0f;
    }

    //---
    public override void Start()
	{        
        // This is assigned before base.Start so the value is already in place while that runs.
        RotateSpeed = 180f;

        base.Start();

        rigidbody.solverIterationCount = 10;
        // 중심점 조정
        dCenter = 6.00f;
		dzMuzzle = 0.00f; // #120

        MaxXAngleMuzzle = 90f;

        //  걷기만...
        walkState = animation["dam_dealer_walk"];
        walkState.speed = 0;
		walkState.normalizedTime = stopFrame;

        animation.Play("dam_dealer_walk");
	}
	
	public override bool DoAction(int nAux, Vector3 position)
    {
		switch (typeAux[nAux])
        {
            case Skill.Scorch: // 스코치
                if (!IsSuffering(Skill.Scorch))
                {
                    targets = csArena.theArena.GetTargets(this);
                    if (targets.Length > 0)
                    {
                        // Shots are capped by both the targets and the charges left; for example,
                        // 5 targets and 3 charges give 3 shots.
                        nNapalmLeft = Mathf.Min(targets.Length, nLeftAux[nAux]); 
                        
						AddEffect( new csEffect(Skill.Scorch, RID, nNapalmLeft * 0.2f, 1 ));

						// 반응속도
                        if (isLocalPlayer)
							localInput.SetSkillActivateTime(nAux, nNapalmLeft * 0.2f);
                        
						// ExhaleNapalm spends charges and stamps the use time on this stored slot,
						// so it must be set before any shot.
						nScorchingAux = nAux;
						return true;
                    }
                }
                break;
        }
        return base.DoAction(nAux, position);
    }
    
    private void TriggerExhaleNapalm(int n)
    {
        if (targets != null)
        {
            // Modulo wraps the shot index over the targets, and indices count down from
            // nNapalmLeft - 1 to 0.
            csUnitBase target = targets[n % targets.Length];

            // A dead target's shot is dropped: nNapalmLeft has already gone down, but no charge is
            // spent.
            if ( target.IsAlive && !isSyncReceiver)
            {
				csNetEventHelper.ShootEvent( csNetEventHelper.NetEvent.Napalm, RID, target.RID, false );

				ExhaleNapalm(target.RID);
            }
        }
    }
	
	public void ExhaleNapalm ( int idTarget )
	{
        nLeftAux[nScorchingAux]--;

        tmAuxUsed[nScorchingAux] = Time.realtimeSinceStartup;
		// Receivers backdate the use time by csNetwork.fLatency so their cooldown lines up with
		// the sender's.
		if (isSyncReceiver) tmAuxUsed[nScorchingAux] -= csNetwork.fLatency;

		GameObject goClone = csArena.theArena.FindInstance(pfNapalm);
        goClone.transform.position = outlets[nOutletOrder].position;

        // The rotation is the gun yaw, then a roll of nOutletOrder degrees whose axis alternates
        // with parity, then up-facing with a 30° tilt about x. For example, outlet 3 rolls 3°
        // about back.
        goClone.transform.rotation = tGunYAxis.rotation
                                        * Quaternion.AngleAxis(nOutletOrder * (1), (nOutletOrder % 2 == 0) ? Vector3.forward : Vector3.back)
                                        * Quaternion.LookRotation( Vector3.up )
                                        * Quaternion.AngleAxis(30f, Vector3.right);

        // The index cycles 0 to 11 and wraps.
        nOutletOrder = ++nOutletOrder % 12;

        goClone.layer = (int)Layer.Projectile;
        csGuidedMissile comp = goClone.GetComponent<csGuidedMissile>();
        comp.SetMaxSpeed(MaxPrjSpeed);
		comp.ridFrom = RID;
		comp.ridTo = idTarget;
        comp.idTeam = idTeam;
        comp.runlength = 300;

        comp.Resume();
	}

    public override void NextFrame(float tq, float ang)
    {
        csEffect effCurMotion;

        if(IsSuffering( Skill.Scorch, out effCurMotion))
        {
            // Shots are released while tDuration × 5 ≤ nNapalmLeft, possibly several per frame.
            // With tDuration 0.6 and 3 left, one fires and leaves 2, and the next waits for
            // tDuration ≤ 0.4.
            while (effCurMotion.tDuration*5 <= nNapalmLeft && nNapalmLeft > 0)
                TriggerExhaleNapalm(--(nNapalmLeft));
        }

        ang = ang * RotateSpeed;

        // bf carries over between frames. Input against the spin brakes at five times BaseTorque,
        // input with the spin releases it, and zero rpm or input keeps last frame's value.
        if (wheelEngine.rpm * tq < 0)
            bf = BaseTorque * 5.0f;

        if (wheelEngine.rpm * tq > 0)
            bf = 0;

        // A MaxValue brake, left by destruction or by the lock below, is released for this frame.
        if (wheelEngine.brakeTorque == float.MaxValue)
            bf = 0;

        // A braking wheel that has stopped is locked with a MaxValue brake, and ltq is cleared.
        if (bf != 0 && wheelEngine.rpm == 0)
        {
            bf = float.MaxValue;
            ltq = 0;
        }

        wheelEngine.brakeTorque = bf;

        // With no brake, the motor gets the rpm-based torque times input, and the brake becomes
        // the rolling resistance at that rpm.
        if (bf == 0)
        {
            wheelEngine.motorTorque = GetActualTorque(wheelEngine.rpm) * tq;

            wheelEngine.brakeTorque = GetWheelResist(wheelEngine.rpm);
        }

		float angle = 0;
		if( ang != 0 )
		{
			// angle is never positive, e.g. ang 0.5 gives sin 0.479 × 60 ≈ -28.8, and it only
			// drives the clip while the wheel is still.
			angle = -Mathf.Abs( Mathf.Sin( ang ) * 60 );
            // The yaw axis flips when rpm is negative, so steering keeps its sense in reverse.
            transform.Rotate((wheelEngine.rpm >= 0) ? Vector3.up : Vector3.down, ang * Time.deltaTime * 0.52f);
		}
		
		if( wheelEngine.rpm != 0 )
        {
			// The body also slides forward by rpm × radius × 0.75 per second, and the walk clip
			// plays at rpm × 0.0225.
			transform.Translate(Vector3.forward * wheelEngine.rpm * wheelEngine.radius * 5f*0.15f * Time.deltaTime, Space.Self);
			walkState.speed = wheelEngine.rpm * 0.0225f;
        }
		else
		{
			walkState.speed = angle * 0.025f;
			if(angle == 0)
			{
				float lp = walkState.normalizedTime;
				
                // Negative times move up by whole cycles so the fraction is non-negative; for
                // example, -0.3 becomes 0.7.
                if (lp < 0.0f) lp -= ((int)lp - 1f);

				float p = (int)lp;
				lp -= p;

				// A fraction in (0.35, 0.85] targets stopFrame; any other targets 0.1 or 1.1 after
				// rounding. For example, 0.9 aims at 0 + 0.1 + 1 = 1.1.
				if(lp > 0.35f && lp <= 0.85f)
					p += stopFrame;
				else
					p += 0.1f + Mathf.Round(lp);

				// The fraction moves toward the target at 0.25 per second.
				walkState.normalizedTime = Mathf.MoveTowards(lp, p, Time.deltaTime * 0.25f);
			}
		}

		if (engineSound && csMobileHelper.bEffect)
            engineSound.pitch = 0.9f + Mathf.Abs(wheelEngine.rpm) * 0.01f;

        limitXAxis(20);
    }
}
