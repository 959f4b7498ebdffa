/*
 * Flies a hovering unit. Each NextFrame smooths the V and H inputs into the animator, eases height
 * toward ground height plus yTarget, yaws by H, and moves forward by a thrust scaled by blade
 * tilt. Awake scales stats by the z scale, and Start then sets both wing rotators spinning.
 * Destruction stops the wings and hands the body to gravity; cancelling it makes the body
 * kinematic again.
 */
using UnityEngine;

public class csAnimDrone : csAnimUnitBase
{
    public Transform tBlade;

    public csSimpleRotate wingLeft, wingRight;

    public float yTarget = 16f;
    float _V, _H;

    public override void Awake()
    {
        base.Awake();

        BoosterMultiplier = 3.0f;
        setFactor(transform.localScale.z);

        bCanDirectAim = true;
    }

    public override void Start()
    {
        base.Start();

        wingRight.vRotate.y = wingLeft.vRotate.y = 1200f;
    }

    public override void ProduceDestroyedEffect()
    {
        base.ProduceDestroyedEffect();
        wingRight.enabled = wingLeft.enabled = false;
        rigidbody.useGravity = true;
        rigidbody.isKinematic = false;
    }

    public override void CancelDestroyedEffect()
    {
        base.CancelDestroyedEffect();
        rigidbody.isKinematic = true;
        wingRight.enabled = wingLeft.enabled = true;
    }

    public override bool CanHit(Vector3 posTarget)
    {
        if (base.CanHit(posTarget))
            return (Vector3.Dot(transform.forward, posTarget - transform.position) > 0.9f);
        return false;
    }

    public override void NextFrame(float V, float H)
    {
        _V = Mathf.Lerp(_V, V, Time.deltaTime);
        Anim.Walk(_V);

        // Mirroring H while reversing keeps the steering sense, both for the animator and for the
        // yaw below.
        if (V < 0)
            H = -H;
        _H = Mathf.Lerp(_H, H, Time.deltaTime);
        Anim.Turn(_H); // Left / Right는 최소 전진 속도와 연관된다.

        // 상하 제어 => Y축 값을 목표치로 수렴
        float dv = 0;
        float dY = HorsePower / rigidbody.mass;
        // Only the velocity output dv is used. It restarts from zero each frame and is capped at
        // HorsePower / mass, e.g. 500 / 50 gives 10 per second.
        float dH = Mathf.SmoothDamp(transform.position.y, GetGroundHeight(transform.position) + yTarget, ref dv, 0.5f, dY);
        transform.Translate(0, dv * Time.deltaTime, 0);

        // 좌우 제어 - Up vector를 기준으로 ROLL PITCH YAW
        transform.Rotate(Vector3.up, H * RotateSpeed * Time.deltaTime);

        // 전후 제어
        float Q = Vector3.Dot(tBlade.up, transform.forward) * dY * Mathf.Abs(V);
        transform.Translate(Vector3.forward * Q * Time.deltaTime, Space.Self);
        
        Anim.UpdateState(this);
    }
}
