/*
 * Spawned area effect that, once per second, applies a csEffect around its position using the
 * owner's team. If tmEngage is positive it destroys itself after that many seconds. SetInfo must
 * run before Start and the first tick, because both need its values.
 */
using UnityEngine;

public class csRepeatEffect : MonoBehaviour
{
	csUnitBase unitMother;
	public csUnitBase.Skill effectType;
	public float Range;
	public float RangeAltitude;
	public bool Hostile = true;
	int nSkillLevel;
	float tDelay = 1, tmValid = 1, tmEngage;
	int idTeam;

	public void SetInfo(csUnitBase unitMother, float tmEngage, int nSkillLevel, float tmValid)
	{
		this.unitMother = unitMother;
		this.nSkillLevel = nSkillLevel;
		this.tmEngage = tmEngage;
		this.tmValid = tmValid;
		// Range is scaled by (5+level)/5, so level 5 doubles it. Calling this again compounds the
		// scaling.
		Range *= (5 + nSkillLevel) / 5.0f;
		idTeam = unitMother.idTeam;
	}

	void Start()
	{
		if(tmEngage > 0)
			Destroy(gameObject, tmEngage);
	}

	void Update()
	{
		// tDelay starts at 1, so the first pulse comes one second after spawning.
		tDelay -= Time.deltaTime;
		if(tDelay <= 0){
			tDelay = 1;
			// A RangeAltitude of 0 uses the overload taking a bool. Otherwise the altitude range
			// is passed.
			if(RangeAltitude == 0){
				csArena.theArena.DoAreaEffect(transform.position, new csEffect(effectType, unitMother.RID, tmValid, nSkillLevel), idTeam, Range, true, !Hostile);
			} else {
				csArena.theArena.DoAreaEffect(transform.position, new csEffect(effectType, unitMother.RID, tmValid, nSkillLevel), idTeam, Range, RangeAltitude, !Hostile);
			}
		}
	}
}
