/*
 * Holds one timed skill effect: its skill type, the RID it came from, its duration and its level,
 * with a copy constructor and a matching network read and write pair. No constructor sets tStart,
 * and isExpired compares the UTC seconds elapsed since tStart against tDuration.
 */
using UnityEngine;
using System;
using System.IO;

public class csEffect
{
	public csUnitBase.Skill type;
	public int ridFrom;
	public float tDuration;
	public int nSkillLevel = 1;
	public System.DateTime tStart;
	public GameObject goFX;
	
	public csEffect(csUnitBase.Skill type, int RID, float dTime, int nSkillLevel = 1)
	{
		this.type = type;
		this.ridFrom = RID;
		this.tDuration = dTime;
		this.nSkillLevel = nSkillLevel;
	}
	/// <summary>
	/// Copies the goFX reference along with the other fields, but not tStart.
	/// </summary>
	public csEffect(csEffect copyEffect)
	{
		type = copyEffect.type;
		ridFrom = copyEffect.ridFrom;
		tDuration = copyEffect.tDuration;
		goFX = copyEffect.goFX;
		nSkillLevel = copyEffect.nSkillLevel;
	}
	/// <summary>
	/// Reads fields in the same order and widths that SyncWrite writes them: byte type, int RID,
	/// half duration, byte level.
	/// </summary>
	public csEffect(ref csNetwork.typeSerialized sync)
	{
		type = (csUnitBase.Skill)sync.GetByte();
		ridFrom = sync.GetInt();
		tDuration = sync.GetHalf();
		nSkillLevel = sync.GetByte();
	}
	public void SyncWrite(ref BinaryWriter bw)
	{
		bw.Write((byte)type);
		bw.Write(ridFrom);
		bw.Write(csNetwork.Float2Half(tDuration));
		bw.Write((byte)nSkillLevel);
	}
	public bool isExpired
	{
		get
		{
			return (DateTime.UtcNow - tStart).TotalSeconds > tDuration;
		}
	}
}
