/*
 * Drives a four-wheeled unit: it sets camera offsets, gun cooldown and muzzle limits, and locks
 * all wheel brakes on destruction. Each NextFrame turns torque and steering input into brake,
 * motor and steer values; Wheels[2] decides braking, Wheels[3] drives engine pitch and wheel spin,
 * and the first two wheels steer.
 */
using UnityEngine;

/*
 *  Class: csHealer
 *  Description: Controller for target healing mobile and its effect
 */
public class csHealer : csUnitBase {
	public WheelCollider[]	Wheels = null;
	public Transform[]		tWheels = null;
	
	public override void AdjustCam (SmoothFollowAlign cam)
	{
		base.AdjustCam (cam);
		cam.distance = 9;
		cam.height = 6;
		cam.Targetheight = 4;
	}

    public override void RevisionControl()
    {
        base.RevisionControl();
        this.GunCoolTime = 0.75f;
    }

	public override void Start ()
	{
		RotateSpeed = 20f;
		base.Start ();
		ltq = 0;
		dzMuzzle = 0.2226086f;
		MaxXAngleMuzzle = 10;
		rigidbody.centerOfMass = new Vector3(0, 0.5f, 0);
	}

	
	public override void OnDestroyed (int byRID)
	{
		base.OnDestroyed (byRID);
		for(int i=0; i<Wheels.Length; i++)
        {
			WheelCollider wh = Wheels[i];
			wh.brakeTorque = float.MaxValue;
		}
	}

	public override void ProduceDestroyedEffect ()
	{
		if(animation) {
			animation.Play();
		}
	}

	public override void CancelDestroyedEffect ()
	{
		if(animation) {
			csMobileHelper.ShowAnimation(this.gameObject, "Unit_HL_Destroy", false);
		}
	}

	public override void NextFrame (float tq, float ang)
	{
        Transform tr = tGunMuzzle[0];
        // The muzzle slides from 0 to 0.05 over one GunCoolTime after a shot, and Lerp holds it
        // there afterwards.
        tr.localPosition = new Vector3(tr.localPosition.x, tr.localPosition.y, Mathf.Lerp(0.0f, 0.05f, (Time.realtimeSinceStartup - this.tmShoot) / GunCoolTime));
		float fVelo = 0;
		ang *= RotateSpeed;
		if(ang!=0 && tq == 0)
        {
			bf = 0;
			if(localInput != null)
            {
				tq = ltq = 1;
			}
		}
		// Torque against the wheel's spin brakes at five times BaseTorque; torque with the spin
		// releases the brake.
		if(Wheels[2].rpm*tq < 0)
			bf = BaseTorque * 5;
		if(Wheels[2].rpm*tq > 0)
			bf = 0;
		// At a standstill with a brake set, the wheels lock at the maximum brake, and a network
		// unit with no vertical input drops its torque.
		if(bf != 0 && Wheels[2].rpm == 0)
        {
			if(netInput!=null && netInput.vertical == 0)
				tq = ltq = 0;
			bf = float.MaxValue;
		}
		for(int i=0;i<Wheels.Length;i++)
        {
			WheelCollider wh = Wheels[i];
			wh.brakeTorque = (bf != 0)? bf:GetWheelResist(wh.rpm);
			wh.motorTorque = GetActualTorque( wh.rpm) * tq;
		}
		Wheels[0].steerAngle = ang;
		Wheels[1].steerAngle = ang;
		fVelo = Wheels[3].rpm;
		for(int i=0;i<2;i++)
        {
			Transform tmp = tWheels[i].parent;
			tmp.localEulerAngles = new Vector3(tmp.localEulerAngles.x, ang, tmp.localEulerAngles.z);
		}
		if(engineSound && csMobileHelper.bEffect)
			engineSound.pitch = 1.0f + Mathf.Abs(fVelo) * 0.005f;
		for(int i=0;i<4;i++)
        {
            // rpm × 6 gives degrees per second, since one turn is 360 degrees per 60 seconds.
            tWheels[i].Rotate(Vector3.right, fVelo * 6 * Time.deltaTime);
		}
		limitXAxis( 20);
	}
}
