/*
 * Runs a gadget pickup that rests just above the ground and is claimed by the first living unit
 * with a positive RID. Only the server detects contact; it claims the drop, broadcasts DropAction
 * and credits the gadget, and peers then run DoAction to play the sound and destroy their copy.
 */
using UnityEngine;

public class csGadget : csDropObject
{
    public AudioClip sndTrigger;

    public override void Start()
    {
        base.Start();
        gameObject.layer = (int)csUnitBase.Layer.Interactive;

        // Lifts the gadget one unit above the ground point found by DropPoint.
        transform.position = DropPoint() + Vector3.up;
    }

    public override void DoAction(int idTarget)
    {
    	if (sndTrigger) {
    		csSimpleSpotSound.Create(transform.position, sndTrigger);
    	}

        // The reward notice appears only on the machine of the player who picked it up.
        if (idTarget == csGame.my.RID) {
        	csArena.theArena.OnYouveGot(0, csNetEventHelper.BonusType.Gadget, 1);
        }

        base.DoAction(idTarget);
    }

    Vector3 DropPoint()
    {
        Vector3 from = transform.position;
        // Casts down from height 200 across 1000 units against the Ground layer; if nothing is
        // hit, the point at y = 200 is returned.
        from.y = 200;
        RaycastHit hit;
        if (Physics.Raycast(from, -Vector3.up, out hit, 1000.0f,  1<<(int)csUnitBase.Layer.Ground)) {
            return hit.point;
        }

        return from;
    }

    void OnTriggerEnter(Collider col)
    {
        if (!csArena.bAmIServer) return;

        if (col.attachedRigidbody) {
            csUnitBase unit = col.attachedRigidbody.GetComponent<csUnitBase>();
            if (unit != null && unit.RID > 0 && unit.IsAlive) {
                // If another contact already claimed the drop, this one does nothing.
                if (IsUsed()) return;

                csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.DropAction, idKey, unit.RID);
                unit.player.Gadget++;
                Destroy(this.gameObject);
            }
        }
    }
}
