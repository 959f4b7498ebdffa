/*
 * Drives a walking melee unit through csAnimWarriorHelper. NextFrame scales input by HorsePower
 * over the z scale, feeds walk, speed and turn to the animator, and moves the body only while
 * grounded and outside NoMove states. ShootByTrigger holds position and sets the attack trigger,
 * and OnAttack releases the hold and fires at unitTarget. The writer sends whether the attack
 * trigger is set, and a receiver replays it on its next frame. Ground collisions toggle bGrounded.
 */
using UnityEngine;
using System.IO;

public class csAnimWarrior : csAnimUnitBase
{
    csAnimWarriorHelper myAnim;

    public override void Awake()
    {
        base.Awake();

        setFactor(transform.localScale.z);

        bCanDirectAim = true;
    }

    protected override void InitializeAnim()
    {
        Anim = new csAnimWarriorHelper();
        Anim.Initialize(GetComponent<Animator>());

        // The typed reference lets warrior-only calls avoid casting Anim each time.
        myAnim = (csAnimWarriorHelper)Anim;
    }

    public override void Start()
    {
        base.Start();
        dCenter = transform.localScale.y * 0.175f;
        base.rigidbody.centerOfMass = new Vector3(0, -2.25f, 0);
    }

    public override bool CanHit( Vector3 posTarget)
    {
        if (base.CanHit(posTarget))
            return (Vector3.Dot(transform.forward, posTarget - transform.position) > 0.9f);
        return false;
    }

	bool bAttackTrigger;
	public override void SyncRead (ref csNetwork.typeSerialized sync)
	{
		base.SyncRead (ref sync);
		
		// The flag is latched here and consumed once at the start of NextFrame.
		bAttackTrigger = sync.GetBool();
	}

	public override void SyncWrite (ref BinaryWriter bw)
	{
		base.SyncWrite (ref bw);

		// 공격 중임
		bw.Write( myAnim.IsAttack());
	}
	
	bool bGrounded = true;
	public override void NextFrame(float tq, float angle)
    {
		if(bAttackTrigger)
		{
			bAttackTrigger = false;
			myAnim.Attack(true);
		}

		// While airborne the frame ends here, so no movement or alive-flag update happens until
		// ground contact.
		if(!bGrounded) return;
		
		tq *= (HorsePower) / transform.localScale.z;

        if (tq < 0) angle = -angle;

        Anim.Walk(tq);
        // Playback never drops below normal speed; for example, tq 2.5 plays the walk at 2.5 and
        // tq 0.3 at 1.
        myAnim.WalkSpeed(Mathf.Max(Mathf.Abs(tq), 1f));
        Anim.Turn(angle);

        if ( !Anim.isTag("NoMove") )
        {
            transform.Translate(Vector3.forward * 0.75f * tq * Time.deltaTime * transform.localScale.z, Space.Self);
            transform.Rotate(transform.up, angle * 150 * Time.deltaTime);
        }

        Anim.UpdateState(this);
    }

    void OnLegLanding()
    {
         engineSound.Play();
    }

    public override bool ShootByTrigger()
    {
        Stop();
        bHoldPosition = true;
		
		// Receivers skip the trigger here, because their attack arrives through SyncRead instead.
		if(!isSyncReceiver)
             myAnim.Attack(true);
        return true;
    }
    
    void OnAttack()
    {
        bHoldPosition = false;
        if (unitTarget)
            Shoot(unitTarget.RID, false);
    }

    public override void OnCancelAttackMotion()
    {
        bHoldPosition = false;
		if(!isSyncReceiver)
            myAnim.Attack(false);
    }
    
    protected override void OnHealthReduced( float dmg, int ridFrom)
    {
        // Only a hit above a fifth of original HP stops the unit and plays the damage reaction;
        // with org_HP 100, a hit of 25 does and a hit of 15 does not.
        if (dmg > org_HP * 0.2f)
        {
            Stop();
            myAnim.OnDamage();
        }
        Anim.UpdateState(this);

        base.OnHealthReduced(dmg, ridFrom);
    }

    void OnCollisionEnter(Collision col)
    {
        // Entering and leaving ground contact alone sets bGrounded.
        if (col.gameObject.layer == (int)csUnitBase.Layer.Ground)
            bGrounded = true;
    }

    void OnCollisionExit(Collision col)
    {
        if(col.gameObject.layer == (int)csUnitBase.Layer.Ground)
            bGrounded = false;
    }
}
