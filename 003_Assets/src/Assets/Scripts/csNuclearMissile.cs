/*
 * Flies a strike from its launcher to a ground point in stages run by FixedUpdate. It thrusts up
 * while attached, detaches and climbs above 300, flies level at 32 toward the point above the
 * destination, then turns down and thrusts to the ground. SetInfo must run before Start, which
 * reads the launcher for pitch and team. The first collision switches to Nuking and spawns the
 * explosion at the contact, and the following step has the server apply area damage scaled by
 * fModifier before the object is destroyed.
 */
using UnityEngine;

/*
 * Class: csNuclearMissile
 * Description: Controller for a missile that climbs to the sky, flies over its destination and falls onto it
 */
public class csNuclearMissile : csDestructable
{
    private csUnitBase unitLauncher;
    public Object pfExplodeEffect;
    private float fModifier = 1.0f;
    public GameObject goTrail;
    public float fullDamageRange = 50f;
    public float damageWidth = 1000.0f;
    public float damageHeight = 100.0f;


    private Vector3 posDestination;
    private Vector3 vNext;
    private State state = State.Launching;
    private GameObject goNuking;
    private GameObject goMarker;
    private Quaternion tobe;

    enum State
    {
        Launching,
        Fly2Sky,
        Fly2Destination,
        Fly2Ground,
        Nuking,
        AfterEffect
    }

    public void SetInfo(csUnitBase unitLauncher, Vector3 posDestination, float fModifier)
    {
        this.unitLauncher = unitLauncher;
        this.posDestination = posDestination;
        this.fModifier = fModifier;
        this.idTeam = unitLauncher.idTeam;
    }

    public override void Start()
    {
        base.Start();
        state = State.Launching;
        Vector3 vPitchLevel = this.unitLauncher.transform.localEulerAngles;
        vPitchLevel.x = -90.0f;
        // Pitch -90 points forward straight up, so the forward thrust lifts it, and tobe matches
        // so the missile does not turn during the climb.
        this.transform.localEulerAngles = vPitchLevel;
        this.tobe = this.transform.rotation;

        // Only the launcher's own team sees the minimap marker and the trail.
        if (this.idTeam == csArena.idMyTeam)
        {
            goMarker = csArena.theArena.SetMinimapMarker(this.posDestination, csArena.MarkerType.Nuclear);
            goTrail.SetActive(true);
        }
        // Caps the lifetime in case it never hits; reaching the sky schedules another 30 seconds.
        Destroy(this.gameObject, 60.0f);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (goMarker)
            Destroy(goMarker);
    }

    public override void FixedUpdate()
    {
        switch (this.state)
        {
            case State.Launching:
                rigidbody.AddRelativeForce(Vector3.forward * 1600.0f * rigidbody.mass * Time.deltaTime);
                if (this.transform.localPosition.y > 1.5f)
                {
                    state = State.Fly2Sky;
                    this.transform.parent = null;
                    // In trigger mode it gets no collision events until it is made solid over the
                    // target.
                    collider.isTrigger = true;
                }
                break;
            case State.Fly2Sky:
                rigidbody.AddRelativeForce(Vector3.forward * 1500f * rigidbody.mass * Time.deltaTime);
                if (this.transform.position.y > 300)
                {
                    if (audio.isPlaying)
                        audio.Stop();
                    state = State.Fly2Destination;
                    this.gameObject.layer = (int)csUnitBase.Layer.Projectile;
                    Destroy(this.gameObject, 30);
                }
                break;
            case State.Fly2Destination:
                // Aiming at the missile's own height keeps the heading level.
                this.vNext = new Vector3(this.posDestination.x, this.transform.position.y, this.posDestination.z) - this.transform.position;
                this.tobe = Quaternion.LookRotation(this.vNext);
                this.rigidbody.velocity = this.transform.forward * 32f;
                // Within 4 units horizontally, it stops and aims down at the ground point.
                if ((this.transform.position - new Vector3(this.posDestination.x, this.transform.position.y, this.posDestination.z)).magnitude < 4.0f)
                {
                    this.rigidbody.velocity = Vector3.zero;
                    state = State.Fly2Ground;
                    this.tobe = Quaternion.LookRotation(this.posDestination - this.transform.position);
                    collider.isTrigger = false;
                }
                break;
            case State.Fly2Ground:
                rigidbody.AddRelativeForce(Vector3.forward * 15f * rigidbody.mass * Time.deltaTime);
                break;
            case State.Nuking:
                state = State.AfterEffect;
                if (csArena.bAmIServer)
                {
                    csArena.theArena.DoAreaHit(this.unitLauncher.RID, goNuking.transform.position, fullDamageRange * fModifier, damageWidth, damageHeight);
                }
                Destroy(this.gameObject);
                break;
        }
        // Every step eases the rotation toward tobe at 30 degrees per second.
        this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, this.tobe, 30f * Time.deltaTime);
    }

    void OnCollisionEnter(Collision col)
    {
        // The guard keeps a second contact from spawning another explosion.
        if (this.state != State.Nuking)
        {
            this.state = State.Nuking;
            this.rigidbody.velocity = Vector3.zero;
            this.rigidbody.isKinematic = true;
            this.collider.enabled = false;
            this.goNuking = (GameObject)Instantiate(this.pfExplodeEffect);
            goNuking.transform.position = col.contacts[0].point;
            this.unitLauncher.ResetCam();
        }
    }
}
