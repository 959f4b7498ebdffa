/*
 * Runs a mine that settles on the ground, detects enemies inside a sphere, and explodes once. Any
 * peer can detect contact, but only the server broadcasts DropAction and applies area damage, so
 * damage is dealt once. SelfDestruct removes the mine with a separate destruction effect, chosen
 * in OnDestroy through bErased.
 */
using System;
using UnityEngine;

public class csMine : csDropObject
{
    public UnityEngine.Object pfExplode;
    public UnityEngine.Object pfDestruct;

    public float fDetectRange = 10;
    public float fExplodeRange = 10;
    public float dmg_W = 200f;
    public float dmg_H = 10f;
    
    bool bErased;
    public override void OnDestroy()
    {
        base.OnDestroy();
        // Only SelfDestruct sets bErased, so an explosion does not also spawn the destruction
        // effect.
        if (bErased) {
            Instantiate(pfDestruct, transform.position, Quaternion.identity);
        }
    }

    public override void Start()
    {
        base.Start();

        collider.enabled = false;
        RaycastHit hit;
        // Casts down from one unit above against the Ground layer within 100 units; a mine with no
        // ground below is destroyed.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up, Vector3.down), out hit, 100, 1 << (int)csUnitBase.Layer.Ground)) {
            transform.position = hit.point;
            if (bEffect) audio.Play();

            // Markers are shown to the owner's team, and to all teams in master server mode.
            if (idTeam == csArena.idMyTeam || csGame.bMasterServerMode) {
                goMarker = csArena.theArena.SetMinimapMarker(transform.position, csArena.MarkerType.Mine);
            }

            // Area Detector
            GetComponent<SphereCollider>().radius = fDetectRange;
        } else {
            Destroy(this.gameObject);
        }
    }

    public void SelfDestruct(float tAfter)
    {
        collider.enabled = false;
        bErased = true;
        Destroy(this.gameObject, tAfter);
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.attachedRigidbody) {
            csDestructable unit = col.attachedRigidbody.GetComponent<csDestructable>();
            // Any living destructable of another team triggers the mine, including units and other
            // destructables.
            if (unit != null && unit.IsAlive && (unit.idTeam != idTeam)) {
                if (IsUsed()) return;

                if (csArena.bAmIServer) {
                    csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.DropAction, idKey, unit.RID);
                }
                Explode();
            }
        }
    }

    void Explode()
    {
        // Damage scales by 1 + level/10; at level 3 that gives 1.3, so 260 width damage and 13
        // height damage.
        float f = 1 + nSkillLevel / 10f;
        Instantiate(pfExplode, transform.position, Quaternion.identity);
        if (csArena.bAmIServer) {
            csArena.theArena.DoAreaHit(idFrom, transform.position, fExplodeRange, dmg_W * f, dmg_H * f, false);
        }
        Destroy(this.gameObject);
    }
}
