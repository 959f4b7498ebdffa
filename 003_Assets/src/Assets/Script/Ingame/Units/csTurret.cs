/*
 * Stationary unit that fires by itself: AutomaticUpdate triggers action 0 when a target is set,
 * slot 0 is ready and the arena reports an enemy within 60. Aux cooldowns are halved at start.
 * Damage to a turret on the local team raises at most one warning per 10 seconds. After
 * destruction the server revives it 600 seconds later and broadcasts ReviveAt. NextFrame is empty,
 * so the turret never moves.
 */
using UnityEngine;
using System.Collections;

public class csTurret : csUnitBase
{
	float tWarnCool = 0;
	public override string ToString ()
	{
		return csText.get(csText.Type.UNIT_TURRET);
	}
	public override void Start ()
	{
		base.Start ();
		tmAuxCool[0] *= 0.5F;
		tmAuxCool[1] *= 0.5F;
		dzMuzzle = 0.3F;
		bFollowTarget = true;
	}
	public override bool OnDamage (int ridFrom, float w, float h)
	{
		if(idTeam == csArena.idMyTeam && tWarnCool < Time.time)
		{
			csArena.theArena.AddWarning(csArena.WarnType.TurretisUnderAttack, true);
			tWarnCool = Time.time + 10;
		}
		return base.OnDamage (ridFrom, w, h);
	}
	public override void OnDestroyed (int byRID)
	{
		base.OnDestroyed (byRID);
		if(csArena.bAmIServer)
		{
			StartCoroutine(AutoRevive(600));
		}
	}
	IEnumerator AutoRevive(float tAfter)
	{
		yield return new WaitForSeconds(tAfter);
		if(csArena.bAmIServer)
		{
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.ReviveAt, RID, transform.position);
		}
		OnRevive();
	}
	public override void ProduceDestroyedEffect ()
	{
		// The gun tilts 45 degrees on X to show destruction, and CancelDestroyedEffect resets the
		// whole rotation to identity.
		tGunXAxis.transform.rotation = Quaternion.Euler(45, tGunXAxis.transform.eulerAngles.y, tGunXAxis.transform.eulerAngles.z);
	}
	public override void CancelDestroyedEffect ()
	{
		tGunXAxis.transform.rotation = Quaternion.identity;
	}

	override public void ShootEffect(int idMuzzle, Vector3 pos)
	{
		if(!pfMuzzleEffect)
		{
			return;
		}
		if(goMuzzleEffect == null)
		{
			goMuzzleEffect = new GameObject[tGunMuzzle.Length];
		}
		// The position comes from the muzzle picked by nShoot modulo the muzzle count, while the
		// pooled effect is indexed by idMuzzle.
		var posWP = tGunMuzzle[nShoot % tGunMuzzle.Length].position;
		// muzzle effect pool
		if(goMuzzleEffect[idMuzzle] == null)
		{
			goMuzzleEffect[idMuzzle] = (GameObject)GameObject.Instantiate(pfMuzzleEffect);
		}
		else
		{
			// A reused effect is switched off first, so SetActive(true) restarts it.
			goMuzzleEffect[idMuzzle].SetActive(false);
		}
		var goMuzzle = goMuzzleEffect[idMuzzle];
		goMuzzle.transform.parent = tGunXAxis;
		goMuzzle.transform.localRotation = Quaternion.identity;
		goMuzzle.transform.position = posWP;
		var lP = goMuzzle.transform.localPosition;
		lP.z += dzMuzzle;
		goMuzzle.transform.localPosition = lP;
		goMuzzle.SetActive(true);
	}
	public override void AutomaticUpdate ()
	{
		if(unitTarget && IsReady4Use(0)
		   && csArena.theArena.IsThereEnemyExist(this, 60) )
		{
			DoAction(0, transform.position);
		}
	}
	override public void NextFrame (float tq, float angle)
	{
	}
}
