/*
 * Drives a two-wheeled unit with front steering, lighter armor points, and its own camera and
 * muzzle settings. NextFrame follows the same brake rules as the other wheeled units, but it locks
 * with a brake equal to the body mass and scales motor torque by 1.75.
 */
using UnityEngine;

/*
 *  Class: csMezzer
 *  Description: Mezzer Mobile and its effect
 */
public class csMezzer : csUnitBase
{
	public WheelCollider	WheelFront = null;
	public WheelCollider 	WheelBack = null;
	public Transform	tWF = null;
	public Transform	tWR = null;
	public Transform	tWB = null;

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
        org_AP = 50;
        armor = 5;
    }

	public override void Start ()
	{
		base.Start ();
		dzMuzzle = 0.5f;
		MaxXAngleMuzzle = 60;
	}

	public override void OnDestroyed (int byRID)
	{
		base.OnDestroyed (byRID);
		WheelFront.brakeTorque = WheelBack.brakeTorque = float.MaxValue;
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
			csMobileHelper.ShowAnimation(this.gameObject, "Unit_MZ_Destroy", false);
		}
	}

	public override void NextFrame (float tq, float ang)
	{
		ang *= RotateSpeed;
		float fVelo = 0;
        // Input test
        if(ang!=0 && tq == 0){
            bf = 0;
			if(localInput != null)
            {
				tq = ltq = 1;
			}
		}
		if(WheelBack.rpm*tq < 0)
			bf = BaseTorque * 5;
		if(WheelBack.rpm*tq > 0)
			bf = 0;
		if(bf != 0 && WheelBack.rpm == 0)
        {
			if(netInput != null && netInput.vertical == 0)
				tq = ltq = 0;
			bf = rigidbody.mass;
		}
		if(bf == 0){
			WheelFront.brakeTorque = GetWheelResist( WheelFront.rpm);
			WheelBack.brakeTorque = GetWheelResist( WheelBack.rpm);
		}
		else {
			WheelBack.brakeTorque = WheelFront.brakeTorque = bf;
		}
		WheelFront.motorTorque = GetActualTorque( WheelFront.rpm) * 1.75f * tq;
		WheelBack.motorTorque =  GetActualTorque( WheelBack.rpm) * 1.75f * tq;
		fVelo = WheelBack.rpm;
		WheelFront.steerAngle = ang;
		// The rear wheel visual tilts opposite to the steer angle.
		tWB.localRotation = Quaternion.AngleAxis(-ang, Vector3.forward);
		// Turning resistance grows with rear rpm: rpm 60 gives 60 / 12 + 5 = 10.
		rigidbody.angularDrag = Mathf.Abs(fVelo/12f)+5f;
		tWF.Rotate(Vector3.right, fVelo*6*Time.deltaTime);
		tWR.Rotate(Vector3.right, fVelo*6*Time.deltaTime);
		if(engineSound && csMobileHelper.bEffect)
			engineSound.pitch = 1.0f + Mathf.Abs(fVelo*0.0015f);
		// The muzzle moves from 0.1 to 0.23 over one GunCoolTime after each shot.
		tGunMuzzle[0].localPosition = new Vector3(tGunMuzzle[0].localPosition.x, tGunMuzzle[0].localPosition.y, Mathf.Lerp(0.1f, 0.23f, (Time.realtimeSinceStartup-tmShoot) / GunCoolTime));
		// The center of mass sinks as rpm rises, from 0.1 at rest to -0.15 at rpm 1 and toward
		// -0.4 at high rpm.
		rigidbody.centerOfMass = new Vector3(0, 0.1f-0.5f*(1.0f-1.0f/(1+fVelo*fVelo)), 0);
		limitXAxis( 20);
	}
}
