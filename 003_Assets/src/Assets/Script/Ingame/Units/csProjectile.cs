/*
 * Moves a projectile straight ahead each physics step and sphere-casts along that step to find
 * hits. FixedUpdate advances by velocity times delta, pauses once dRun exceeds runlength, and
 * either translates directly or, after SetLag, eases toward a lead position. An enemy shield
 * absorbs the projectile; other hits go to OnCollide, which damages an enemy unit directly, or on
 * the server does an area hit when sizeSplash is above zero, then shows the hit effect and pauses.
 * Pause hides objects tagged Reusable and destroys the rest, and Resume re-arms the mask, trails
 * and range.
 */
using UnityEngine;
using System.Collections.Generic;
public class csProjectile : csMobileHelper
{
	public GameObject pfHit;
	[HideInInspector]
	public Vector3 posContact;
	public List<csEffect> additionalEffects;

	public int ridFrom;
	public int ridTo;
	public int idTeam = -1;
	public float dmg_width = 1;
	public float dmg_height = 1;
	public bool detachChildOnCollide;
	public float velocity = 40;
	public float sizeSplash;
	public float radius = 0.1F;
	/// <summary>
	/// At -1 the cast tests every layer until Resume or reflected replaces the mask.
	/// </summary>
	private int collide_mask = -1;
	public float runlength = 100;
	private float dRun;
	public Transform[] trails;
	
	private bool bLag;
	private Vector3 posLag;
	
	public virtual void SetMaxSpeed(float fNewSpeed)
	{
		velocity = fNewSpeed;
	}
	
	/// <summary>
	/// The lead point is pos moved forward by velocity times tLag: at 40 units per second a 0.1 s
	/// lag puts it 4 units ahead. A zero or negative lag turns lag mode off.
	/// </summary>
	public void SetLag(Vector3 pos, float tLag)
	{
		bLag = tLag > 0;
		posLag = pos + transform.forward * velocity * tLag;
	}
	protected virtual void OnCollide (GameObject go)
	{
		// The unit component is looked up on the attached rigidbody's object, not on the
		// collider's own object.
		if(go.CompareTag("Destructable"))
		{
			var rig = go.collider.attachedRigidbody;
			if(rig)
			{
				go = rig.gameObject;
			}
			var unit = go.GetComponent<csUnitBase>();
			if(unit!=null)
			{
				// A unit on the Reflector layer turns the projectile back, and the early return
				// skips damage and Pause.
				if(go.layer == (int)Layers.Reflector)
				{
					reflected(unit);
					return;
				}
				// Direct damage applies only to projectiles with no splash and to units of another
				// team; splash damage goes through the arena below.
				if(sizeSplash == 0 && unit.idTeam != idTeam)
				{
					unit.OnHit(this);
				}
			}
		}
		// area hit
		if(csArena.bAmIServer && sizeSplash > 0)
		{
			csArena.theArena.DoAreaHit(ridFrom, transform.position, sizeSplash, dmg_width, dmg_height, true);
		}
		if(!csGame.bMasterServerMode)
		{
			ShowHitEffect();
		}
		if(detachChildOnCollide)
		{
			RemoveTrailSmooth();
		}
		Pause();
	}
	
