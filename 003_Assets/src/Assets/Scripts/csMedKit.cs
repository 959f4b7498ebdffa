/*
 * Runs a healing pickup, coloured by team, that floats and spins until a living unit of a matching
 * team touches it. The server claims it, broadcasts DropAction and applies the heal, and other
 * peers apply the same effect through DoAction. Team -1 marks a kit any team may use.
 */
using UnityEngine;

public class csMedKit : csDropObject {
    public AudioClip sndTrigger;

    public override void Start()
    {
        base.Start();

        // Colours: orange for team -1, blue for team 0, red for any other team.
        renderer.material.color =
            idTeam == -1 ? new Color(1.0f, 0.625f, 0.0f) :
            idTeam == 0 ? new Color(0.125f, 0.625f, 1.0f) : new Color(1.0f, 0.000f, 0.0f) ;

        // Only the local player's team gets a minimap marker.
        if (idTeam == csArena.idMyTeam) {
            goMarker = csArena.theArena.SetMinimapMarker(transform.position, csArena.MarkerType.MedKit);
        }

        gameObject.layer = (int)csUnitBase.Layer.Interactive;
        transform.Translate(0, 2, 0);
    }

    public override void DoAction(int idTarget)
    {
        UseOn(csArena.theArena.GetUnit(idTarget));
    }

    public void Update()
    {
        // The vertical speed follows sin(2t), so the kit bobs about 0.5 units up and down while it
        // turns 360 degrees per second.
        transform.Translate(Vector3.up * Mathf.Sin(Time.time * 2) * Time.deltaTime);
        transform.Rotate(Vector3.up, 360 * Time.deltaTime);
    }

    void OnTriggerEnter(Collider col)
    {
        if (!csArena.bAmIServer) return;

        if (col.attachedRigidbody) {
            csUnitBase unit = col.attachedRigidbody.GetComponent<csUnitBase>();
            if (unit != null && unit.IsAlive) {
                // Team -1 is open to all; otherwise the unit's team must match the kit's.
                if (idTeam == -1 || unit.idTeam == idTeam) {
                    if (IsUsed()) return;
                    csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.DropAction, idKey, unit.RID);
                    UseOn(unit);
                } 
            }
        }
    }

    private void UseOn(csUnitBase unit)
    {
        if (sndTrigger) {
            csSimpleSpotSound.Create(transform.position, sndTrigger);
        }
        // The effect carries the dropper's id, the DropMedKit engaging value and the kit's skill
        // level.
        unit.AddEffect(new csEffect(csUnitBase.Skill.DropMedKit, idFrom, csUnitBase.SkillEngaging[(int)csUnitBase.Skill.DropMedKit], nSkillLevel));
        Destroy(this.gameObject);
    }
}
