/*
 * Controls a team's home base. While alive, it runs its slot 0 skill about once a second, and for
 * AreaDotRepair this heals within fHealRange. Destruction hides the seal, shows the warp gate,
 * disables the collider and sets a revival 120 seconds out. The server's Update then broadcasts
 * ReviveAt and calls OnRevive, which sets tRevive to MaxValue so this happens once per death.
 * Damage to the local player's home posts a warning at most every 10 seconds.
 */
using UnityEngine;

public class csHome : csUnitBase
{
    private int nOldWarnLevel = 0;
    public GameObject Seal;
    public GameObject warpGate;
    public GameObject healEffect;
    private float tWarnCool = 0;
    private float tUsed = 0;
    private System.DateTime tRevive = System.DateTime.MinValue;

    public float fHealRange = 10;

    public override string ToString()
    {
        return csText.get(csText.Type.UNIT_HOME);
    }

    public override void Start()
    {
        base.Start();
        dCenter = -4;
        warpGate.GetComponent<csRepeatEffect>().SetInfo(this, 0, 1, 1f);
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed(byRID);
        tRevive = System.DateTime.UtcNow.AddSeconds(120);
        Seal.SetActive(false);
        warpGate.SetActive(true);
        Destroy(goSmoke);
        collider.enabled = false;
    }

    public override void OnRevive()
    {
        tRevive = System.DateTime.MaxValue;
        Seal.SetActive(true);
        warpGate.SetActive(false);
        base.OnRevive();
        collider.enabled = true;
    }

    public override void Reset()
    {
        base.Reset();
        tmAuxCool[0] = 1;
        // The slot 1 cooldown shrinks with the team's minion boost: team 1 reads the red value and
        // any other team the blue, so a boost of 2 gives 60 / 3 = 20.
        tmAuxCool[1] = 60 / (1+((idTeam == 1) ? csArena.nBoostRedMinion : csArena.nBoostBlueMinion));
    }

    public override bool OnDamage(int ridFrom, float w, float h)
    {
        if (idTeam == csArena.idMyTeam && tWarnCool < Time.time)
        {
            csArena.theArena.AddWarning(csArena.WarnType.HomeIsUnderAttack, true);
            tWarnCool = Time.time + 10f;
        }
        return base.OnDamage(ridFrom, w, h);
    }

    public override bool DoAction(int nAux, Vector3 position)
    {
        Skill skillAux = typeAux[nAux];
        switch (skillAux)
        {
            case Skill.AreaDotRepair:
                // The effect is centered at ground height under the base and is given idTeam and
                // fHealRange.
                csArena.theArena.DoAreaEffect(new Vector3(transform.position.x, 0, transform.position.z), new csEffect(Skill.AreaDotRepair, this.RID, 1f, 5), idTeam, fHealRange, false, true);
                SkillUsed(nAux, null);
                // tUsed is set only on success, which paces Update to one repair per second.
                tUsed = Time.time;
                return true;
            default:
                PlayOneShot(sndIllegal);
                return false;
        }
    }

    public void Update()
    {
        if (!IsAlive && tRevive < System.DateTime.UtcNow && csArena.bAmIServer)
        {
            csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.ReviveAt, this.RID, transform.position, false);
            OnRevive();
        }
        if (IsAlive && tUsed < Time.time - 1.0f)
        {
            DoAction(0, transform.position);
        }
    }

    private bool AmIWorking(Skill type)
    {
        lock (effects)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                csEffect e = effects[i];
                if (!e.isExpired && e.type == type && e.ridFrom == RID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public override void NextFrame(float tq, float angle)
    {
        transform.Rotate(Vector3.up, angle * 30 * Time.deltaTime);
    }

    public void WatchEnemyMinion()
    {
        if (idTeam != csArena.idMyTeam)
        {
            return;
        }
        int result = csArena.theArena.GetEnemyMinionValue(posCenter, idTeam);
        // Warns only when the enemy minion value rises, not while it holds or falls.
        if(nOldWarnLevel < result){
            csArena.theArena.AddWarning(csArena.WarnType.MinionApproaching, true);
        }
        nOldWarnLevel = result;
    }
}