	private void Relink()
	{
		if(trails != null)
		{
			for(int i=0; i< trails.Length; ++i)
			{
				// Reattaches only trails that RemoveTrailSmooth detached, centring them on the
				// projectile.
				if(trails[i].parent == null)
				{
					trails[i].parent = transform;
					trails[i].localPosition = Vector3.zero;
				}
			}
		}
	}
	protected virtual void RemoveTrailSmooth()
	{
		// no particle remaining
		for(int j=0; j< trails.Length; ++j)
		{
			var child = trails[j];
			child.parent = null;
			// Zero particle energy keeps new particles from lasting while the detached trail stays
			// where it is.
			if(child.particleEmitter)
			{
				child.particleEmitter.minEnergy = 0;
				child.particleEmitter.maxEnergy = 0;
			}
			if(CompareTag("Reusable"))
			{
				// The j==0 check schedules one Relink per call, one second later, instead of
				// destroying the trails.
				if(j==0)
				{
					Invoke("Relink", 1);
				}
			}
			else
			{
				Destroy(child.gameObject);
			}
		}
	}
	protected void ShowHitEffect()
	{
		if(pfHit != null)
		{
			var hit = csArena.theArena.FindInstance(pfHit);
			// Switching the pooled instance off and on restarts it at the contact point.
			hit.SetActive(false);
			hit.transform.position = posContact;
			hit.transform.rotation = transform.rotation;
			hit.SetActive(true);
		}
	}
	public virtual void Resume()
	{
		collide_mask = 83968;
		if(trails != null)
		{
			for(int j=0; j< trails.Length; ++j)
			{
				var trailSmoke = trails[j].gameObject;
				trailSmoke.SetActive(false);
				trails[j].parent = transform;
				trails[j].localPosition = Vector3.zero;
				trailSmoke.SetActive(true);
				if(trails[j].particleEmitter)
				{
					trails[j].particleEmitter.minEnergy = 2;
					trails[j].particleEmitter.maxEnergy = 2;
				}
			}
		}
		// Resets range, reattaches and restarts the trails, and re-enables the object before
		// flight.
		dRun = 0;
		enabled = true;
		gameObject.SetActive(true);
		if(audio != null && csMobileHelper.bEffect)
		{
			audio.Play();
		}
	}
	public virtual void Pause()
	{
		enabled = false;
		if(CompareTag("Reusable"))
		{
			gameObject.SetActive(false);
		}
		else
		{
			Destroy(gameObject);
		}
		// Extra effects are dropped here, so they need to be set again before the projectile is
		// reused.
		if(additionalEffects!=null)
		{
			additionalEffects.Clear();
			additionalEffects = null;
		}
	}
	
	public virtual void reflected(csUnitBase reflecter)
	{
		// Aims back at the shooter if the arena still has it, hands ownership and team to the
		// reflecting unit, and restarts range counting.
		var owner = csArena.theArena.GetUnit(ridFrom);
		if(owner!=null)
		{
			transform.LookAt(owner.posCenter);
		}
		else
		{
			transform.rotation = Quaternion.Inverse(transform.rotation);
		}
		dRun = 0;
		ridTo = ridFrom;
		ridFrom = reflecter.RID;
		idTeam = reflecter.idTeam;
		collide_mask = 18432;
	}
	
	public virtual void FixedUpdate()
	{
		float d = velocity*Time.deltaTime;
		dRun+=d;
		// With velocity 40 and runlength 100, the projectile pauses after about 2.5 seconds of
		// flight.
		if(dRun > runlength)
		{
			Pause();
			return;
		}
		CheckCollision(d);
		if(bLag)
		{
			posLag += transform.forward * d;
			transform.position = Vector3.Lerp(transform.position, posLag, Time.deltaTime*8);
		}
		else
		{
			transform.Translate(Vector3.forward * d, Space.Self);
		}
	}
	void CheckCollision (float d)
	{
		RaycastHit hit;
		// The cast covers exactly this step's distance, so a hit is found before the move.
		if(Physics.SphereCast(transform.position, radius, transform.forward, out hit, d, collide_mask))
		{
			switch(hit.collider.gameObject.layer)
			{
			case (int)Layers.Shield:
				var shield = hit.collider.GetComponent<csAreaShield>();
				if(shield !=null && shield.idTeam != idTeam)
				{
					shield.Shield(hit.point);
					if(detachChildOnCollide)
					{
						RemoveTrailSmooth();
					}
					Pause();
				}
				return;
			case (int)Layers.Unit:
				var hitBody = hit.collider.attachedRigidbody;
				if(hitBody)
				{
					var unit = hitBody.gameObject.GetComponent<csUnitBase>();
					// Hits on the shooter's own body are ignored.
					if(unit != null && unit.RID == ridFrom)
					{
						return;
					}
				}
				break;
			}
			posContact = hit.point;
			OnCollide(hit.collider.gameObject);
		}
		// A second linecast checks only the Bullet layer, and is skipped when the first hit
		// already disabled the projectile.
		if (enabled && Physics.Linecast (transform.position, transform.position + transform.forward * d, out hit, 1 << (int)Layers.Bullet))
		{
			posContact = hit.point;
			OnCollide(hit.collider.gameObject);
		}
	}
}
