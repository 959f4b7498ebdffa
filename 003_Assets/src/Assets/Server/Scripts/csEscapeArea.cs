/*
 * Trigger zone tied to one team that tells the arena when the local player's own unit enters or
 * leaves it. Other units and units of other native teams are ignored. Its particle ring is tinted
 * blue for the local team and red otherwise.
 */
using UnityEngine;

public class csEscapeArea : MonoBehaviour
{
    public int idTeam;
    public ParticleSystem ring;

    Color[] clrPossession = new Color[]{
        new Color(0.00f, 0.235f, 0.66f),
        new Color(0.66f, 0.00f, 0.00f)
    };
    
    
    public override string ToString()
    {
        return csText.get(csText.Type.DLG_EXIT);
    }

    void Start()
    {
        // Index 0 (blue) when the area belongs to the local team, 1 (red) otherwise.
        ring.startColor = clrPossession[idTeam == csArena.idMyTeam ? 0 : 1];
    }

    void OnTriggerEnter(Collider other)
    {
        csUnitBase unit = other.attachedRigidbody.gameObject.GetComponent<csUnitBase>();
        if (unit == null || unit.idNativeTeam != idTeam) return;

        if (unit != null && unit == csArena.theArena.myUnit)
        {
            csArena.theArena.EnterEscapeAreaOrDead();
        }
    }

    void OnTriggerExit(Collider other)
    {
        csUnitBase unit = other.attachedRigidbody.gameObject.GetComponent<csUnitBase>();
        if (unit == null || unit.idNativeTeam != idTeam) return;
        
        if (unit == csArena.theArena.myUnit)
        {
            csArena.theArena.ExitEscapeArea();
        }
    }
}
