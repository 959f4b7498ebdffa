/*
 * Keeps health and armor for anything that can be hit, and on the server turns hits into damage
 * and tracks who dealt how much. OnHit passes a projectile to OnDamage, which wears down the armor
 * and then calls OnDamageInflicted for stats and OnHealthReduced for health loss. OnHealthReduced
 * fires the Destroyed net event when health reaches zero. Health and armor travel as half floats
 * through WriteHPAP and UpdateHPAP, and the _commit fields let IsHPAPDirty tell whether a resend
 * is due.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

/*
 * Class: csDestructable
 * Description: Basic class affected by Damage
 */
public class csDestructable : csSyncObject {

	private const float aFactor = 3.141595f;
    protected int _idRuntimeTeam = 0;                           // Runtime team info
    public int idNativeTeam = 0;                                // default team
	public float armor;												// armor in mm
    public float org_HP = 100;                                      // Origin of Health Point
    public float org_AP = 100;                                      // Origin of Armor Point
    [HideInInspector] public float health_point;                    // Current Health Point
    [HideInInspector] public float armor_durability;                // Current Armor Point
    protected float _commitHP = 0;                              // last synced Health Point
    protected float _commitAP = 0;                              // last synced Armor Point

	protected Vector3		posContacted;
	/// <summary>
	/// Null until EnableDamageMeter runs, so per-attacker recording is skipped and FindAssist
	/// returns 0 until then.
	/// </summary>
	protected List<csDamageMeter> damages = null;
    public float acc_dmg = 0;                                      // Accumulated Damage
    public float acc_hit = 0;
    public int ridKiller = 0;

    public int idTeam
    {
        get { return _idRuntimeTeam; }
        set { _idRuntimeTeam = value; idNativeTeam = value; }
    }
    public bool IsDamaged { get { return (health_point < org_HP) || (armor_durability < org_AP); } }
    public virtual bool IsAlive { get { return health_point>0; } }
    public override void Start()
    {
        base.Start();
        Reset();
    }

    public void EnableDamageMeter()
    {
        damages = new List<csDamageMeter>();
    }

    public void ResetDamageMeter()
    {
        if(damages != null)
        {
            damages.Clear();
        }
    }

    public virtual void Reset()
    {
        idTeam = idNativeTeam;
        ResetHealth();
        ResumeSync();
    }

    public virtual void OnHit(csProjectile prj)
	{
		posContacted = this.transform.InverseTransformPoint(prj.posContact);
		OnDamage(prj.ridFrom, prj.dmg_width, prj.dmg_height);
	}

	public virtual bool OnDamage(int ridFrom, float w, float h)
	{
        if (!csArena.bAmIServer)
        {
            return false;
        }
        // Area of the whole hit, taken before the armor can shrink w; the inflicted total below is
        // based on it.
        var dmgAreaOnSpot = w * h;
        if (armor > 0 && armor_durability > 0)
        {
            // Armor coat worn off by this hit: h/armor capped at 1, times w and aFactor. With
            // armor 5, w 2 and h 3 this is 0.6 × 2 × 3.141595 ≈ 3.77 taken from durability.
            var areaCoat = Mathf.Min(h / armor, 1) * w * aFactor;
            if (this.armor_durability - areaCoat <= 0)
            {
                // When the coat breaks, w keeps only the share of areaCoat that the remaining
                // durability could not absorb: with durability 2 and areaCoat 3.77, w becomes 2 ×
                // 1.77 / 3.77 ≈ 0.94.
                w *= (areaCoat - armor_durability) / areaCoat;
                armor_durability = 0;
            }
            else
            {
                this.armor_durability -= areaCoat;
            }
        }
        var dmg = w * h; // within offset and thickness
        // While armor still holds, only the depth beyond the armor thickness hurts health, so h 3
        // against armor 5 gives 0. After a break, the reduced w counts in full: 0.94 × 3 ≈ 2.82.
        if (armor_durability > 0)
        {
            if (h > armor)
            {
                dmg = w * (h - armor);
            }
            else
            {
                dmg = 0;
            }
        }
        // Full hit area minus any health damage beyond the remaining health. Area 6, dmg 6 and
        // health 2 give 2 + 6 - 6 = 2, while dmg 0 gives the whole area of 6.
        var dmgInflict = Mathf.Min(dmg, health_point) + dmgAreaOnSpot - dmg;
        if (dmgInflict > 0)
        {
            // Runs before OnHealthReduced, so the lethal check and RecordDamage's IsAlive test
            // still see the health from before this hit.
            OnDamageInflicted(dmgInflict, ridFrom, dmg);
        }
        OnHealthReduced(dmg, ridFrom);
		return true;
	}

