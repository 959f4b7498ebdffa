/*
 * Drives a homing projectile through a small state machine. Resume arms it from ridFrom and ridTo,
 * restores the initial state, adds a trail and, for a sync-receiving launcher, advances time,
 * speed and position by the network latency. FixedUpdate accelerates in Launching for 1.5 s of
 * real time, then steers at the target while speeding up to maxVelocity. A collision in
 * Fly2Destination either hits directly or, with a splash size, switches to Napalm, whose next step
 * does the server area hit and pauses the missile.
 */
using UnityEngine;

/*
 * Class: csGuidedMissile
 * Description: Projectile controller with target homing characteristic
 */
public class csGuidedMissile : csProjectile {
	private csUnitBase unitLauncher = null;
	private csUnitBase unitTarget = null;
	public enum State{
		Launching = 0,
		Fly2Destination,
		Napalm,
		AfterEffect
	}
	public State state = State.Launching;
	public float initVelocity = 0;
	private float tLaunched = 0;

	private Vector3 v0;
	private Vector3 vNext;
	
	public float maxVelocity = 32.0f;
	public Object pfTrailEffect;
    private GameObject goEffectTrail;
    private State defaultState;
	
	public override void Awake ()
	{
		base.Awake ();
        // Kept so every Resume restarts from the inspector's state, not the one the last flight
        // ended in.
        defaultState = state;
	}

	public override void SetMaxSpeed (float fNewSpeed)
	{
		maxVelocity = fNewSpeed;
	}

    protected override void RemoveTrailSmooth()
    {
        if (goEffectTrail != null){ 
            Destroy(goEffectTrail);
        }
        base.RemoveTrailSmooth();
    }

    public override void Pause()
    {
        if (goEffectTrail != null)
        {
            Destroy(goEffectTrail);
        }
        base.Pause();
        unitTarget = null;
        unitLauncher = null;
    }

    public override void Resume()
    {
        base.Resume();
        // CreateTrail
        if (additionalEffects != null && pfTrailEffect)
        {
            goEffectTrail = (GameObject)Object.Instantiate(pfTrailEffect);
            goEffectTrail.transform.parent = this.transform;
            goEffectTrail.transform.localPosition = Vector3.zero;
            goEffectTrail.transform.localRotation = Quaternion.identity;
        }
        this.state = defaultState;
        tLaunched = Time.realtimeSinceStartup;
        velocity = initVelocity;
        // Find units
        unitLauncher = csArena.theArena.GetUnit(ridFrom);
        unitTarget = csArena.theArena.GetUnit(ridTo);
        // calulate latency
        if (unitLauncher != null && unitLauncher.isSyncReceiver)
        {
            float fLatency = csNetwork.fLatency;
            tLaunched -= fLatency; // correct time
            // A latency of 0.1 s adds 1.6 to velocity; with initVelocity 4 the missile then moves
            // forward (4 + 0.5 × 5.6 × 0.1) × 0.1 ≈ 0.43.
            velocity += 0.50f * 32.0f * fLatency;  // correct initial velocity
            // correct initial pos
            var fDistance = (initVelocity + 0.50f * velocity * fLatency) * fLatency;
            this.gameObject.transform.Translate(Vector3.forward * fDistance, Space.Self);
        }
    }

	public override void FixedUpdate ()
	{
		switch(state)
		{
		case State.Launching:
			// The lower bound of 4 moves even an initVelocity of 0 at once, and speed stays capped
			// at 18 until Fly2Destination.
			velocity = Mathf.Clamp(velocity+16f*Time.deltaTime, 4f, 18f);
			if( Time.realtimeSinceStartup > tLaunched+1.50f)
				state = State.Fly2Destination;
			break;
		case State.Fly2Destination:
                if (unitTarget != null)
			        transform.forward = unitTarget.posCenter - transform.position;
			velocity = Mathf.Clamp(velocity+24f*Time.deltaTime, 4f, maxVelocity);
			break;
		case State.Napalm:
			// The state moves on before the hit so the area damage runs once, and the return skips
			// the base movement step.
			this.state = State.AfterEffect;
			if(csArena.bAmIServer)
            {
				csArena.theArena.DoAreaHit(ridFrom,
                    transform.position, 
                    this.sizeSplash, 
                    this.dmg_width, this.dmg_height);
			}
            if (detachChildOnCollide)
                RemoveTrailSmooth();
            Pause();
            return;
		}
		base.FixedUpdate();
	}

	protected override void OnCollide(GameObject go)
	{
		if(state == State.Fly2Destination)
        {
			if( sizeSplash == 0)
				base.OnCollide(go);
			else
            {
				state = State.Napalm;
				ShowHitEffect();
			}
		}
	}			

	public override void reflected(csUnitBase reflecter)
	{
        // reverse the control
        unitTarget = unitLauncher;
        unitLauncher = reflecter;
        base.reflected(reflecter);
	}
}
