/*
 * Adds an Animator helper to the unit base. Awake builds it through the overridable
 * InitializeAnim, and hold, destruction and damage updates each push state to it. Subclasses call
 * setFactor in their own Awake to scale combat stats by model scale.
 */
using UnityEngine;

public class csAnimUnitBase : csUnitBase
{
    protected csAnimHelper Anim;

    public int nTrack = -1;

    public override void AdjustCam( SmoothFollowAlign cam)
    {
        base.AdjustCam(cam);

        float s = transform.localScale.y; // 3D 화 몬스터의 체적에 비례한다고 가정
        cam.distance = 4 + s;
        cam.height = 2.8f + s;
        cam.Targetheight = 1f * s;
    }

    public override void Awake()
    {
        base.Awake();

        InitializeAnim();
    }

    protected override void HoldMotion(bool bHold)
    {
        base.HoldMotion(bHold);
        Anim.Pause(bHold);
    }

    /// <summary>
    /// Subclasses override this to install a richer helper; it runs inside Awake, so Anim exists
    /// before Start.
    /// </summary>
    protected virtual void InitializeAnim()
    {
        Anim = new csAnimHelper();
        Anim.Initialize( GetComponent<Animator>());
    }

    public override void Start()
    {
        base.Start();

        constSyncDuration = 0.2f;
    }

    protected void setFactor(float fMultiplier)
    {
        // HP and AP scale linearly, armor and gun power by the square root, and piercing gains the
        // root. For example, a multiplier of 4 gives ×4, ×4, ×2, ×2 and +2.
        org_HP *= fMultiplier;
        org_AP *= fMultiplier;
        armor *= Mathf.Sqrt(fMultiplier);
        GunPower *= Mathf.Sqrt(fMultiplier);
        GunPiercing += Mathf.Sqrt(fMultiplier);
    }

    public override void OnDestroyed(int byRID)
    {
        base.OnDestroyed(byRID);
        Anim.UpdateState(this);
    }

    public override void UpdateDamageEffect()
    {
        base.UpdateDamageEffect();
        Anim.UpdateState(this);
    }
}