    protected void OnDamageInflicted(float dmgInflict, int ridFrom, float dmgHealth)
    {
        if (!csArena.bAmIServer)
        {
            return;
        }
        if (damages != null)
        {
            RecordDamage(ridFrom, dmgInflict);
        }
        acc_dmg += dmgInflict;
        if (ridFrom > 0)
        {
            // The last argument marks the hit as lethal by comparing current health with the
            // health damage about to be applied.
            csArena.theArena.RecordDamageDeal(ridFrom, dmgInflict, health_point <= dmgHealth);
        }
    }
	
	protected virtual void OnHealthReduced(float dmg, int ridFrom)
	{
        if (!csArena.bAmIServer)
        {
            return;
        }
        // The health_point > 0 guard makes the Destroyed event fire once, and later hits on a
        // zeroed object change nothing.
        if (dmg > 0 && health_point > 0)
        {
            health_point -= dmg;
            if (health_point <= 0)
            {
                health_point = 0;
                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Destroyed, RID, ridFrom, true);
            }
        }
	}

	public virtual void OnDestroyed(int byRID)
	{
	}

	public virtual void UpdateDamageEffect()
	{
	}

    public virtual void ProduceDestroyedEffect()
    {
    }


    public virtual void CancelDestroyedEffect()
    {
    }

    public bool IsHPAPDirty()
    {
        // True when health or armor has moved since the last OnUpdatedHPAP, which should follow
        // each send.
        return (health_point != _commitHP) || (armor_durability != _commitAP);
    }

    public void OnUpdatedHPAP()
    {
        _commitHP = health_point;
        _commitAP = armor_durability;
    }

    public void UpdateHPAP(ref csNetwork.typeSerialized sync)
    {
        // Must read in WriteHPAP's order: health first, then armor.
        health_point = sync.GetHalf();
        armor_durability = sync.GetHalf();
        UpdateDamageEffect();
    }

    public void WriteHPAP(ref BinaryWriter bw)
    {
        bw.Write(csNetwork.Float2Half(health_point));
        bw.Write(csNetwork.Float2Half(armor_durability));
    }

    public void ResetHealth()
    {
        ridKiller = 0;
        if (damages != null)
        {
            damages.Clear();
        }
        health_point = org_HP;
        armor_durability = org_AP;
        UpdateDamageEffect();
    }

    #region Damage Estimation
    public void RecordDamage(int rid, float fImpact)
    {
        if(!IsAlive)
        {
            return;
        }
        // ridKiller ends up as the latest attacker of a living target, even when the damage meter
        // is off.
        ridKiller = rid;
        if (damages == null) return;
        csDamageMeter meter = damages.Find(obj => obj.RID == rid);
        if( meter == null)
        {
            damages.Add(new csDamageMeter(rid, fImpact));
        }
        else
        {
            meter.fImpact += fImpact;
        }
    }

    /// <summary>
    /// ridKiller here is the parameter, not the field. Returns the attacker other than the killer
    /// with the most recorded impact, or 0, and clears the meter either way.
    /// </summary>
    public int FindAssist(int ridKiller)
    {
        if (damages == null)
        {
            return 0;
        }
        int result = 0;
        if (ridKiller != 0)
        {
            damages.RemoveAll(obj => obj.RID == ridKiller);
        }
        if (damages.Count>0)
        {
            damages.Sort((x, y) => y.fImpact.CompareTo(x.fImpact));
            result = damages[0].RID;
        }
        damages.Clear();
        return result;
    }

    public int FindBestEnemy(int ridDefault=0)
    {
        if (damages != null && damages.Count > 0)
        {
            damages.Sort((x, y) => y.fImpact.CompareTo(x.fImpact));
            ridDefault = damages[0].RID;
        }
        return ridDefault;
    }
    #endregion
}
