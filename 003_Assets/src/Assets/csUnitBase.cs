/*
 * Drives one arena unit on top of the destructable base: driving torque, a turret that aims, leads
 * and fires projectiles, up to three skill slots with cooldowns and charges, and a list of timed
 * effects tracked by a bitmask. Awake allocates the slot arrays, then Start runs Reset, which
 * loads the skill tables and then ApplyUnitSpec scales them. Each FixedUpdate ticks and expires
 * effects, refills charges, auto-attacks and passes input to NextFrame. Skills enter through
 * DoAction or UseXtra and then AddEffect/OnStartEffect, spend charges via SkillUsed, and are
 * undone in OnEndEffect. Target changes go through the unitTarget setter, which broadcasts them
 * only on the sync sender.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class csUnitBase : csDestructable
{
	/// <summary>
	/// Values are used directly as Unity physics layer indices: Ground in raycast and linecast
	/// masks, and Unit, Reflector and Ghost are assigned to gameObject.layer.
	/// </summary>
	public enum Layer
	{
		Unit = 11,
		Projectile = 12,
		Interactive = 13,
		Shield = 14,
		Ground = 15,
		Reflector = 16,
		Ghost = 17
	}

	public enum Btn { BTN_1, BTN_2, BTN_3, BTN_MAX, BTN_MANUAL, BTN_AUTO }
	
	/// <summary>
	/// The integer value of each entry indexes SkillCoolTime, SkillAccCount and SkillEngaging (26
	/// entries each) and is the bit position in fEffect, so adding or reordering entries means
	/// updating all three tables in step.
	/// </summary>
	public enum Skill {
		None = 0, Rush, RapidFire, LockDownShot, Mine,
		ConfuseShot, AreaSlow, Cloaking, Nuke, CoolReset,
		LeaveMeAlone, AreaAttackBoost, Scorch, RepairSelf, ArmorBoost,
		Reflect, AreaArmorBoost, Threat, AreaShield, MeltDown, RemoveBuff,
		AreaDotRepair, DropMedKit, Spawn, Score, Phoenix
	}
	
	/// <summary>
	/// Negative values are non-player kinds; non-negative values index the '/'-separated garage
	/// name list in ToString and are passed as the unit index to csSkillCommand.GetSkillIndex.
	/// </summary>
	public enum Type {
		Creep = -5,
		Hostile = -4,
		Minion = -3,
		Turret = -2,
		Home = -1,
		MZ = 0, NK, TK, DD, HL
	}
	
	public Type unitTag;
	public static Color ColorBlueTeam = new Color(0, 0.234375f, 0.66015625f);	
	[HideInInspector] public Player player;
	public GameObject clothFlag;
	public UnitSpec spec { get; private set; }
	/// <summary>
	/// Set in Start to 65% of the bounds half-height; posCenter lifts the position by this amount
	/// along the unit's up axis.
	/// </summary>
	public float dCenter { get; protected set; }
	public float HorsePower = 100;
	public float BaseTorque = 10;
	public float BoosterMultiplier = 10;
	public bool bGuessShot = true;
	public float GunPower = 10;
	public float GunPiercing = 1;
	public float GunCoolTime = 1;
	public float Sight_Range = 100;
	public float Gun_Range = 0;
	public float GunRotateSpeed = 360;
	public float dzMuzzle = 0.5f;
	public float MaxXAngleMuzzle = 15;
	public float MaxPrjSpeed = 40;
	/// <summary>
	/// Base cooldown in seconds per skill, indexed by (int)Skill; Reset copies the value into
	/// tmAuxCool and ApplyUnitSpec divides it by the spec multiplier, e.g. Rush 30 s becomes 20 s
	/// with a multiplier of 1.5.
	/// </summary>
	public static float[] SkillCoolTime = {
		0, 30, 45, 180, 90, 60,  90, 120, 180, 120, 
		15, 60,  12,  90,  60, 180, 90, 20, 180,  30,
		60, 60, 60,   30,   3,  0
	};
	
	/// <summary>
	/// Per-slot cooldown in seconds; slots 0 and 1 come from the tables, slot 2 (the extra item) is
	/// forced to 1 in Reset.
	/// </summary>
	protected float[] tmAuxCool;
	protected float[] tmAuxEngage;
	/// <summary>
	/// Per-slot skill power multiplier from the spec; only slots 0 and 1 have an entry.
	/// </summary>
	protected float[] fAuxModifier;
	/// <summary>
	/// Realtime stamp of the last use or the last recharge, compared against
	/// Time.realtimeSinceStartup.
	/// </summary>
	protected float[] tmAuxUsed;
	public Skill[] typeAux = new Skill[3];
	/// <summary>
	/// Maximum charges per slot; 0 marks a slot whose readiness is gated by cooldown instead of
	/// charges.
	/// </summary>
	protected int[] nAccAux = new int[3];
	public int[] nLeftAux = new int[3];
	
	public Transform tGunXAxis, tGunYAxis;
	public Transform[] tGunMuzzle;
	public GameObject pfBullet, pfMuzzleEffect;
	public GameObject goBooster;
	public AudioClip sndShoot;

	/// <summary>
	/// Shot counter; nShoot % muzzle count selects the muzzle, so multi-barrel units alternate
	/// barrels on each shot.
	/// </summary>
	protected int nShoot = 0;
	/// <summary>
	/// Charges per slot, indexed by (int)Skill; 1 means a single use that returns after the
	/// cooldown, while Mine and DropMedKit hold 3 and Scorch 12.
	/// </summary>
	public static int[] SkillAccCount = {
		0, 1, 1, 1, 3,    1, 1, 1, 1, 1,
		1, 1, 12, 1, 1,   1, 1, 1, 1, 1,
		1, 1, 3, 1, 1,    1
	};

	/// <summary>
	/// Base effect duration in seconds per skill; ApplyUnitSpec multiplies it by fAuxModifier and
	/// UseXtra multiplies it by 1.2.
	/// </summary>
	public static int[] SkillEngaging = {
		0, 5, 15, 10, 0,   15, 30, 20, 0, 0, 
		0, 8, 0,  15, 10, 15, 15, 5, 20, 10,
		10, 15, 10, 0, 0, 15
	};
	
	
	public float FX_Scale { get; protected set; }
	
	[HideInInspector] public csUnitBase _unitTarget;
	
	/// <summary>
	/// Writes are ignored unless this instance is the sync sender, and also when the value is
	/// unchanged. Otherwise ChangeAimTarget is broadcast with the new RID (0 for null) before
	/// storing, and a unit whose RID is 0 is stored as null. Code that writes _unitTarget directly
	/// (Reset, ConfuseShot, OnDestroyed) skips the broadcast.
	/// </summary>
	public csUnitBase unitTarget {
		get {
			return _unitTarget;
		}
		set {
			if(!isSyncSender)
				return;
			
			if(_unitTarget == value)
				return;
			
			int ridTarget = (value == null) ? 0 : value.RID;
			
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.ChangeAimTarget, RID, ridTarget, false);
			if(ridTarget != 0) {
				_unitTarget = value;
				bFollowTarget = true;
			}
			else {
				_unitTarget = null;
				bFollowTarget = false;
			}
		}
	}
	[HideInInspector] public bool bFollowTarget;
	[HideInInspector] public bool bHoldPosition;

	/// <summary>
	/// True only when a csControl is attached and its connection is Local; this guards the calls
	/// that update the local input and UI.
	/// </summary>
	public bool isLocalPlayer {
		get { return localInput != null && localInput.connection == csControl.From.Local; }
	}

	/// <summary>
	/// When set, AimGun does not rotate the turret and only checks CanHit, and Shoot fires along
	/// the hull's forward instead of the predicted direction.
	/// </summary>
	protected bool bCanDirectAim;
	private int _AimRID;
	protected List<csEffect> effectOnBullet;
	public csControl localInput;
	public NetControl netInput;
	public AudioSource engineSound;
	public Material matDefault;
	protected Material matUsed, matCloaking;
	public List<csEffect> effects = new List<csEffect>();
	protected csDynamic oldDynamics;
	protected bool isDetected = false;
	[HideInInspector] public float tmShoot;
	[HideInInspector] public float tmAttention;
	[HideInInspector] public float tmHit;
	
	private float FX_Height;
	/// <summary>
	/// Bitmask in which bit n is set while an effect of Skill n is active. IsSuffering reads it
	/// without locking effects. OnStartEffect and every OnRepeatedEffect set it, and OnEndEffect
	/// and OnRevive clear it; the highest Skill value is 25, so the % 32 never wraps.
	/// </summary>
	private int fEffect = 0;

	[HideInInspector] public csMinimapMarker marker;
	public bool bAutoFire = true;
	public int nKill;
	public int nAssist;
	public int nDeath;
	public int nMinionKill;
	protected SmoothFollowAlign camFollow;

	/// <summary>
	/// Player units show their fancy name and name. Other units use localized text with the RID
	/// appended, or for tags with a positive RID the garage name at index (int)unitTag.
	/// </summary>
	public override string ToString() {
		if(player != null)
			return player.strFancyName + " " + player.Name;
		else
			switch(unitTag) {
				case Type.Hostile: return csText.get(csText.Type.UNIT_HOSTILE) + RID;
				case Type.Creep: return csText.get(csText.Type.UNIT_CREEP) + RID;
				default: return (RID > 0) ? csText.get(csText.Type.GARAGE_UNITNAME).Split('/')[(int)unitTag] : csText.get(csText.Type.UNIT_GUARDIAN);
			}
	}

	public virtual void RevisionControl() {		
	}

	/// <summary>
	/// Allocates the per-slot arrays that Reset and ApplyUnitSpec index, so these must exist before
	/// Start. It links a csControl found on the same object back to this unit, then adds the unit
	/// to the arena list when an arena exists.
	/// </summary>
	public override void Awake() {
		base.Awake();
		tmAuxCool = new float[3];
		tmAuxEngage = new float[3];
		fAuxModifier = new float[] { 1, 1 };
		tmAuxUsed = new float[3];
		nAccAux = new int[3];
		nShoot = 0;
		oldDynamics = new csDynamic();
		
		if(localInput == null) {
			localInput = GetComponent<csControl>();
			if(localInput != null) {
				localInput.myUnit = this;
				localInput.RID = RID;
			}
		}
		if(csArena.theArena)
			csArena.theArena.AddList(this);
	}
	
	[HideInInspector] public static UnityEngine.Object pfSmoke;
	[HideInInspector] public static UnityEngine.Object pfMine, pfGadget, pfMedKit;
	public static AudioClip sndOperation, sndIllegal, sndLeaveMeAlone, sndAreaSlow,
		sndCloaking, sndRemoveBuff;

	/// <summary>
	/// pfSmoke doubles as the loaded flag, so later calls do nothing. Sounds are skipped in master
	/// server mode, but prefabs are loaded in every mode because mines, med kits and gadgets are
	/// spawned there too.
	/// </summary>
	public static void LoadCommonResources() {
		if(pfSmoke == null) {
			if(!csGame.bMasterServerMode) {
				sndOperation = Resources.Load("Sound/Operation") as AudioClip;
				sndIllegal = Resources.Load("Sound/Illegal") as AudioClip;
				sndLeaveMeAlone = Resources.Load("Sound/LeaveMeAlone") as AudioClip;
				sndAreaSlow = Resources.Load("Sound/AreaSlow") as AudioClip;
				sndCloaking = Resources.Load("Sound/Cloaking") as AudioClip;			
				sndRemoveBuff = Resources.Load("Sound/RemoveBuff") as AudioClip;
			}
			
			pfSmoke = Resources.Load("Effects/pfDamaged Fire Smoke");
			pfMine = Resources.Load("Units/pfMine");
			pfMedKit = Resources.Load("Units/pfMedKit");
			pfGadget = Resources.Load("Units/pfGadget");			
		}
	}
	
	/// <summary>
	/// Order matters here. RevisionControl runs before base.Start, then Reset loads the skill slots
	/// and team material, and the rendered bounds then size FX_Scale, FX_Height and dCenter.
	/// </summary>
	public override void Start() {
		if(csArena.theArena)
			csArena.theArena.RegisterOnMap(this);
		
		if(player != null && clothFlag) {
			// A flag value of 8099 selects a picture downloaded from the player's URL, or no
			// texture when the URL is empty; any other value loads imgFlag/<flag> from Resources.
			if(player.flag == 8099) {
				if(!string.IsNullOrEmpty(player.URL)) {
					csGame.theGame.LoadPicture(player.URL, (url, texture) => {
						clothFlag.renderer.material.mainTexture = texture;
					});
				}
				else
					clothFlag.renderer.material.mainTexture = null;
			}
			else
				clothFlag.renderer.material.mainTexture = Resources.Load("imgFlag/" + player.flag) as Texture2D;
		}
		
		RevisionControl();
		
		base.Start();
		nKill = nAssist = nDeath = nMinionKill = 0;
		constSyncDuration = 0.25f;
		
		Reset();
		
		// The center of mass is placed 2 units below the origin. Velocities are cleared only when
		// the body is not kinematic, then the body is put to sleep.
		if(rigidbody) {
			rigidbody.centerOfMass = new Vector3(0, -2, 0);
			
			if(!rigidbody.isKinematic) {
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
			}
			rigidbody.Sleep();
		}
		
		if(engineSound && csMobileHelper.bEffect)
			engineSound.Play();
		
		Vector3 bound = csGraphics.GetBounds(transform, true).extents;
		
		FX_Scale = bound.x;
		FX_Height = bound.y;
		dCenter = bound.y * 0.65f;
		
		// With -1000 stamps, GetCoolTime gives max(0, -1000 + 30 - t) = 0 at any time t ≥ 0, so
		// every skill starts ready.
		for(int i = 0; i < tmAuxUsed.Length; i++)
			tmAuxUsed[i] = -1000;
	}
	
	public void SetControl(csControl control) {
		localInput = control;
	}
	
	/// <summary>
	/// Stores the camera so ResetCam can reapply these distances later; subclasses override this to
	/// use other framing.
	/// </summary>
	public virtual void AdjustCam(SmoothFollowAlign cam) {
		camFollow = cam;
		
		cam.target = transform;
		cam.targetThrough = null;
		cam.distance = 13;
		cam.height = 9;
		cam.Targetheight = 6;
	}
	
	public void ResetCam() {
		if(camFollow != null)
			AdjustCam(camFollow);
	}
	
	/// <summary>
	/// Passing false restores the team-tinted matUsed, not the cloaking material.
	/// </summary>
	public void SetTransparent(bool bTransparent) {
		SetMaterial(bTransparent ? csArena.ResourceLoad("Effects/Materials/", "Transparent") as Material : matUsed, transform);
	}

	/// <summary>
	/// Slots 0 and 1 reload their raw table values, and ApplyUnitSpec then scales those fresh
	/// values, so the tables must be loaded first. The extra slot 2 gets one charge, a 1 s cooldown
	/// and nAccAux 0, which makes IsReady4Use gate it by cooldown. XtraEnable receives slot 2's
	/// previous charge count before it is overwritten.
	/// </summary>
	public override void Reset() {
		base.Reset();
		
		isDetected = false;
		_unitTarget = null;
		tmShoot = 0;
		
		if(goBooster)
			goBooster.SetActive(false);
		
		for(int i = 0; i < 2; i++) {
			tmAuxCool[i] = SkillCoolTime[(int)typeAux[i]];
			tmAuxEngage[i] = SkillEngaging[(int)typeAux[i]];
			nLeftAux[i] = nAccAux[i] = SkillAccCount[(int)typeAux[i]];
		}
		
		if(typeAux.Length > 2 && typeAux[2] != Skill.None) {
			if(isLocalPlayer)
				localInput.XtraEnable(nLeftAux[2]);
			
			nLeftAux[2] = 1;
			tmAuxCool[2] = 1;
			nAccAux[2] = 0;
		}
		
		ApplyUnitSpec();
		SetTeam(idNativeTeam);
	}
	
	/// <summary>
	/// For player units the spec is parsed once from player.strSpec, and the stat multipliers (AP,
	/// HP, gun, engine) apply only on that first call. The slot scaling below runs on every Reset.
	/// Example: an EnginePower total of 1.2 multiplies HorsePower by (1.2 - 1) * 2 + 1 = 1.4.
	/// Non-player units return early and keep their raw table values.
	/// </summary>
	public virtual void ApplyUnitSpec() {
		if(player == null)
			return;
		
		if(spec == null) {
			spec = new UnitSpec();
			spec.ApplySpecString(unitTag, player.strSpec, UnitSpec.Spec.AP, UnitSpec.Spec.idSkin);
			
			MaxPrjSpeed = 40 * spec.GetTotal(UnitSpec.Spec.GunPowerHeight);
			
			org_AP *= spec.GetTotal(UnitSpec.Spec.AP);
			org_HP *= spec.GetTotal(UnitSpec.Spec.HP);
			
			GunPiercing *= spec.GetTotal(UnitSpec.Spec.GunPowerHeight);
			GunPower *= spec.GetTotal(UnitSpec.Spec.GunPowerWidth);
			GunCoolTime /= (spec.GetTotal(UnitSpec.Spec.GunCoolTime));
			
			HorsePower *= (spec.GetTotal(UnitSpec.Spec.EnginePower) - 1) * 2 + 1;
		}
		
		int unitIndex = (int)unitTag;
		for(int i = 0; i < 2; i++) {
			int skillIndex = csSkillCommand.GetSkillIndex(unitIndex, typeAux[i]);
			
			// Example: a Skill1Power total of 1.5 on a 3-charge slot adds (int)(0.5 * 10) = 5
			// charges, giving 8; single-charge slots never gain extra charges.
			tmAuxCool[i] /= spec.GetTotal(UnitSpec.Spec.Skill1CoolTime + skillIndex);
			
			fAuxModifier[i] = spec.GetTotal(UnitSpec.Spec.Skill1Power + skillIndex);
			tmAuxEngage[i] *= fAuxModifier[i];
			
			if(nAccAux[i] > 1) {
				nAccAux[i] += (int)((fAuxModifier[i] - 1) * 10);
				nLeftAux[i] = nAccAux[i];
			}
		}
		
		if(!csGame.bMasterServerMode) {
			if(spec.GetSkinItemID() != 0)
				matDefault = Resources.Load(spec.GetSkinMaterial()) as Material;
		
			// If the skin material is missing, the unit falls back to imgSkins/<unitTag>#0. An
			// error is logged only for skin IDs at or above 7205.
			if(matDefault == null) {
				if(spec.GetSkinItemID() >= 7205)
					Debug.LogError("Skin load Failed:" + spec.GetSkinMaterial() + "(ID:" + spec.GetSkinItemID() + ")");
				matDefault = Resources.Load("imgSkins/" + unitTag.ToString() + "#0") as Material;
			}
		}
	}
	
	/// <summary>
	/// Walks the hierarchy recursively. Parts tagged NonBody or Flag are shown or hidden (hidden
	/// while cloaking) instead of recolored. Reusable subtrees are skipped entirely. A renderer
	/// that already compares equal to the new material stops the walk, and its children are skipped
	/// as well.
	/// </summary>
	public void SetMaterial(Material new_mat, Transform t, bool bHideNonBody = false) {
		if(csGame.bMasterServerMode)
			return;
		
		if(t.CompareTag("NonBody") || t.CompareTag("Flag")) {
			t.gameObject.SetActive(!bHideNonBody);
			return;
		}
		else if(t.CompareTag("Reusable"))
			return;
		
		if(t.renderer) {
			if(t.renderer.material == new_mat)
				return;
			t.renderer.material = new_mat;
		}
		
		for(int i = 0; i < t.childCount; i++)
			SetMaterial(new_mat, t.GetChild(i), bHideNonBody);
	}
	
	/// <summary>
	/// Each call makes a new material copied from matDefault and tints it red for team 1,
	/// ColorBlueTeam for team 0 and orange for any other team. The cloth flag gets a darker tint of
	/// the same color. In master server mode only idTeam is recorded and the flag is hidden.
	/// </summary>
	public void SetTeam(int idNewTeam) {
		idTeam = idNewTeam;
		
		if(csGame.bMasterServerMode) {
			if(clothFlag)
				clothFlag.SetActive(false);
			return;
		}
		
		matUsed = new Material(matDefault);
		if(idNewTeam == 1)
			matUsed.color = Color.red;
		else if(idNewTeam == 0)
			matUsed.color = ColorBlueTeam;
		else
			matUsed.color = new Color(1, 174f / 255, 0, 1);
		
		SetMaterial(matUsed, transform);
		
		if(clothFlag)
			clothFlag.renderer.material.color = (idNewTeam == 1) ? 
				new Color(0.5f, 0, 0) : (idNewTeam == 0) ? new Color(0, 0.235f, 0.663f) : new Color(0.5f, 0.4f, 0);
	}
	
	public virtual Vector3 posCenter {
		get { return transform.position + transform.up * dCenter; }
	}
	
	public virtual Vector3 navCenter {
		get { return transform.position; }
	}

	public virtual Vector3 forward {
		get { return transform.forward; }
	}
	
	public Vector3 GetRadarOrigin {
		get { return (tGunXAxis) ? tGunXAxis.transform.position : posCenter; }
	}

	public bool IsCloaking {
		get { return IsSuffering(Skill.Cloaking); }
	}
	
	public bool IsImmune {
		get { return IsSuffering(Skill.Phoenix); }
	}

	/// <summary>
	/// True for 180 seconds after the last OnDamage call, since tmHit is refreshed there even when
	/// the unit is immune.
	/// </summary>
	public bool IsEngaged {
		get { return tmHit >= Time.time - 180; }
	}

	/// <summary>
	/// While Phoenix is active the hit is ignored entirely. Effects carried by the projectile are
	/// spawned only on the server, but they are cleared on every peer so the projectile object does
	/// not apply them again. The attacker becomes the target when there is none; otherwise
	/// FindBestEnemy may swap to a better one.
	/// </summary>
	public override void OnHit(csProjectile prj) {
		if(IsSuffering(Skill.Phoenix))
			return;
		
		base.OnHit(prj);
		
		if(prj.additionalEffects != null) {
			if(csArena.bAmIServer)
				csNetEventHelper.InstantiateEffects(this, ref prj.additionalEffects);
			
			prj.additionalEffects.Clear();
			prj.additionalEffects = null;
		}
		
		if(unitTarget == null)
			unitTarget = csArena.theArena.GetUnit(prj.ridFrom);
		else {
			int ridTOBack = FindBestEnemy(unitTarget.RID);
			if(ridTOBack != unitTarget.RID)
				unitTarget = csArena.theArena.GetUnit(ridTOBack);
		}
	}
	
	/// <summary>
	/// Each armor boost multiplies the width term by 0.5 / level, and the two boosts stack. At
	/// level 1 one boost halves it and both together quarter it; a single boost at level 2 also
	/// quarters it. The minimap alert fires for damaged allies other than the local player's unit,
	/// and at most once every 10 seconds.
	/// </summary>
	public override bool OnDamage(int ridFrom, float w, float h) {
		tmHit = Time.time;
		
		if(IsSuffering(Skill.Phoenix))
			return false;
		
		if(IsSuffering(Skill.AreaArmorBoost)) {
			csEffect effect;
			if(IsSuffering(Skill.AreaArmorBoost, out effect))
				w *= 0.5f / effect.nSkillLevel;
		}
		
		if(IsSuffering(Skill.ArmorBoost)) {
			csEffect effect;
			if(IsSuffering(Skill.ArmorBoost, out effect))
				w *= 0.5f / effect.nSkillLevel;
		}
		
		if(tmAttention < Time.time) {
			if(idTeam == csArena.idMyTeam && RID != csGame.my.RID)
				csArena.theArena.SetMinimapAttention(transform.position);
			tmAttention = Time.time + 10;
		}
		
		csArena.theArena.HelpMe(transform.position, ridFrom);
		
		if(base.OnDamage(ridFrom, w, h)) {
			// The vibration length is w * h * 5, capped at 1000.
			if(isLocalPlayer && csMobileHelper.bVibration)
				csGameHelper.doVibration(Mathf.Min(1000, (int)(w * h * 5)));
			
			UpdateDamageEffect();
			return true;
		}
		
		return false;
	}
	
	protected GameObject goSmoke;
	
	/// <summary>
	/// Smoke appears below 20% health, e.g. 150 / 1000 = 0.15. It is created once, at posContacted
	/// as a local offset, and destroyed again once health is back at 20% or higher.
	/// </summary>
	public override void UpdateDamageEffect() {
		if(csGame.bMasterServerMode)
			return;
		
		float fRate = health_point / org_HP;
		if(fRate < 0.2f) {
			if(goSmoke == null) {
				goSmoke = Instantiate(pfSmoke) as GameObject;
				goSmoke.transform.parent = transform;
				goSmoke.transform.localPosition = posContacted;
				goSmoke.transform.rotation = Quaternion.identity;
			}
		}
		else
			Destroy(goSmoke);
	}

	/// <summary>
	/// rpm 0 gives twice BaseTorque. Otherwise a speed factor clamp((500 / |rpm|)^2, 0.1, 3)
	/// multiplies min(HorsePower / rpm, BaseTorque). With defaults at rpm 250 this is 0.4 * 3 =
	/// 1.2; at rpm 1000 it is 0.1 * 0.25 = 0.025. AreaSlow multiplies the result by a further 0.1.
	/// </summary>
	public float GetActualTorque(float rpm) {
		float multi = 1;
		
		if(IsSuffering(Skill.AreaSlow))
			multi = 0.1f;
		
		if(rpm == 0)
			return 2 * BaseTorque * multi;
		
		if(rpm < 0)
			rpm = -rpm;
		
		float div = rpm / 500;
		div *= div;
		multi *= Mathf.Clamp(1 / div, 0.1f, 3);
		
		return Mathf.Min(HorsePower / rpm, BaseTorque) * multi;
	}
	
	/// <summary>
	/// Resistance grows with the square of rpm and with mass: rpm 1000 gives 2.25 * mass, and
	/// AreaSlow multiplies that by 2 * level. A dead unit returns float.MaxValue.
	/// </summary>
	public float GetWheelResist(float rpm) {
		if(!IsAlive)
			return float.MaxValue;
		
		csEffect effect;
		
		float div = rpm * 0.0015f;
		float ret = div * div * transform.rigidbody.mass;
		
		if(IsSuffering(Skill.AreaSlow, out effect))
			ret *= 2 * effect.nSkillLevel;
		
		return ret;
	}
	
	/// <summary>
	/// Clears the latched throttle (ltq) and the ramp (acc), and sets bf to float.MaxValue, the
	/// same value FixedUpdate uses when there is no throttle.
	/// </summary>
	public virtual void Stop() {
		bf = float.MaxValue;
		ltq = 0;
		acc = 0;
		
		ClearTrail();
	}
	
	/// <summary>
	/// Seconds left on a slot's cooldown. It uses realtime, so Time.timeScale does not affect it.
	/// Example: used at 100 with a 30 s cooldown, at 110 it returns 20.
	/// </summary>
	public float GetCoolTime(int nAux) {
		return Mathf.Max(0, tmAuxUsed[nAux] + tmAuxCool[nAux] - Time.realtimeSinceStartup);
	}

	/// <summary>
	/// The cooldown blocks only slots with nAccAux 0 (the extra slot). Charged slots are gated only
	/// by nLeftAux, which FixedUpdate refills one charge per cooldown.
	/// </summary>
	public bool IsReady4Use(int nAux) {
		if(nAccAux[nAux] == 0 && GetCoolTime(nAux) > 0)
			return false;
		
		if(nLeftAux[nAux] <= 0)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// CoolReset triggers CoolAllReset at level 1. Any other extra skill becomes a self effect at
	/// level 2 lasting 1.2 times its table duration. For the local player's own unit an item is
	/// consumed, and when the stock reaches zero the bits under 0xff0000 are cleared from the
	/// avatar and the extra button is disabled. The slot is emptied once SkillUsed reports no
	/// charges left.
	/// </summary>
	public void UseXtra() {
		if(typeAux[2] == Skill.None)
			return;
		
		switch(typeAux[2]) {
			case Skill.CoolReset: CoolAllReset(1); break;
			default: AddEffect(new csEffect(typeAux[2], RID, SkillEngaging[(int)typeAux[2]] * 1.2f, 2)); break;
		}
		
		if(RID == csGame.my.RID && csGame.theGame) {
			csGame.theGame.RequestConsumeEtcItem(7100 + (int)typeAux[2], (int)unitTag, (idItem) => {
				if(csItemHelper.GetStock(idItem) == 0) {
					csGame.my.Avatar &= ~0xff0000;
					csGame.theGame.ChangeAvatar(csGame.my.Avatar, null);
					localInput.XtraEnable(-1);
				}
			});
		}
			
		if(!SkillUsed(2))
		{
			typeAux[2] = Skill.None;
			nLeftAux[2] = 0;
			
			if(isLocalPlayer)
				localInput.XtraEnable(0);
		}
	}
	/// <summary>
	/// Returns true when the unit is dead or out of charges, and true when the skill fires. It
	/// returns false with the illegal sound when the skill refuses (CoolReset with nothing cooling,
	/// or a bullet effect of that type already queued) and for types with no case here. The skill
	/// level is (modifier - 1) * 10 + 1, so a modifier of 1.5 gives level 6.
	/// </summary>
	public virtual bool DoAction(int nAux, Vector3 position)
	{
		if(!IsAlive || nLeftAux[nAux] <= 0)
			return true;
		
		float tmSkill = tmAuxEngage[nAux];
		int nSkillLevel = (int)((fAuxModifier[nAux] - 1) * 10 + 1);
		
		switch(typeAux[nAux])
		{
			case Skill.Rush:
				AddEffect(new csEffect(Skill.Rush, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.RapidFire:
				AddEffect(new csEffect(Skill.RapidFire, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.CoolReset:
				if(CoolAllReset(nSkillLevel))
				{
					SkillUsed(nAux);
					return true;
				}
				break;
			
			// Centred on the given position instead of the unit, with radius 30.
			case Skill.AreaAttackBoost:
				csArena.theArena.DoAreaEffect(position, new csEffect(Skill.AreaAttackBoost, RID, tmSkill, nSkillLevel), idTeam, 30, false, true);
				if(localInput)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.LeaveMeAlone:
				csLeaveMeAlone.Create(RID, nSkillLevel, position);
				SkillUsed(nAux, sndLeaveMeAlone);
				return true;
			
			case Skill.AreaSlow:
				csArena.ShowEffect("pfSlowFlash", navCenter, 1);
				csArena.theArena.DoAreaEffect(this, new csEffect(Skill.AreaSlow, RID, tmSkill, nSkillLevel), idTeam, 60, false);
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux, sndAreaSlow);
				return true;
			
			case Skill.Cloaking:
				AddEffect(new csEffect(Skill.Cloaking, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux, sndCloaking);
				return true;
				
			
			case Skill.Mine:
				csNetEventHelper.DropObject(this, csDropObject.Type.Mine, nSkillLevel, new Vector3());
				SkillUsed(nAux);
				return true;
			
			case Skill.LockDownShot:
				if(AddEffectOnBullet(Skill.LockDownShot, RID, tmSkill, nSkillLevel))
				{
					SkillUsed(nAux);
					return true;
				}
				break;
			
			case Skill.ConfuseShot:
				if(AddEffectOnBullet(Skill.ConfuseShot, RID, tmSkill, nSkillLevel))
				{
					SkillUsed(nAux);
					return true;
				}
				break;
			
			case Skill.RepairSelf:
				AddEffect(new csEffect(Skill.RepairSelf, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.ArmorBoost:
				AddEffect(new csEffect(Skill.ArmorBoost, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.Reflect:
				AddEffect(new csEffect(Skill.Reflect, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.AreaArmorBoost:
				csArena.theArena.DoAreaEffect(this, new csEffect(Skill.AreaArmorBoost, RID, tmSkill, nSkillLevel), idTeam, 30, true);
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.Threat:
				// The Threat area uses the unit's gun range as its radius.
				csArena.theArena.DoAreaEffect(this, new csEffect(Skill.Threat, RID, tmSkill, nSkillLevel), idTeam, Gun_Range, false);
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				
				SkillUsed(nAux);
				return true;
			
			case Skill.AreaDotRepair:
				csArena.theArena.DoAreaEffect(this, new csEffect(Skill.AreaDotRepair, RID, tmSkill, nSkillLevel), idTeam, 30, true);
				SkillUsed(nAux);
				return true;
			
			case Skill.MeltDown:
				if(AddEffectOnBullet(Skill.MeltDown, RID, tmSkill, nSkillLevel))
				{
					SkillUsed(nAux);
					return true;
				}
				break;
			
			case Skill.AreaShield:
				AddEffect(new csEffect(Skill.AreaShield, RID, tmSkill, nSkillLevel));
				if(isLocalPlayer)
					localInput.SetSkillActivateTime(nAux, tmSkill);
				SkillUsed(nAux);
				return true;
			
			case Skill.RemoveBuff:
				CreateEffectFX("pfRemoveBuff", 0, true);
				// Applies the RemoveBuff effect in a 30 radius, then DoAreaEffectRemove strips
				// effects from units within 30 of this unit.
				csArena.theArena.DoAreaEffect(this, new csEffect(Skill.RemoveBuff, RID, tmSkill, nSkillLevel), idTeam, 30, false);
				csArena.theArena.DoAreaEffectRemove(idTeam, transform.position, 30, int.MaxValue);
				SkillUsed(nAux, sndRemoveBuff);
				return true;
			
			case Skill.DropMedKit:
				csNetEventHelper.DropObject(this, csDropObject.Type.MediKit, nSkillLevel, new Vector3(0, 0.5f, -8));
				SkillUsed(nAux);
				return true;
		}
		
		PlayOneShot(sndIllegal);
		return false;
	}

	/// <summary>
	/// The stamp is written only when a full stack starts being spent, or for slots without
	/// charges. Spending further charges therefore does not restart the recharge timer. Example: 3
	/// charges used at t=10 and t=12 keep the stamp at 10. Returns whether any charge remains.
	/// </summary>
	public bool SkillUsed(int nAux, AudioClip clip = null) {
		PlayOneShot(clip == null ? sndOperation : clip);
		
		if(nLeftAux[nAux] == nAccAux[nAux] || nAccAux[nAux] == 0)
			tmAuxUsed[nAux] = Time.realtimeSinceStartup;
		
		nLeftAux[nAux]--;
		if(nLeftAux[nAux] < 0)
			nLeftAux[nAux] = 0;
		
		return nLeftAux[nAux] > 0;
	}
	
	/// <summary>
	/// Acts only if slot 0 or 1 is still cooling. Each non-CoolReset slot gets its cooldown cleared
	/// and nAccAux * (level - 1) / 2 + 1 charges back, using integer division and capped at the
	/// maximum. Example: 3 charges at level 3 add 4, capped at 3; level 1 adds 1.
	/// </summary>
	private bool CoolAllReset(int nSkillLevel) {
		if(GetCoolTime(0) > 0 || GetCoolTime(1) > 0) {
			for(int i = 0; i < 2; i++) {
				if(typeAux[i] != Skill.CoolReset) {
					tmAuxUsed[i] = -1000;
					nLeftAux[i] = Mathf.Min(nLeftAux[i] + nAccAux[i] * (nSkillLevel - 1) / 2 + 1, nAccAux[i]);
				}
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// OnStartEffect runs first and sets the bit even when the effect merges. A merge adds the new
	/// duration to the running entry and replaces its FX with the new one. Otherwise a copy stamped
	/// with UtcNow is appended. A dead unit ignores new effects.
	/// </summary>
	public void AddEffect(csEffect effect) {
		lock(effects) {
			if(!IsAlive)
				return;
			
			csEffect working = OnStartEffect(effect);
			
			if(working != null) {
				working.tDuration += effect.tDuration;
				
				if(effect.goFX) {
					if(working.goFX != null)
						Destroy(working.goFX);
					working.goFX = effect.goFX;
				}
			}
			else {
				working = new csEffect(effect);
				
				working.tStart = DateTime.UtcNow;
				effects.Add(working);
			}
		}
	}
	
	public bool IsSuffering(Skill type) {
		return (fEffect & (1 << (int)type)) != 0;
	}
	
	/// <summary>
	/// Returns the first unexpired entry of the type. When the bit is clear it returns false
	/// without searching the list or taking the lock.
	/// </summary>
	public bool IsSuffering(Skill type, out csEffect working) {
		working = null;
		
		if(!IsSuffering(type))
			return false;

		lock(effects) {
			return (working = effects.Find((csEffect e) => !e.isExpired && e.type == type)) != null;
		}
	}
	
	/// <summary>
	/// Returns the running entry of the same type to merge into, or null to force a new entry.
	/// Threat, the repair types and MeltDown always return null, so each application runs as its
	/// own entry with its own FX. The lookup happens before the bit is set, so a first application
	/// finds nothing.
	/// </summary>
	private csEffect OnStartEffect(csEffect e) {
		csEffect working;
		bool alreadyEffected = IsSuffering(e.type, out working);
		fEffect |= 1 << ((int)e.type % 32);
		
		switch(e.type) {
			case Skill.Rush:
				if(goBooster) {
					goBooster.SetActive(true);
					if(csMobileHelper.bEffect)
						goBooster.audio.Play();
				}
				break;
			
			case Skill.LockDownShot:
				HoldMotion(true);
				e.goFX = CreateEffectFX("pfLockDown");
				break;
			
			case Skill.AreaSlow:
				if(!alreadyEffected)
					e.goFX = CreateCenterFX("pfSlow");
				break;
			
			case Skill.Threat:
				e.goFX = CreateEffectFX("pfBadBuff");
				working = null;
				break;
			
			// The unit adopts the source unit's team at runtime and drops its target without a
			// network broadcast; OnEndEffect restores idNativeTeam.
			case Skill.ConfuseShot:
				csUnitBase unitFrom = csArena.theArena.GetUnit(e.ridFrom);
				if(unitFrom != null)
					_idRuntimeTeam = unitFrom.idTeam;
				_unitTarget = null;
				e.goFX = CreateEffectFX("pfConfused");
				break;
			
			case Skill.RepairSelf:
			case Skill.AreaDotRepair:
			case Skill.DropMedKit:
				e.goFX = CreateCenterFX("pfHealBuff", 0.5f + (e.nSkillLevel - 1) * 0.25f);
				working = null;
				break;
			
			case Skill.AreaAttackBoost:
				e.goFX = CreateEffectFX("pfBuff");
				break;
			
			case Skill.ArmorBoost:
			case Skill.AreaArmorBoost:
				e.goFX = CreateEffectFX("pfBuff");
				break;
			
			case Skill.Reflect:
				e.goFX = CreateEffectFX("pfBuff");
				SetMaterial(csArena.ResourceLoad("Effects/Materials/", "MetalReflect") as Material, transform);
				gameObject.layer = (int)Layer.Reflector;
				break;
			
			case Skill.Cloaking:
				SetCloaking(true);
				break;
			
			case Skill.RemoveBuff:
				e.goFX = CreateEffectFX("pfBadBuff");
				if(isLocalPlayer)
					localInput.BlockSkills(e.tDuration);
				break;
			
			case Skill.MeltDown:
				e.goFX = CreateCenterFX("fxMeltDown");
				working = null;
				break;
				
			case Skill.AreaShield:
				e.goFX = CreateEffectFX("pfAreaShield", 0, true);
				e.goFX.GetComponent<csAreaShield>().SetInfo(transform, idTeam);
				break;
				
			// The unit is frozen, and after 3 seconds the arena performs a safe return.
			case Skill.Phoenix:
				e.goFX = CreateFloorFX("pfReborn", 1, 0.7f);
				HoldMotion(true);
				StartCoroutine(PhoenixReturn());
				break;
		}
		
		return working;
	}

	private IEnumerator PhoenixReturn() {
		yield return new WaitForSeconds(3);
		csArena.theArena.DoSafeReturn();
	}
	
	/// <summary>
	/// Holding saves the rigidbody dynamics, zeroes velocities while the body is briefly
	/// non-kinematic, then makes it kinematic; releasing restores the saved dynamics. Input is
	/// disabled while holding. The final line re-enables it on release only when the instance is
	/// not a client.
	/// </summary>
	protected virtual void HoldMotion(bool bHold) {
		if(rigidbody) {
			if(bHold) {
				Stop();
				if(rigidbody) {
					if(localInput != null)
						localInput.enabled = false;
					
					oldDynamics.Store(rigidbody);
					
					rigidbody.isKinematic = false;
					rigidbody.velocity = Vector3.zero;
					rigidbody.angularVelocity = Vector3.zero;
					rigidbody.isKinematic = true;
				}
			}
			else {
				rigidbody.isKinematic = false;
				oldDynamics.Restore(rigidbody);
			}
		}
		if(localInput != null && !isClient)
			localInput.enabled = !bHold;
	}
	
	/// <summary>
	/// The allied or enemy variant is chosen against the local player's team. NonBody and Flag
	/// parts are hidden, and FixedUpdate scrolls the material's texture offset while cloaked.
	/// </summary>
	private void SetCloaking(bool bHide) {
		if(bHide) {
			matCloaking = csArena.ResourceLoad("Effects/Materials/", (csArena.idMyTeam == idTeam) ? "CloakingAlly" : "CloakingEnemy") as Material;
			SetMaterial(matCloaking, transform, true);
		}
		else
			SetMaterial(matUsed, transform);
	}
	
	protected GameObject CreateEffectFX(string strName, float yModifier = 1, bool bDetach = false) {
		return CreateEffectFX(transform.position, csArena.ResourceLoad("Effects/", strName), yModifier, bDetach);
	}

	/// <summary>
	/// In master server mode only prefabs carrying csMobileHelper are spawned. Attached effects are
	/// scaled by FX_Scale and parented to the unit, while detached ones such as the area shield
	/// stay unparented at prefab scale. The effect is raised by FX_Height * yModifier along its own
	/// up axis.
	/// </summary>
	protected GameObject CreateEffectFX(Vector3 position, UnityEngine.Object pfEffect, float yModifier = 1, bool bDetach = false) {
		if(csGame.bMasterServerMode && ((GameObject)pfEffect).GetComponent<csMobileHelper>() == null)
			return null;
		
		GameObject obj = Instantiate(pfEffect) as GameObject;
		
		if(!bDetach) {
			obj.transform.localScale = Vector3.one * FX_Scale;
			obj.transform.parent = transform;
		}
		obj.transform.position = position + obj.transform.up * FX_Height * yModifier;
		return obj;
	}
	
	/// <summary>
	/// Placed at the unit's origin, scaled by FX_Scale * fModifier, with the particle emission rate
	/// multiplied by emission.
	/// </summary>
	protected GameObject CreateFloorFX(string strFX, float emission = 1, float fModifier = 1) {
		if(csGame.bMasterServerMode)
			return null;
		
		GameObject obj = Instantiate(csArena.ResourceLoad("Effects/", strFX)) as GameObject;
		obj.transform.parent = transform;
		obj.transform.position = transform.position;
		obj.transform.localScale *= FX_Scale * fModifier;
		obj.particleSystem.emissionRate *= emission;
		
		return obj;
	}
	
	protected GameObject CreateCenterFX(string strFX, float emission = 1) {
		if(csGame.bMasterServerMode)
			return null;
		
		GameObject obj = Instantiate(csArena.ResourceLoad("Effects/", strFX)) as GameObject;
		obj.transform.parent = transform;
		obj.transform.position = posCenter;
		obj.particleSystem.emissionRate *= emission;
		
		return obj;
	}
	
	/// <summary>
	/// Clears the type bit even if another entry of the same type is still running; that entry's
	/// next OnRepeatedEffect sets it again.
	/// </summary>
	public void OnEndEffect(csEffect e) {
		fEffect &= ~(1 << ((int)e.type % 32));
		switch(e.type) {
			case Skill.Rush:
				if(goBooster)
					goBooster.SetActive(false);
				break;
			
			case Skill.LockDownShot:
				HoldMotion(false);
				break;
			
			case Skill.Cloaking:
				SetCloaking(false);
				break;
			
			case Skill.Reflect:
			case Skill.Phoenix:
				SetMaterial(matUsed, transform);
				gameObject.layer = (int)Layer.Unit;
				break;
			
			case Skill.ConfuseShot:
				idTeam = idNativeTeam;
				break;
		}
		if(e.goFX != null)
			Destroy(e.goFX);
	}
	
	/// <summary>
	/// Iterates backwards so RemoveAt does not skip entries. Each entry is ticked before its expiry
	/// check, so its last partial interval still heals or burns.
	/// </summary>
	private void UpdateEffect() {
		lock(effects) {
			if(effects != null && effects.Count > 0) {
				for(int i = effects.Count - 1; i >= 0; i--) {
					OnRepeatedEffect(effects[i]);
					if(effects[i].isExpired) {
						OnEndEffect(effects[i]);
						effects.RemoveAt(i);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Consumes the time since the last tick, capped at the remaining duration. Example: 10 s left
	/// and 0.02 s elapsed leaves 9.98. Repairs add org_HP * rate * level per second, so RepairSelf
	/// at level 1 over 15 s restores 37.5% HP. MeltDown burns (3 + level) HP per second, capped at
	/// current health.
	/// </summary>
	public virtual bool OnRepeatedEffect(csEffect e) {
		float tmEngaging = Mathf.Min(e.tDuration, (float)((DateTime.UtcNow - e.tStart).TotalSeconds));
		if(tmEngaging <= 0)
			return true;
		
		e.tDuration -= tmEngaging;
		e.tStart = DateTime.UtcNow;
		
		fEffect |= 1 << ((int)e.type % 32);
		
		switch(e.type) {
			case Skill.AreaDotRepair:
			case Skill.DropMedKit:
			case Skill.RepairSelf:
				if(IsAlive && csArena.bAmIServer) {
					float effectModifier = (e.type == Skill.RepairSelf) ? 0.025f : 0.04f;
					health_point = Mathf.Clamp(health_point + org_HP * effectModifier * e.nSkillLevel * tmEngaging, 0, org_HP);
					armor_durability = Mathf.Clamp(armor_durability + org_AP * effectModifier * e.nSkillLevel * tmEngaging, 0, org_AP);
					UpdateDamageEffect();
				}
				return true;
			
			case Skill.MeltDown:
				if(IsAlive && csArena.bAmIServer) {
					if(IsSuffering(Skill.Phoenix)) {
						_commitHP = 0;
						return false;
					}
					
					float burn = Mathf.Min(health_point, (3 + e.nSkillLevel) * tmEngaging);
					OnDamageInflicted(burn, e.ridFrom, burn);
					OnHealthReduced(burn, e.ridFrom);
					UpdateDamageEffect();
				}
				return true;
			
			case Skill.Phoenix:
				Color teamColor = (idTeam == 1) ? Color.red : ColorBlueTeam;
				// Yellow shows while sin(24t) ≥ 1 - remaining / 2.5: with 2.5 s left it is yellow
				// half the time, and with 0.5 s left only above 0.8, so the flashes thin out as
				// the effect ends.
				Color dying = Mathf.Sin(Time.time * 24) >= 1 - e.tDuration / 2.5f ? Color.yellow : teamColor;
				matUsed.color = Color.Lerp(matUsed.color, dying, 0.4f);
				break;
		}
		
		return false;
	}
	
	/// <summary>
	/// A sync receiver only mirrors its synced target and fires when aimed. The sender searches
	/// again when reactive auto-fire is on or there is no target. A valid target that is not yet
	/// aimed goes through CheckRange, and an invalid one is cleared through the setter, which
	/// broadcasts the change.
	/// </summary>
	public virtual void AutoAttack() {
		if(isSyncReceiver) {
			if(CheckTarget(unitTarget) && AimGun(unitTarget)) {
				Shoot(unitTarget.RID);
			}
			returnGun();
			return;
		}
		
		if((isLocalPlayer && localInput.autoFireReact.on) || unitTarget == null)
			FindTarget();

		if(unitTarget)
		{
			if(CheckTarget(unitTarget))
			{
				if(AimGun(unitTarget))
				{
					Shoot(unitTarget.RID);
				}
				else {
					CheckRange();
				}
			}
			else
				unitTarget = null;
		}
		returnGun();
	}

	/// <summary>
	/// With no target, both gun pivots ease back to their rest rotation at rate 6 * deltaTime.
	/// </summary>
	private void returnGun() {
		if(unitTarget == null) {
			if(tGunXAxis)
				tGunXAxis.localRotation = Quaternion.Lerp(tGunXAxis.localRotation, Quaternion.identity, Time.deltaTime * 6);
			
			if(tGunYAxis)
				tGunYAxis.localRotation = Quaternion.Lerp(tGunYAxis.localRotation, Quaternion.identity, Time.deltaTime * 6);
		}
	}
	
	private float tLosingTarget;
	
	/// <summary>
	/// Only for targets not being followed: more than 200 units away for over 5 accumulated seconds
	/// drops the target, and coming back within 200 resets the timer.
	/// </summary>
	private void CheckRange() {
		if(!bFollowTarget) {
			float dist = (posCenter - unitTarget.posCenter).magnitude;
			if(dist > 200) {
				tLosingTarget += Time.deltaTime;
				if(tLosingTarget > 5)
					unitTarget = null;
			}
			else
				tLosingTarget = 0;
		}
	}
	
	/// <summary>
	/// Clamps a signed angle to ±dA: with dA 15, 350 becomes -10 and 30 becomes 15.
	/// </summary>
	private float MinAngle(float dA, float A) {
		A = Mathf.DeltaAngle(0, A);
		return A > 0 ? Mathf.Min(dA, A) : Mathf.Max(-dA, A);
	}
	
	/// <summary>
	/// Casts from y=200 down 400 units against the Ground layer. On a miss it returns 200, since
	/// pos.y was overwritten before the cast.
	/// </summary>
	public float GetGroundHeight(Vector3 pos) {
		pos.y = 200;
		RaycastHit rcInfo;
		if(Physics.Raycast(pos, -Vector3.up, out rcInfo, 400, 1 << (int)Layer.Ground))
			return rcInfo.point.y;
		return pos.y;
	}
	
	private Vector3 vNext;
	/// <summary>
	/// Each pass adds the target velocity * 1.9 times the flight time over the distance gained
	/// since the last pass. Example: target 40 ahead, v 40, target moving 10 sideways: the first
	/// pass adds 19, making the distance 44.3, and the second adds about 2. The target's height
	/// above ground is then kept at the predicted spot.
	/// </summary>
	public Vector3 GuessingTarget(csUnitBase target, Vector3 from, float v) {
		Vector3 result = target.posCenter - from;
		if(bGuessShot) {
			float height = target.posCenter.y - GetGroundHeight(target.posCenter);
			
			float t, os, s = 0;
			for(int i = 0; i < 5; i++) {
				os = result.magnitude;
				t = (os - s) / v;
				result +=  target.velocity * 1.9f * t;
				s = os;
			}
			result.y = GetGroundHeight(result + from) + height - from.y;
		}
		
		return result;
	}

	/// <summary>
	/// Turns toward the lead point at GunRotateSpeed degrees per second, or snaps to it when bForce
	/// is set. Single-pivot turrets clamp the pitch on one transform; split turrets yaw one pivot
	/// and pitch the other, clamped to MaxXAngleMuzzle. It reports ready only when the muzzle is
	/// within about 39.6° (dot ≥ 0.77) and CanHit passes.
	/// </summary>
	public virtual bool AimGun(csUnitBase target, bool bForce = false) {
		if(target == null || tGunMuzzle.Length == 0)
			return false;
		
		Transform t = tGunMuzzle[nShoot % tGunMuzzle.Length];
		vNext = GuessingTarget(target, t.transform.position, MaxPrjSpeed);
		
		Vector3 vTo = (bForce) ? vNext : Vector3.RotateTowards(t.forward, vNext, Time.deltaTime * Mathf.Deg2Rad * GunRotateSpeed, 0);
		
		if(bCanDirectAim)
			return CanHit(vNext + t.position);
		
		if(tGunYAxis == tGunXAxis) {
			tGunXAxis.forward = vTo;
			tGunXAxis.localEulerAngles = new Vector3(MinAngle(MaxXAngleMuzzle, tGunXAxis.localEulerAngles.x), tGunXAxis.localEulerAngles.y, tGunXAxis.localEulerAngles.z);
		}
		else {
			tGunYAxis.forward = vTo;
			tGunYAxis.transform.localEulerAngles = new Vector3(0, tGunYAxis.transform.localEulerAngles.y, 0);
			
			tGunXAxis.forward = vTo;
			tGunXAxis.transform.localEulerAngles = new Vector3(MinAngle(MaxXAngleMuzzle, tGunXAxis.transform.localEulerAngles.x), 0, 0);
		}
		
		if(Vector3.Dot(t.forward, vNext.normalized) >= 0.77f)
			return CanHit(vNext + t.position);
		
		return false;
	}
	
	/// <summary>
	/// Units with zero GunPower never search. Only the sync sender with auto-fire and at least one
	/// muzzle assigns the result.
	/// </summary>
	public virtual void FindTarget() {
		if(GunPower == 0 || csArena.theArena == null)
			return ;
		
		if(bAutoFire && isSyncSender && tGunMuzzle.Length > 0)
			unitTarget = csArena.theArena.FindTarget(this, tGunMuzzle[nShoot % tGunMuzzle.Length].position);
	}
	
	/// <summary>
	/// Under Threat only the unit that applied it is a valid target. Under ConfuseShot, members of
	/// the now-adopted team are excluded.
	/// </summary>
	public bool CheckTarget(csUnitBase target) {
		if(target == null || target.IsCloaking || !target.IsAlive)
			return false;
		
		csEffect effect;
		if(IsSuffering(Skill.Threat, out effect) && effect.ridFrom != target.RID)
			return false;
		
		if(IsSuffering(Skill.ConfuseShot) && idTeam == target.idTeam)
			return false;
		
		return true;																										
	}

	/// <summary>
	/// The distance is truncated to an int before the range check, so 30.9 passes a range of 30.
	/// Ground geometry between the muzzle and the target blocks the shot.
	/// </summary>
	public virtual bool CanHit(Vector3 posTarget) {
		if(tGunMuzzle.Length == 0)
			return false;
		
		Vector3 posMuzzle = tGunMuzzle[nShoot % tGunMuzzle.Length].position;
		if((int)(posTarget - posMuzzle).magnitude > Gun_Range)
			return false;
		
		if(Physics.Linecast(posMuzzle, posTarget, 1 << (int)Layer.Ground))
			return false;
		
		return true;
	}
	
	/// <summary>
	/// At most one queued effect of each type; the whole list is handed to the next projectile in
	/// _Shoot.
	/// </summary>
	public bool AddEffectOnBullet(Skill type, int RID, float dTime, int nSkillLevel) {
		if(effectOnBullet == null)
			effectOnBullet = new List<csEffect>();
		else {
			if(effectOnBullet.Find((csEffect e) => e.type == type) != null)
				return false;
		}
		effectOnBullet.Add(new csEffect(type, RID, dTime, nSkillLevel));
		return true;
	}
	
	protected GameObject[] goMuzzleEffect;
	
	/// <summary>
	/// One muzzle effect object is kept per muzzle and reused. It is switched off and on again so
	/// it restarts, and parented to the pitch pivot at the shot position.
	/// </summary>
	public virtual void ShootEffect(int idMuzzle, Vector3 pos)  {
		if(csGame.bMasterServerMode)
			return;
		
		if(pfMuzzleEffect != null && tGunMuzzle.Length > 0) {
			if(goMuzzleEffect == null)
				goMuzzleEffect = new GameObject[tGunMuzzle.Length];
			
			if(goMuzzleEffect[idMuzzle] == null)
				goMuzzleEffect[idMuzzle] = Instantiate(pfMuzzleEffect) as GameObject;
			else
				goMuzzleEffect[idMuzzle].SetActive(false);
			
			goMuzzleEffect[idMuzzle].transform.parent = tGunXAxis;
			goMuzzleEffect[idMuzzle].transform.localRotation = Quaternion.identity;
			goMuzzleEffect[idMuzzle].transform.position = pos;
			goMuzzleEffect[idMuzzle].SetActive(true);
		}
	}
	
	/// <summary>
	/// Parents the projectile to the muzzle only to push it dzMuzzle forward in muzzle space, then
	/// detaches it.
	/// </summary>
	public virtual void RepositionProjectile(Transform prj, Transform tMuzzle) {
		prj.parent = tMuzzle;
		prj.localRotation = Quaternion.identity;
		prj.position = tMuzzle.position;
		prj.localPosition = new Vector3(prj.localPosition.x, prj.localPosition.y, prj.localPosition.z + dzMuzzle);
		prj.parent = null;
	}
	
	public virtual bool ShootByTrigger() { return false; }
	
	/// <summary>
	/// idTarget 0 means manual fire along the muzzle's forward; targeted shots are refused when
	/// bAutoFire is off. RapidFire halves the cooldown, so 1 s becomes 0.5 s. Targeted shots are
	/// broadcast and spawned only on the server, and manual shots from any peer. ShootByTrigger
	/// lets a subclass defer the shot to an animation.
	/// </summary>
	public virtual void Shoot(int idTarget, bool bAnimCheck = true) {
		float coolTime = GunCoolTime;
		
		if(tGunMuzzle.Length == 0)
			return;
		
		int idMuzzle = nShoot % tGunMuzzle.Length;
		Transform tMuzzle = tGunMuzzle[idMuzzle];
		
		if(idTarget != 0 && !bAutoFire)
			return;
		
		if(IsSuffering(Skill.RapidFire))
			coolTime *= 0.5f;
		
		if(tmShoot + coolTime > Time.realtimeSinceStartup)
			return;
		
		if(idTarget == 0)
			vNext = tMuzzle.forward;
			
		if(bAnimCheck && ShootByTrigger())
			return;
		
		if(csArena.bAmIServer || idTarget == 0)
			csNetEventHelper.ShootAt(RID, idTarget, tMuzzle.position, vNext);
		else
			return;
		
		_Shoot(idTarget, tMuzzle.position, bCanDirectAim ? transform.forward : vNext);
	}
	
	/// <summary>
	/// The muzzle index is read before nShoot advances. Damage is split so that width * height
	/// equals GunPower: power 10 and piercing 2 give width 5 and height 2. Remote shots start at
	/// the local muzzle and are advanced by the network latency. AreaAttackBoost multiplies the
	/// width by 0.5 * level + 1, giving 1.5 at level 1.
	/// </summary>
	public void _Shoot(int idTarget, Vector3 from, Vector3 dir, bool bRemoteShoot = false) {
		if(tGunMuzzle.Length == 0)
			return;
		
		int idMuzzle = nShoot % tGunMuzzle.Length;
		Transform tMuzzle = tGunMuzzle[idMuzzle];
		
		nShoot++;
		
		GameObject obj = csArena.theArena.FindInstance(pfBullet);
		
		csProjectile prj = obj.GetComponent<csProjectile>();
		
		if(effectOnBullet != null) {
			prj.additionalEffects = effectOnBullet;
			effectOnBullet = null;
		}
		
		prj.SetMaxSpeed(MaxPrjSpeed);
		prj.dmg_width = GunPower / GunPiercing;
		prj.dmg_height = GunPiercing;
		prj.ridFrom = RID;
		prj.ridTo = idTarget;
		prj.idTeam = idTeam;
		prj.runlength = Gun_Range;

		prj.transform.forward = dir;
		if(bRemoteShoot) {
			prj.transform.position = tMuzzle.position;
			prj.SetLag(from, csNetwork.fLatency);
		}
		else {
			prj.transform.position = from;
			prj.SetLag(from, 0);
		}
		
		prj.Resume();
		
		ShootEffect(idMuzzle, obj.transform.position);
		
		csEffect working;
		
		if(IsSuffering(Skill.AreaAttackBoost, out working))
			prj.dmg_width *= 0.5f * working.nSkillLevel + 1;
		
		if(obj.rigidbody)
			obj.rigidbody.AddRelativeForce(Vector3.forward * 2500 * obj.rigidbody.mass);
		
		obj.transform.parent = null;
		
		PlayOneShot(sndShoot);                                                                
        tmShoot = Time.realtimeSinceStartup;
	}
	
	public override void FixedUpdate() {
		base.FixedUpdate();
		
		if(IsCloaking) {
			float cloakOffset = Mathf.Cos(Time.time);
			matCloaking.mainTextureOffset = new Vector2(cloakOffset, cloakOffset);
		}
		
		UpdateEffect();
		// Refills one charge each time a full cooldown passes since the stamp, then restamps, so
		// charges return one cooldown apart.
		for(int i = 0; i < 2; i++) {
			if(nLeftAux[i] < nAccAux[i] && (Time.realtimeSinceStartup - tmAuxUsed[i]) / tmAuxCool[i] >= 1) {
				nLeftAux[i]++;
				tmAuxUsed[i] = Time.realtimeSinceStartup;
			}
		}		
		
		if(!IsAlive || IsSuffering(Skill.LockDownShot))
			return ;
		
		// A unit that falls below y = -100 is killed locally and the destruction is broadcast,
		// except on sync receivers.
		if(transform.position.y < -100 && health_point > 0 && !isSyncReceiver) {
			health_point = 0;
			PauseSync();
			csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.Destroyed, RID, RID, true);
			return;
		}
		
		AutoAttack();
		
		if(rigidbody == null) {
			AutomaticUpdate();
			return;
		}
		
		// Computes the fraction shown on the cooldown UI. A full stack shows 1, and a charge just
		// refilled restarts from 0. The extra slot (nAccAux 0) shows the raw cooldown fraction.
		for(int i = 0; i < nAccAux.Length; i++) {
			float fSkillEngaged = (Time.realtimeSinceStartup - tmAuxUsed[i]) / tmAuxCool[i];
			
			if(nAccAux[i] > 0) {
				if(nLeftAux[i] < nAccAux[i]) {
					if(fSkillEngaged >= 1) {
						tmAuxUsed[i] = Time.realtimeSinceStartup;
						fSkillEngaged = 0;
					}
				}
				else
					fSkillEngaged = 1;
			}
			
			if(isLocalPlayer)
				localInput.SetCoolTime(i, Mathf.Clamp(fSkillEngaged, 0, 1), nLeftAux[i], nAccAux[i]);
		}
		
		float tq = 0;
		float angle = 0;
		
		if(localInput) {
			tq = localInput.vertical;
			angle = localInput.horizontal;
		}
		else if(netInput != null) {
			tq = netInput.vertical;
			angle = netInput.horizontal;
		}
		else
			return ;
		
		if(isLocalPlayer)
			camFollow.camera.fieldOfView = Mathf.Lerp(camFollow.camera.fieldOfView, IsSuffering(Skill.Rush) ? 90 : 60, Time.deltaTime);
		
		if(IsSuffering(Skill.Rush))
			tq = BoosterMultiplier;
		
		// Input ramps acc by 2 per second within ±1, and ltq latches only when acc saturates.
		// Example: holding forward 0.5 s from 0 reaches 1, so releasing keeps cruising at full
		// throttle. With no input and no latch, bf is set to float.MaxValue.
		if(tq == 0) {
			tq = ltq;
			if(ltq == 0)
				bf = float.MaxValue;
		}
		else {
			bf = 0;
			
			acc = Mathf.Clamp(acc + tq * Time.deltaTime * 2, -1f, 1f);
			if(Mathf.Abs(acc) == 1)
				ltq = acc;
			else
				ltq = 0;
		}
		
		NextFrame(tq, angle);
		
		// Being tilted past roughly 81° (up · world up ≤ 0.15) for more than 3 seconds resets
		// pitch and roll, keeping only the heading.
		float fUnderSelf = Vector3.Dot(transform.up, Vector3.up);
		if(fUnderSelf <= 0.15f) {
			tRollOver += Time.deltaTime;
			if(tRollOver > 3) {
				Vector3 eu = transform.localRotation.eulerAngles;
				eu.x = 0;
				eu.z = 0;
				transform.localRotation = Quaternion.Euler(eu);
			}
		}
		else
			tRollOver = 0;
	}
	
	private float tRollOver;
	
	/// <summary>
	/// Clamps pitch to ±max: with max 20, 30 becomes 20 and 300 becomes 340. This is skipped while
	/// the control's bAutoEngaged is set.
	/// </summary>
	protected void limitXAxis(float max) {
		if(localInput && localInput.bAutoEngaged)
			return;
		
		Vector3 eu = transform.localEulerAngles;
		eu.x = Mathf.Repeat(eu.x, 360);
		eu.x = (eu.x > 180 && eu.x < 360 - max) ? 360 - max : (eu.x <= 180 && eu.x > max) ? max : eu.x;
		transform.localEulerAngles = eu;
	}
	
	/// <summary>
	/// Latched throttle, the bf value FixedUpdate and Stop set, and the throttle ramp; NextFrame
	/// implementations read these.
	/// </summary>
	[HideInInspector] public float ltq, bf, acc;
	public bool bCanStopTurn;
	public virtual void OnCancelAttackMotion() {}
	public virtual void NextFrame(float tq, float angle) {}
	public virtual void AutomaticUpdate() {}
	
	/// <summary>
	/// Changes the layer of the whole hierarchy after a 5 second delay.
	/// </summary>
	private IEnumerator SetLayer(Transform t, int nLayer) {
		yield return new WaitForSeconds(5);
		
		_SetLayer(t, nLayer);
	}
	
	private void _SetLayer(Transform t, int nLayer) {
		t.gameObject.layer = nLayer;
		
		for(int i = 0; i < t.childCount; i++)
			_SetLayer(t.GetChild(i), nLayer);
	}
		
	/// <summary>
	/// After one second the local player's own unit triggers arena click 999; the object is
	/// destroyed two seconds later.
	/// </summary>
	private IEnumerator GoneWithWind() {
		yield return new WaitForSeconds(1);
		
		if(RID == csGame.my.RID)
			csArena.theArena.OnClick(999, null);
		
		Destroy(gameObject, 2);
	}
	
	/// <summary>
	/// Unlinks syncing and switches to layer 31 on a safe return (launched upward at 60) or to
	/// Ghost otherwise. The camera holds position when the return info has positive Exp.
	/// </summary>
	public void Delete(bool bSafeReturn) {
		syncRoot = null;
		enabled = false;
		rigidbody.isKinematic = false;
		
		if(camFollow && RID == csGame.my.RID)
			camFollow.holdPosition = csArena.infoReturn.Exp > 0;
		
		_SetLayer(transform, bSafeReturn ? 31 : (int)Layer.Ghost);
		
		if(bSafeReturn)
			rigidbody.velocity = Vector3.up * 60;
		
		StartCoroutine(GoneWithWind());
	}
	
	/// <summary>
	/// Ends every effect so materials, layers, teams and frozen motion revert. The kill is credited
	/// under the unit list lock, while assists are counted only on the server.
	/// </summary>
	public override void OnDestroyed(int byRID) {
		base.OnDestroyed(byRID);
		enabled = false;
		ridKiller = byRID;
		
		StartCoroutine(SetLayer(transform, (int)Layer.Ghost));
		
		ProduceDestroyedEffect();
		
		if(engineSound && csMobileHelper.bEffect)
			engineSound.Stop();
		
		lock(effects) {
			foreach(csEffect effect in effects) {
				effect.tDuration = 0;
				OnEndEffect(effect);
			}
			effects.Clear();
		}
		
		_unitTarget = null;
		
		nDeath++;
		
		lock(csArena.theArena.UnitList) {
			csUnitBase killer = csArena.theArena.GetUnit(byRID);
			if(killer != null)
				killer.nKill++;
		}
		
		if(csArena.bAmIServer) {
			int ridAssist = FindAssist(byRID);
			if(ridAssist > 0) {
				csUnitBase unitAssist = csArena.theArena.GetUnit(ridAssist);
				if(unitAssist != null)
					unitAssist.nAssist++;
			}
		}
		
		csArena.theArena.OnSomeoneDead(this, byRID);
	}
	
	/// <summary>
	/// Uses base.Reset rather than this class's Reset, so skill slots and the spec are not
	/// reapplied. Effects are ended and fEffect is cleared, and the layer returns to Unit after 5
	/// seconds.
	/// </summary>
	public virtual void OnRevive() {
		enabled = true;
		if(engineSound && engineSound.isActiveAndEnabled && csMobileHelper.bEffect)
			engineSound.Play();
		
		base.Reset();
		
		StartCoroutine(SetLayer(transform, (int)Layer.Unit));
		lock(effects) {
			foreach(csEffect effect in effects) {
				effect.tDuration = 0;
				OnEndEffect(effect);
			}
			effects.Clear();
			fEffect = 0;
		}
		
		CancelDestroyedEffect();
		
		if(rigidbody && !rigidbody.isKinematic) {
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector3.zero;
		}
		
		if(csArena.theArena != null)
			csArena.theArena.OnSomeoneRevived(this);
		
		UpdateDamageEffect();
		
		if(marker)
			marker.OnRespawn();
	}
	
	/// <summary>
	/// Accumulates the impact of successful hits into acc_hit.
	/// </summary>
	public virtual void OnMyAttackSuccess(float fImpact, bool bDead) {
		acc_hit += fImpact;
	}
	
	public virtual void OnNavGoal(Vector3 goal) {
		
	}
}
