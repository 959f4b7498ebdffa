/*
 * Base for objects that send or receive periodic state snapshots. A non-null syncRoot turns
 * syncing on and isClient picks the role, so FixedUpdate either advances the receive timer or
 * tries a commit. Senders serialise through the overridable SyncWrite and send only when the bytes
 * differ from the last sent copy, at most every constSyncDuration scaled by syncAccel. Receivers
 * get SyncFrom, which records packet timing and calls SyncRead. NetStream objects are registered
 * in the static Syncs table by RID.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.IO;

public class csSyncBase : csMobileHelper {
	public csSyncBase syncRoot;
	byte[] dataSynced;
	protected float constSyncDuration = 0.2f;	// syncInterval
	protected float syncTime;
	protected float syncDelay;					// last delay
	protected float syncAccel = 1;
	protected float lastSynchronizationTime;
	public bool isClient = false;
	public bool isSyncObject {
		get
		{
			return syncRoot != null;
		}
	}
	public bool isSyncSender
	{
		get
		{
			return syncRoot != null && !isClient;
		}
	}
	public bool isSyncReceiver
	{
		get
		{
			return syncRoot != null && isClient;
		}
	}
	public int RID = 0;
	protected byte syncType = (byte)csNetEventHelper.NetEvent.NetStream;
	/// <summary>
	/// Keyed by RID; Dictionary.Add throws on a duplicate key, so EnableSync can run only once per
	/// RID while the entry exists.
	/// </summary>
	public static Dictionary<int, csSyncBase> Syncs = new Dictionary<int, csSyncBase>();
	
	public virtual void OnDestroy()
	{
		if(syncType == (byte)csNetEventHelper.NetEvent.NetStream)
		{
			Syncs.Remove(RID);
		}
	}
	
	public virtual void EnableSync(csSyncBase root)
	{
		// syncRoot is master type
		syncRoot = root;
		if(syncType == (byte)csNetEventHelper.NetEvent.NetStream)
		{
			Syncs.Add(RID, this);
		}
	}

	public virtual void FixedUpdate ()
	{
		if(syncRoot != null)
		{
			if(isClient)
			{
				UpdateSync();
			}
			else
			{
				CommitSync();
			}
		}
	}
	public void SyncFrom(ref csNetwork.typeSerialized sync)
	{
		if(isClient)
		{
			syncTime = 0;
			// syncDelay is the gap between the last two packets.
			syncDelay = Time.time - lastSynchronizationTime;
			lastSynchronizationTime = Time.time;
			SyncRead (ref sync);
		}
	}
	protected virtual void UpdateSync()
	{
		syncTime += Time.deltaTime;
	}
	protected void ExpireSync()
	{
		syncTime = constSyncDuration;
	}
	protected void AccelSync()
	{
		syncAccel = 2;
	}
	public void PauseSync()
	{
		syncAccel = 0;
	}
	public void ResumeSync()
	{
		syncAccel = 1;
	}
	private void CommitSync()
	{
		syncTime += Time.deltaTime;
		// syncAccel 2 halves the default 0.2 s wait to 0.1 s, while 0 stops periodic sends even as
		// the timer keeps growing.
		if(syncTime * syncAccel >= constSyncDuration)
		{
			_CommitSync(false);
		}
	}
	protected void _CommitSync(bool bForce = false)
	{
		var syncData = NextSyncData();
		// Unchanged data is not resent, and because the timer is not reset, each later step
		// compares again.
		if(bForce || dataSynced == null || !syncData.SequenceEqual(dataSynced))
		{
			syncTime = 0;
			syncAccel = 1;
			dataSynced = null;
			csNetEventHelper.SyncObject(RID, syncType, syncData);
			dataSynced = syncData;
		}
	}
	public virtual void WelcomeSync(int ridNewBie)
	{
		// With nothing sent yet, the timer is set to expire so the next commit sends at normal
		// rate; otherwise the last snapshot goes only to the new peer.
		if(dataSynced == null)
		{
			ExpireSync();
		}
		else
		{
			csNetEventHelper.SyncObject(RID, syncType, dataSynced, ridNewBie);
		}
	}
	/// <summary>
	/// One writer is reused: its stream is truncated before each snapshot, and ToArray returns a
	/// separate array.
	/// </summary>
	private BinaryWriter bw = new BinaryWriter(new MemoryStream() );
	byte[] NextSyncData()
	{
		bw.BaseStream.SetLength(0);
		SyncWrite(ref bw);
		return ((MemoryStream)bw.BaseStream).ToArray();
	}
	public virtual void SyncRead(ref csNetwork.typeSerialized sync)
	{
	}
	public virtual void SyncWrite(ref BinaryWriter bw)
	{
	}
}
