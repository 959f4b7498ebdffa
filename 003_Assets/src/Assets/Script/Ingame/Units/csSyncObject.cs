/*
 * Adds transform syncing to csSyncBase for rigidbody objects. The sender writes a half-precision
 * position and either a full rotation or only the Y angle, each pushed ahead by
 * csNetwork.fLatency. The receiver keeps the previous and newest samples and, in UpdateSync,
 * interpolates between them over constSyncDuration, easing toward the result when only Y is
 * synced. FixedUpdate also estimates velocity, pauses periodic sends while the rigidbody sleeps,
 * and accumulates distance moved.
 */
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System.Linq.Expressions;

public class csSyncObject : csSyncBase
{
	public Vector3 velocity;
	protected Vector3 _position;
	protected float _sY;
	protected float _eY;
	protected bool bQuaternion = false;
	protected Quaternion _sA;
	protected Quaternion _eA;
	protected Vector3 _cV = Vector3.zero;
	protected Vector3 _sP = Vector3.zero;
	protected Vector3 _eP = Vector3.zero;
	public float RotateSpeed = 20;
	public bool bLerpMove = false;
	public float acc_moved = 0;
	public float _velocity
	{
		get
		{
			return velocity.magnitude;
		}
	}
	public override void Start ()
	{
		base.Start ();
	}
	public void ResetSyncTransform()
	{
		_position = _eP = _sP = transform.position;
		_eY = _sY = transform.localEulerAngles.y; 
		velocity = Vector3.zero;
		ClearTrail ();
	}
	public override void FixedUpdate()
	{
		base.FixedUpdate();
		if(rigidbody)
		{
			if(rigidbody.IsSleeping())
			{
				PauseSync();
			}
			else
			{
				ResumeSync();
			}

			// acc_moved grows by the change in truncated integer position, capped at 1 per step:
			// going from x 0.9 to 1.1 adds 1, while 1.1 to 1.9 adds 0.
			var f = (iVector(transform.position) - iVector(_position)).magnitude;
			// Only the ref velocity output of SmoothDamp is used; its return value is discarded.
			Vector3.SmoothDamp(_position, transform.position, ref velocity, Time.fixedDeltaTime);

			acc_moved += Mathf.Clamp(f, 0, 1);
		}
		_position = transform.position;
	}
	Vector3 iVector (Vector3 v)
	{
		return new Vector3((int)(v.x), (int)v.y, (int)v.z);
	}
	public void ClearTrail()
	{
		_position = transform.position;
	}

	public override void SyncWrite (ref BinaryWriter bw)
	{
		if(rigidbody)
		{
			csNetEventHelper.WriteHalf3(ref bw, transform.position + rigidbody.velocity * (csNetwork.fLatency) );
			if(bQuaternion)
			{
				csNetEventHelper.WriteQuaternion(ref bw, transform.rotation);
			}
			else
			{
				bw.Write(csNetwork.Float2Half(transform.localEulerAngles.y + rigidbody.angularVelocity.y * (csNetwork.fLatency) ));
			}
		}
	}
	public override void SyncRead (ref csNetwork.typeSerialized sync)
	{
		if(rigidbody)
		{
			_sP = _eP;
			_eP = sync.GetHalf3();
			// _cV is the average velocity between samples: 1 unit apart over 0.2 s gives 5 units
			// per second.
			_cV = (_eP - _sP)/constSyncDuration;
			if(bQuaternion)
			{
				_sA = transform.rotation;
				_eA = sync.GetQuaternion();
			}
			else
			{
				_sY = _eY;
				_eY = sync.GetHalf();
			}
		}
	}

	protected override void UpdateSync ()
	{
		base.UpdateSync ();
		if(rigidbody && lastSynchronizationTime > 0)
		{
			if(bQuaternion)
			{
				// The ratio passes 1 when packets are late, and Lerp clamps it, so the object
				// holds at the newest sample.
				transform.position = Vector3.Lerp(_sP, _eP, (Time.time - lastSynchronizationTime)/(constSyncDuration));
				transform.rotation = Quaternion.Lerp(_sA, _eA, (Time.time - lastSynchronizationTime)/(constSyncDuration));
			}
			else
			{
				float syncRatio = (Time.time - lastSynchronizationTime)/(constSyncDuration);
				var p = Vector3.Lerp(_sP, _eP, syncRatio);
				// Moves 3 times fixedDeltaTime of the way each step, so a 0.02 s step covers 6
				// percent.
				transform.position = Vector3.Lerp(transform.position, p, 3*Time.fixedDeltaTime);
				var sy = Mathf.LerpAngle(_sY, _eY, syncRatio);
				var r = transform.localEulerAngles;
				r.y = bLerpMove? Mathf.LerpAngle(r.y, sy, 3*Time.fixedDeltaTime) : sy;
				transform.localEulerAngles = r;
			}
		}
	}
}
