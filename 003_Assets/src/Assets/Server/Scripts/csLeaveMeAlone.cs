/*
 * Area knockback effect spawned at a position, with a strength that grows with level. On every
 * physics step it pushes each unit in the arena list that is within 30 units, except the caster,
 * outward with an upward lift. When the object is destroyed, each mine within the same radius
 * self-destructs after a delay that grows with its distance.
 */
using UnityEngine;
using System.Collections.Generic;

public class csLeaveMeAlone : csMobileHelper {

    const float Radius = 30;
    public float force;
    public int ridFrom;
    public static csLeaveMeAlone Create(int ridFrom, int nLevel, Vector3 pos)
    {
        GameObject go = (GameObject)Instantiate(Resources.Load("Effects/pfLeaveMeAlone"), pos + Vector3.up * 0.1f, Quaternion.identity);
        csLeaveMeAlone cs = go.GetComponent<csLeaveMeAlone>();
        // Level 1 gives 80 * 1.0 = 80, and level 3 gives 80 * 1.4 = 112.
        cs.force = 80 * (0.8f + 0.2f * nLevel);
        cs.ridFrom = ridFrom;
        return cs;
    }
    void OnDestroy()
    {

        float Radius2 = Radius * Radius;
        foreach (KeyValuePair<int, csDropObject> p in csDropObject.drops)
        {
            if (p.Value.type == csDropObject.Type.Mine)
            {
                float d = (p.Value.transform.position - transform.position).sqrMagnitude;
                if (d <= Radius2)
                {
                    // The delay is 0.02 s per unit of distance, so a mine 30 units away waits 0.6
                    // s.
                    float time = Mathf.Sqrt(d) * 0.02f;
                    ((csMine)p.Value).SelfDestruct(time);
                }
            }
        }
    }    
	void FixedUpdate () {
        Vector3 d;
        lock (csArena.theArena.UnitList)
        {
            for (int i = 0; i < csArena.theArena.UnitList.Count; i++)
            {
                csUnitBase unit = csArena.theArena.UnitList[i];
                d = unit.posCenter - transform.position;
                if (
                    ridFrom != unit.RID
                    && unit.rigidbody != null
                    && d.sqrMagnitude < Radius * Radius
                    )
                {
                    unit.rigidbody.AddExplosionForce(force, transform.position, Radius, force * 0.3f, ForceMode.Acceleration);
                }
            }
        }
	}
}
