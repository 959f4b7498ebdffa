/*
 * Drives a tracked unit through a single engine wheel. NextFrame picks braking from the sign of
 * rpm against throttle, applies motor torque and resistance when not braking, turns the body with
 * Rotate, and adds a forward translation from rpm. It also scrolls the two track materials at
 * speeds that differ while turning, sets engine pitch from rpm, slides the cannon back after a
 * shot, and limits X tilt.
 */
using UnityEngine;

public class csTanker : csUnitBase
{
	public WheelCollider wheelEngine;
	Material catLeft;
	Material catRight;
	public Transform cannon;
	
	public override void AdjustCam (SmoothFollowAlign cam)
	{
		base.AdjustCam (cam);
		cam.distance = 13;
		cam.height = 8;
		cam.Targetheight = 4;
	}
	
	public override void Start ()
	{
		base.Start ();
		dzMuzzle = 1.3F;
		MaxXAngleMuzzle = 15;
		dCenter = 3.0F;
		// constraint unit moving
		rigidbody.centerOfMass = new Vector3(0, -3, 0);
		// Materials are fetched once by child path; renderer.material gives this renderer its own
		// copy, so scrolling here leaves other units untouched.
		if(catLeft == null)
		{
			catLeft = transform.FindChild("body/CaterPillar:Left").renderer.material;
			catRight = transform.FindChild("body/CaterPillar:Right").renderer.material;
		}
	}
	public override void ProduceDestroyedEffect ()
	{
		if(animation)
			animation.Play();
	}
	public override void CancelDestroyedEffect ()
	{
		if(animation)
			csMobileHelper.ShowAnimation(gameObject, "Unit_TK_Destroy", false);
	}

	override public void NextFrame (float tq, float ang)
	{
		ang *=RotateSpeed;

		if(wheelEngine.rpm * tq < 0)
		{
			bf = BaseTorque * 5;
		}
		if(wheelEngine.rpm * tq > 0)
		{
			bf = 0;
		}
		// A brake locked on the previous frame is released here, so motor torque can apply again.
		if(wheelEngine.brakeTorque == float.MaxValue)
		{
			bf = 0;
		}
		// Braking against a stopped wheel locks the brake and clears the last throttle.
		if(bf != 0 && wheelEngine.rpm == 0)
		{
			bf = float.MaxValue;
			ltq = 0;
		}

		wheelEngine.brakeTorque = bf;
		if(bf == 0)
		{
			wheelEngine.motorTorque = GetActualTorque (wheelEngine.rpm) * tq;
			wheelEngine.brakeTorque = GetWheelResist (wheelEngine.rpm);
		}

		float vLeftTex = 0;
		float vRightTex = 0;
		vLeftTex = vRightTex = wheelEngine.rpm * 0.0058f;
		
		if(ang != 0)
		{
			// Turning in place scrolls the tracks in opposite directions; while moving, the left
			// track slows to 66 percent for negative ang, the right track for positive.
			if(wheelEngine.rpm == 0)
			{
				vLeftTex = 0.58F * ang;
				vRightTex = -0.58F * ang;
			}
			// if it is moving then rotate rapidly, but slow down the belt speed
			else if(ang<0) 
			{
				vLeftTex *= 0.66F;
			}
			else
			{
				vRightTex *= 0.66F;
			}
			// Reversing flips the rotation axis, so the same steering input turns the other way
			// when backing up.
			transform.Rotate(wheelEngine.rpm >= 0? Vector3.up : Vector3.down, ang*Time.deltaTime * 0.52f);
		}
		if(wheelEngine.rpm !=0 )
		{
			transform.Translate(Vector3.forward*wheelEngine.rpm*wheelEngine.radius*0.15F*Time.deltaTime, Space.Self);
		}
		
		if(engineSound && csMobileHelper.bEffect)
		{
			engineSound.pitch = 0.9F + Mathf.Abs(wheelEngine.rpm)*0.00125F;
		}
		catLeft.mainTextureOffset = new Vector2(0, catLeft.mainTextureOffset.y + vLeftTex * Time.deltaTime);
		catRight.mainTextureOffset = new Vector2(0, catRight.mainTextureOffset.y + vRightTex * Time.deltaTime);
		// The cannon jumps to z -0.245 at a shot and returns over the shorter of 0.5 s and
		// GunCoolTime: 0.25 s into a 0.5 s return gives -0.1225.
		cannon.localPosition = new Vector3(cannon.localPosition.x, cannon.localPosition.y, 
		                                   Mathf.Lerp(-0.245F, 0, (Time.realtimeSinceStartup-tmShoot)/Mathf.Min(0.5F,GunCoolTime)) );
		limitXAxis(20);
	}
}
