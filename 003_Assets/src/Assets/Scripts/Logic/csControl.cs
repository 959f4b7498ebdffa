/*
 * Drives one unit from local touch or gamepad input, from the network, or from built-in AI, and
 * mirrors its state onto skill buttons, a jog pad and the minimap. Each FixedUpdate first handles
 * the death and revive timer. AI units then run DoPatrol, and local units read touches, or the
 * gamepad when there are none, and refresh the jog display. When bAutoEngaged is set, Navigate
 * steers along the path array that CalculatePath builds and FollowPath consumes. Nav_A (turn) and
 * Nav_T (throttle) are the shared steering channels that input or Navigate write, the horizontal
 * and vertical properties read, and SyncWrite quantizes.
 */
using UnityEngine;
using System;
using System.IO;

public class csControl : csSyncBase, interfaceControl {
	// interfaceControl implementation	
	private Vector2 lastRelativeMousePosition;
	
	[Header ("Controls- Local")]
	public Camera unitCam;	
	private Transform tOnMap;
	public Collider colJOG;
	public Collider colMap;	
	public Collider colTeam;	
	public csSimpleColorLerp autoFireReact;
	public csSimpleColorLerp camLockReact;
	public Animation aniPlayerInfoToggle;
	public Animation aniMiniMapPopup;
	public Collider[] colButtons;
	public csMsText[] numButtons;

	public Transform ManualFire;
	private bool	bManualGunReady;
	public csSimpleColorLerp	manualFireReact;

	[HideInInspector]
	public csUnitBase myUnit;
	[HideInInspector]
	public csUnitBase unitNewTarget = null;
	/// <summary>
	/// Working aggression read by Want2Attack and Want2Flee. It is reset from fAggressive in Start
	/// (AI only) and in Revive, set to 0 while fleeing, and set to 1 after reaching posEscape.
	/// </summary>
	private float rtAggressive = 0.5f;

	/// <summary>
	/// Finger ids that own the jog pad and the camera drag; -1 means no finger.
	/// </summary>
	private int fidJOG = -1, fidDragCam = -1;
	private Color colorAvail = new Color (0, 0.5f, 0);
	private Color colorEmpty = new Color (0.25f, 0.25f, 0.25f);
	/// <summary>
	/// Static, so it is loaded once and shared by every instance; InstallUnit indexes it by the
	/// skill enum value.
	/// </summary>
	public static UnityEngine.Object[] texSkills;

	[HideInInspector]
	public bool	bAutoEngaged;
	/// <summary>
	/// Waypoints from CalculatePath, with nCorner as the current one. Null means no route, which
	/// DoPatrol takes as a request for a new destination.
	/// </summary>
	private Vector3[] path;
	
	[HideInInspector]
	public Vector3 orgPosition;
	private Quaternion orgRotation;
	private int nCorner;
	
	[Header ("Navigation")]
	public float Nav_A, Nav_T;
	private NavMeshPath navPath;
	private GameObject goNavGoal;

	private UnityEngine.Object pfSkillBlock;

	[Header ("Patrol")]
	public Vector3[] patrol;
	private int nNextPatrol;	
	private bool bPatrolForward = true;
	public bool bLinkTail2Head = true;
	
	[Header ("Regen")]
	public int ReviveAfterSecond = 30;
	private float tReviveTimer;

	[Range (0f, 1f)]
	[Header ("AI")]
	public float fAggressive = 0.5f;
	
	[Header ("Runway point")]
	public Vector3 posEscape = Vector3.zero;
	
	protected Vector3 vTarget;
	
	private Vector2 pivotCam = Vector2.zero;
	/// <summary>
	/// Position sample used by Navigate to detect a unit that is throttling but not moving.
	/// </summary>
	private Vector3 posStuck = Vector3.zero;
	private csSimpleColorLerp[] jogReacts;
	
	private csMsText txtSpeed;

	private float tGlobalCool;

	public bool IsLocal { get { return connection == From.Local; } }
	public bool IsNetwork { get { return connection == From.Network; } }
	
	public enum From {Local, Network, AI};
	public From connection;
	
	public override void Awake () {
		syncType = (byte)SYNC_TYPE.UNIT_CONTROL;

		if (texSkills == null) {
			texSkills = Resources.LoadAll ("imgSkills");
		}
		pfSkillBlock = Resources.Load ("Arena/pfSkillBlock");
				
		orgPosition = transform.position;
		orgRotation = transform.rotation;
		
		// The default of zero is replaced by the ground point below the spawn position.
		if (posEscape == Vector3.zero) {
			posEscape = getGroundPosition (orgPosition);
		}
		if (colMap) {
			tOnMap = colMap.transform.FindChild ("OnMap");
		}
	}
	
	public static void loadSkillIcon () {
		if (texSkills == null) {
			texSkills = Resources.LoadAll ("imgSkills");
		}
	}
	
	public override void Start () {
		base.Start ();	// Idnetity, Smooth End
		
		fidJOG = -1;
		if (colJOG) {
			txtSpeed = colJOG.GetComponentInChildren <csMsText>();
			jogReacts = colJOG.GetComponentsInChildren <csSimpleColorLerp>();
		}
		if (myUnit == null) {
			myUnit = GetComponent<csUnitBase> ();
		}
		// On the server, AI drives the unit directly. On a client, this component is disabled so
		// FixedUpdate stops, and the unit gets a NetControl and obeys command packets instead.
		if (myUnit != null && connection == From.AI) {
			myUnit.EnableDamageMeter ();
			vTarget = transform.position;
			syncRoot = myUnit;
			if (csArena.bAmIServer) {
				isClient = false;
				myUnit.bAutoFire = false;
			} else {
				myUnit.netInput = new NetControl ();
				isClient = true;
				enabled = false;
				
				myUnit.bAutoFire = true;	// client will be obeyed the command packet
			}
			rtAggressive = fAggressive;
		}
		if (connection == From.Local) {
			constSyncDuration = 0.1f;	// faster sync, client don't need bandwidth
		}
	}
	
	public void InstallUnit (csUnitBase unit) {
		myUnit = unit;
		RID = unit.RID;
		syncType = (byte)SYNC_TYPE.UNIT_CONTROL;	// able to operate with csArena.theArena.NetworkRecved();
		syncRoot = unit;
		isClient = false;
		
		// Puts an icon on each skill button, using the unit's skill type in that slot as the index
		// into texSkills.
		if (colButtons != null && colButtons.Length >= 2) {
			for (int i = 0; i < (int)csUnitBase.Btn.BTN_MAX; ++i) {
				colButtons[i].renderer.material.mainTexture = (Texture2D) texSkills [(int)unit.typeAux[i]];
			}
		}
	}
	
	// override csSyncBase::SyncWrite() and ::SyncWriteDelta()
	public override void SyncWrite (ref BinaryWriter bw) {	// all packet includes 'instance ID', 'transform', 'sync type'(system will write automatically)
		// Each axis is collapsed to -1, 0 or 1 with a 0.3 dead zone, then scaled to a signed byte.
		// For example, 0.8 becomes 1 and then 127, while 0.2 becomes 0.
		bw.Write ((sbyte) (MakeGrid (horizontal, 0.3f) * 127));	// sbyte x sbyte, -1 ~ 0 ~ 1
		bw.Write ((sbyte) (MakeGrid (vertical, 0.3f) * 127));
	}

	public override void FixedUpdate () {
		if (!myUnit) {
			return;
		}
		// A dead unit has its steering cleared every tick. Only the sync sender fires the ReviveAt
		// event and revives once the timer passes ReviveAfterSecond; a value of 0 or less disables
		// auto revive.
		if (myUnit.IsAlive == false) {
			Nav_T = 0;
			Nav_A = 0;
			myUnit.ltq = 0;
			if (ReviveAfterSecond > 0) {
				tReviveTimer += Time.deltaTime;
				if (tReviveTimer > ReviveAfterSecond) {
					tReviveTimer = 0;
					if (isSyncSender) {
						csNetEventHelper.ShootEvent (csNetEventHelper.NetEvent.ReviveAt, myUnit.RID, posEscape);
						Revive ();
					}
				}
			}
			return;
		}
		if (connection == From.AI) {
			DoPatrol ();
		} else if (connection == From.Local) {
			if (UpdateTouch () == false) {	// precedence to mobile
				UpdateGamePad ();
			}
			UpdateJog ();
			// Rotates the minimap marker to the unit's heading, mapping world x to -x and world z
			// to minimap y.
			tOnMap.transform.up = new Vector3 (-myUnit.forward.x, myUnit.forward.z, 0);
		}

		// Navigate runs after input, so while auto-engaged it overrides Nav_A and Nav_T. Hold
		// position zeroes the throttle instead.
		if (bAutoEngaged) {	// for all type of units			
			if (!myUnit.bHoldPosition) {
				Navigate ();	// to rotate update synchronizer looking forward immediately
			} else {
				Nav_T = 0;
				myUnit.ltq = 0;
			}
		}

		// Called after this tick's Nav_A and Nav_T are final.
		base.FixedUpdate ();
	}
	
	public override bool OnClick (int idButton, object param = null) {
		// Manual fire skips the global cooldown and always returns true, firing only when
		// UpdateJog has marked the gun ready.
		if (idButton == (int) csUnitBase.Btn.BTN_MANUAL) {
			if (bManualGunReady) {
				myUnit.Shoot (0, true);
			}
			return true;
		}
		
		// Every other button shares a 0.5 second real-time cooldown and returns false while it is
		// active.
		if (tGlobalCool > Time.realtimeSinceStartup) {
			return false;
		}
		tGlobalCool = Time.realtimeSinceStartup + 0.5f;	// touchUp and 0.5sec => another push
		
		switch (idButton) {
		case (int) csUnitBase.Btn.BTN_1:
		case (int) csUnitBase.Btn.BTN_2:
		case (int) csUnitBase.Btn.BTN_3:
			// Passes a zero-based slot, so BTN_1 becomes 0.
			csNetEventHelper.PushButton (myUnit, idButton - (int) csUnitBase.Btn.BTN_1);
			break;
		case (int) csUnitBase.Btn.BTN_AUTO:
			// do local
			OnPressAutoFire ();
			break;
		}

		return base.OnClick (idButton, param);
	}

	public void OnClickTeam () {
		// The show flag is whether the y component of colTeam's rotation quaternion is zero.
		csMobileHelper.ShowAnimation (aniPlayerInfoToggle.gameObject, "TeamInfoHide", colTeam.transform.rotation.y == 0);
	}

	public delegate void OnMinimap_Clicked (Vector3 pos);
	private OnMinimap_Clicked OnLocated;
	/// <summary>
	/// If GetCoordinate left a request pending, the tap is converted to a world point, handed to
	/// the callback, and the request is closed. Otherwise the tap toggles the minimap zoom.
	/// </summary>
	private void OnClickMiniMap (Vector3 point) {
		if (OnLocated != null) {
			Vector3 posWorld = MiniMap2World (point);
			OnLocated (posWorld);
			CancelMinimap ();
		} else {
			TriggerMinimap (csArena.theArena.IsMiniMapZoomed () == false);
		}
	}

	/// <summary>
	/// Dead-zone snap. With margin 0.25, an input of 0.2 gives 0 and -0.6 gives -1; a value exactly
	/// at the margin gives 0.
	/// </summary>
	private float MakeGrid (float v, float margin) {
		if (Mathf.Abs (v) <= margin) {
			return 0;
		}
		return v > 0 ? 1 : -1;
	}
	
	// only Update methods are gamepad exclusive
	private bool UpdateTouch () {
		// Returning false with no touches lets FixedUpdate fall back to the gamepad.
		if (Input.touchCount == 0) {
			return false;
		}
		RaycastHit raycastHit;
		for (int i = 0; i < Input.touchCount; i++) {
			Touch touch = Input.GetTouch (i);
			if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved) {
				Ray r = Camera.main.ScreenPointToRay (touch.position);
				// Only colliders on layer 8 are hit.
				if (Physics.Raycast (r, out raycastHit, Mathf.Infinity, (1<<8))) {
					if (colJOG != null && raycastHit.collider == colJOG) {
						// The finger that claimed the pad keeps it, but any new touch on the pad
						// takes it over.
						if (fidJOG == touch.fingerId || touch.phase == TouchPhase.Began) {
							fidJOG = touch.fingerId;
							Vector3 relativeMousePosition = raycastHit.point - colJOG.bounds.center;
							// Hit offset from the pad center divided by its extents, giving
							// roughly -1 to 1 per axis.
							Vector2 mouse = new Vector2 (relativeMousePosition.x / colJOG.bounds.extents.x, relativeMousePosition.y / colJOG.bounds.extents.y);
							if (bAutoEngaged) {
								CancelAutoNavigation ();
							}
							lastRelativeMousePosition.x = MakeGrid (mouse.x, 0.25f);
							lastRelativeMousePosition.y = MakeGrid (mouse.y, 0.25f);
							// Drops the weaker axis when the other is more than twice as large.
							// Mouse (0.9, 0.4) snaps to (1, 1) and then becomes (1, 0); mouse
							// (0.6, 0.4) stays diagonal at (1, 1).
							if (Mathf.Abs (mouse.x) > Mathf.Abs (mouse.y) * 2) {
								lastRelativeMousePosition.y = 0;
							}
							if (Mathf.Abs (mouse.y) > Mathf.Abs (mouse.x) * 2) {
								lastRelativeMousePosition.x = 0;
							}
							// The jog finger skips minimap, target and camera handling.
							continue;
						}
					} 
					if (touch.phase == TouchPhase.Began) {
						if (raycastHit.collider == colMap) {
							OnClickMiniMap (raycastHit.point);
						} else if (raycastHit.collider == colTeam) {
							OnClickTeam ();
						}
					}
				}
				// A new touch outside static UI becomes the camera pivot if no drag is active. It
				// also picks the nearest unit within a fifth of the screen width; tapping the
				// selected unit again clears the selection.
				if (touch.phase == TouchPhase.Began && !csMobileHelper.IsThereStaticUI (touch.position)) {
					if (fidDragCam == -1) {
						fidDragCam = touch.fingerId;
						pivotCam = touch.position;
					}
					csUnitBase oldTarget = unitNewTarget;
					csUnitBase newTarget = csArena.theArena.FindTargetByScreenPoint (touch.position, unitCam.pixelWidth / 5);
					if (newTarget != null) {
						if (oldTarget == newTarget) {
							unitNewTarget = null;
						} else {
							unitNewTarget = newTarget;	// 가까운 적 찾기 temperary
						}
						OnClickUnit (unitNewTarget);
						continue;
					}
				}
				if (touch.phase == TouchPhase.Moved && touch.fingerId == fidDragCam) {
					Vector2 delta = touch.position - pivotCam;
					// Only horizontal drag counts, scaled by 540 over the screen width and clamped
					// to ±180. On a 1080-pixel-wide view, a 270-pixel drag gives 135.
					delta.x = Mathf.Clamp (540*delta.x/unitCam.pixelWidth, -180, 180);
					delta.y = 0;
					OnDragCam (delta);
				}
			}
			if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				if (touch.fingerId == fidJOG) {
					lastRelativeMousePosition = Vector3.zero;
					fidJOG = -1;
				} else if (touch.fingerId == fidDragCam) {
					OnReleaseCam ();
				} else {
					// not care
				}
			}
		}
		// Stationary touches do not update lastRelativeMousePosition, so a held, still jog finger
		// keeps its last value.
		Nav_A = lastRelativeMousePosition.x;
		Nav_T = lastRelativeMousePosition.y;
		return true;
	}
	
	public void UpdateGamePad () {
		csInputHelper inputHelper = csInputHelper.theInstance;
		if (inputHelper == null) {
			return;
		}
		// Stick values are copied unsnapped; holding R1 acts as the camera lock.
		Nav_A = csInputHelper.NavAction.x;
		Nav_T = csInputHelper.NavAction.y;
		OnPressCamLock (inputHelper.GetKey (csInputHelper.GamePad.BTN_R1));
		OnDragCam (csInputHelper.LookAction);
	}

	private void UpdateJog () {
		if (myUnit != null && jogReacts != null) {
			float v = vertical;
			float h = horizontal;
			// The four jog highlights light up, right, down and left by the sign of throttle and
			// turn.
			jogReacts [0].on = v > 0;
			jogReacts [1].on = h > 0;
			jogReacts [2].on = v < 0;
			jogReacts [3].on = h < 0;
			// Called every tick with the button's current state; OnPressCamLock detects the
			// transitions itself.
			OnPressCamLock (camLockReact.on);

			// Ratio is the time since the last shot over the cooldown, which is halved by
			// RapidFire. For example, a 2 second cooldown with RapidFire becomes 1 second, so 0.5
			// seconds after a shot the ratio is 0.5.
			float tCoolTime = myUnit.GunCoolTime;
			if (myUnit.IsSuffering (csUnitBase.Skill.RapidFire)) {
				tCoolTime *= 0.5f;
			}
			float ratio = (Time.realtimeSinceStartup - myUnit.tmShoot) / tCoolTime;
			bManualGunReady = ratio >= 1.0f;
			ManualFire.renderer.material.SetFloat ("_Ratio", ratio);
			// Holding the manual fire button repeats shots each time the gun becomes ready.
			if (manualFireReact.on && bManualGunReady) {
				myUnit.Shoot (0, true);
			}
		}
	}
	
	public float vertical {
		get {
			return Nav_T;
		}
	}

	public float horizontal {
		get {
			return Nav_A;
		}
	}
	
	/// <summary>
	/// nMax 0 marks the slot empty. nMax 1 or less colors by whether tPercent has reached 1. A
	/// larger nMax shows the remaining count and colors by whether any are left.
	/// </summary>
	public void SetCoolTime (int i, float tPercent, int nCount, int nMax) {
		if (i >= numButtons.Length) {
			return;
		}
		if (nMax == 0) {
			numButtons [i].gameObject.SetActive (false);
			colButtons[i].renderer.material.color = colorEmpty;
			return;
		}
		if (nMax > 0) {
			colButtons[i].renderer.material.SetFloat ("_Ratio", tPercent);
		}
		if (nMax <= 1) {
			numButtons [i].gameObject.SetActive (false);
			colButtons[i].renderer.material.color = tPercent >= 1 ? colorAvail : colorEmpty;
		} else {
			numButtons [i].gameObject.SetActive (true);
			colButtons[i].renderer.material.color = nCount > 0 ? colorAvail : colorEmpty;
			numButtons[i].UpdateText (nCount.ToString (), 0, 0);
		}
	}
	
	public void XtraEnable (int i) {
		// A positive value fills the BTN_3 ratio. A negative value first resets its icon to
		// texSkills[0], and then zero or negative values clear the ratio.
		if (0 < i) {	// 골렘
			colButtons [(int) csUnitBase.Btn.BTN_3].renderer.material.SetFloat ("_Ratio", 1);
		} else {
			if (i < 0) {
				colButtons [(int) csUnitBase.Btn.BTN_3].renderer.material.mainTexture = (Texture2D) texSkills [0];
			}
			colButtons [(int) csUnitBase.Btn.BTN_3].renderer.material.SetFloat ("_Ratio", 0);
		}
	}

	public void SetSkillActivateTime (int i, float tLeft) {
		// Requires a csAutoDisabler on the button.
		if (colButtons.Length > i && colButtons [i] != null) {
			colButtons[i].transform.GetComponent<csAutoDisabler>().SetAliveTime (tLeft);
		}
	}
		
	public void BlockSkills (float tBlock) {
		// Overlays a pfSkillBlock instance slightly in front of each button and destroys it after
		// tBlock seconds.
		for (int i = 0; i < (int) csUnitBase.Btn.BTN_MAX; ++i) {
			GameObject go = (GameObject)GameObject.Instantiate (pfSkillBlock) ;
			go.transform.parent = colButtons [i].transform;
			go.transform.localPosition = new Vector3 (0, 0, -2);
			GameObject.Destroy (go, tBlock);
		}
	}

	/// <summary>
	/// Uses the orthographic size of the camera named "Camera:MiniMap", or 200 if none exists.
	/// </summary>
	private float GetMinimapScale () {
		foreach (Camera cam in Camera.allCameras) {
			if (cam.name == "Camera:MiniMap") {
				return cam.orthographicSize;
			}
		}
		return 200;
	}
	
	private Vector3 MiniMap2World (Vector3 posMiniMap) {
		Vector3 rPos = posMiniMap - colMap.bounds.center;	// 0,0 origin 1000 x 1000 expected
		Vector3 worldPos;
		float mmSize = GetMinimapScale ();
		// The offset from the minimap center is scaled by its extents to ±mmSize, then shifted by
		// mmSize/2. With mmSize 200, a tap at the center gives x = z = 100. The point starts at
		// height 50 and is projected down onto the Ground layer.
		worldPos = new Vector3 (rPos.x * mmSize/colMap.bounds.extents.x + mmSize/2, 50, rPos.y * mmSize/colMap.bounds.extents.y + mmSize/2);
		RaycastHit hitInfo;
		Physics.Raycast (new Ray (worldPos, Vector3.down), out hitInfo, 100, 1<<(int)csUnitBase.Layer.Ground);
		
		return hitInfo.point;
	}
	
	public bool GetCoordinate (OnMinimap_Clicked callback) {
		// Only one request may be pending; a second returns false. The callback fires on the next
		// minimap tap through OnClickMiniMap.
		if (OnLocated != null) {
			return false;
		}
		OnLocated = callback;
		TriggerMinimap (true);
		colMap.transform.FindChild ("msText:NukeHelp").gameObject.SetActive (true);
		return true;
	}

	public void TriggerMinimap (bool bZoom) {
		// Does nothing if the minimap is already in the requested state or its popup animation is
		// still playing.
		if (csArena.theArena.IsMiniMapZoomed () == bZoom || aniMiniMapPopup.gameObject.animation.isPlaying) {
			return;
		}
		csMobileHelper.ShowAnimation (aniMiniMapPopup.gameObject, "Minimap Popup", bZoom);
		csArena.theArena.CenterMinimap (bZoom);
	}
	
	public void CancelMinimap () {
		// Always unzooms, but clears the request and the help text only when one is pending.
		TriggerMinimap (false);
		if (OnLocated == null) {
			return;
		}
		colMap.transform.FindChild ("msText:NukeHelp").gameObject.SetActive (false);
		OnLocated = null;
	}
	
	private void OnNavGoal (Vector3 posArrived) {
		if (myUnit) {
			myUnit.OnNavGoal (posArrived);
		}
		// Reaching the exact escape point fully heals the unit and adds a repair effect. It raises
		// aggression to 1, and tRegenBaseHeal makes Want2Flee return false for the next 270
		// seconds.
		if (posArrived == posEscape) {
			tRegenBaseHeal = Time.time + 300;
			rtAggressive = 1.0f;
			myUnit.ResetHealth ();
			myUnit.AddEffect (new csEffect (csUnitBase.Skill.RepairSelf, myUnit.RID, 10, 3));
		}
	}
	
	private float tRegenBaseHeal;
	private float tNoSteer;
	private float tLastDrop;
	/// <summary>
	/// Order each tick: decide whether to flee, decide whether to attack, use skills, follow the
	/// target, then patrol. Fleeing stops the rest.
	/// </summary>
	private void DoPatrol () {
		if (Want2Flee ()) {
			rtAggressive = 0;
			// On the first fleeing tick, auto fire turns off and the path is dropped. Escape
			// skills are used only if a target exists.
			if (myUnit.bAutoFire) {
				myUnit.bAutoFire = false;
				path = null;
				if (myUnit.unitTarget) {
					OnWant2Flee ();
				}
			}
			// The route to posEscape is computed once; after that path is non-null, so it is not
			// replanned every tick.
			if (path == null && posEscape != Vector3.zero) {
				NavigateTo (posEscape);
			}
			return;
		} else if (!myUnit.bAutoFire && Want2Attack ()) {
			myUnit.bAutoFire = true;
		}
		if (myUnit.bAutoFire && myUnit.IsEngaged) {
			OnWant2Fight ();
		}
		if (FollowTarget ()) {
			return;
		}
		
		if (path == null && patrol != null && patrol.Length > 0) {
			// A negative index, or running past the end with linking on, sends the unit to
			// orgPosition and restarts at index 0. Without linking, the end reverses direction and
			// walking down past index 0 leads back to orgPosition.
			if (nNextPatrol < 0 || (nNextPatrol >= patrol.Length && bLinkTail2Head)) {
				NavigateTo (orgPosition);
				bPatrolForward = true;
				nNextPatrol = 0;
				return;
			}
			if (nNextPatrol >= patrol.Length) {
				bPatrolForward = false;
				nNextPatrol = patrol.Length - 1;
			}
			NavigateTo (patrol [nNextPatrol]);
			if (bPatrolForward) {
				++nNextPatrol;
			} else {
				--nNextPatrol;
			}
		}
	}
	
	public float GetFollowLimit () {
		// Aggressive units chase without limit; the rest chase up to twice their sight range
		// measured along the path.
		return Want2Attack () ? float.MaxValue : myUnit.Sight_Range * 2;
	}
	/// <summary>
	/// Returns true when it has taken over movement for this tick. A dead or cloaked target is
	/// dropped.
	/// </summary>
	private bool FollowTarget () {
		if (myUnit.unitTarget) {
			if (!myUnit.unitTarget.IsAlive || myUnit.unitTarget.IsCloaking) {
				myUnit.unitTarget = null;
			} else {
				// In firing range, the unit stops and holds still.
				if (myUnit.CanHit (myUnit.unitTarget.posCenter)) {
					path = null;
					Nav_T = 0;
					myUnit.ltq = 0;
					return true;
				} else if (myUnit.unitTarget) {
					// Replans toward the target every tick, and calls OnCancelAttackMotion while
					// the path length is within the follow limit.
					NavigateTo (myUnit.unitTarget.navCenter);
					if (IsInRangePath (GetFollowLimit ())) {
						myUnit.OnCancelAttackMotion ();
					}
					return true;
				}
			}
			// Reached only after the target has been cleared above.
			path = null;
			myUnit.OnCancelAttackMotion ();
			myUnit.unitTarget = null;
		}
		return false;
	}

	public void ReturnHome () {
		// Runs only when the unit is not already auto-navigating along a path, and routes to the
		// fixed point (200, 0, 200).
		if (bAutoEngaged == false || path == null) {
			bAutoEngaged = true;
			if (txtSpeed) {
				txtSpeed.UpdateText ("Auto", 0, 0);
			}
			NavigateTo (new Vector3 (200, 0, 200));
			nCorner = 0;
		}
	}
	
	public void NavigateTo (Vector3 point) {	// position of ground, where I want to go
		bAutoEngaged = true;
		if (txtSpeed) {
			txtSpeed.UpdateText ("Auto", 0, 0);
		}
		Vector3 pt = CalculatePath (myUnit.navCenter, point);
		// NaN means no navmesh route was found; bAutoEngaged stays set and the marker is left
		// unchanged.
		if (float.IsNaN (pt.x)) {
			return;
		}
		if (colMap) {
			if (goNavGoal) {
				goNavGoal.SetActive (true);
				goNavGoal.transform.localPosition = new Vector3 (pt.x, goNavGoal.transform.localPosition.y, pt.z);
			} else {
				// The marker is created once and then moved on later calls.
				goNavGoal = csArena.theArena.SetMinimapMarker (pt, csArena.MarkerType.NavGoal);
			}
		}
	}
	
	public static Vector3 getGroundPosition (Vector3 v) {
		RaycastHit hitInfo;
		Ray r = new Ray (v, -Vector3.up);
		// Falls back to the input point when nothing lies below it.
		if (Physics.Raycast (r, out hitInfo) == false) {
			return v;
		}
		return hitInfo.point;
	}
	
	/// <summary>
	/// The default squared distance of 9 means within 3 units.
	/// </summary>
	public bool IsArrivedAt (Vector3 pos, float dSqr = 9f) {
		return ((pos - myUnit.navCenter).sqrMagnitude < dSqr);
	}
	
	private void Navigate () {
		Vector3 vTarget = FollowPath ();
		// Zero means there is no path to follow.
		if (vTarget == Vector3.zero) {
			return;
		}
		Vector3 forward = myUnit.forward;
		Vector3 toTarget = vTarget;
		Vector3 vCross;
		float tA = Nav_T;
		
		forward.y = 0;
		toTarget.y = 0;

		// The sign of the cross product's y component picks the turn side, and theta is the
		// unsigned angle.
		vCross = Vector3.Cross (forward, toTarget);
		float theta = Vector3.Angle (forward, toTarget);

		float nDir;
		if (myUnit.bCanStopTurn) {
			// Turn strength grows with the angle and saturates at 20°; at theta 10, nDir is 0.5.
			nDir = Mathf.Clamp (theta / 20, 0, 1);
			
			if (Mathf.Abs (Nav_A) < 0.25f) {
				tA = 1; // forward
			}
			// Units that can turn on the spot cut the throttle and pivot once the angle reaches
			// 20°.
			if (nDir == 1) {
				tA = 0;
				myUnit.ltq = 0;
			}
			Nav_A = vCross.y < 0 ? -nDir : nDir;
			// Throttle eases 5% of the way toward tA each tick instead of jumping.
			Nav_T = Mathf.Lerp (Nav_T, tA, 0.05f);
		} else {
			nDir = Mathf.Clamp (theta / 20, 0, 1);

			if (Mathf.Abs (Nav_A) < 0.25f) {
				tA = 1; // forward
			}
			// At 45° or more, the unit drives forward if the straight navmesh line is blocked and
			// reverses if it is clear.
			if (theta >= 45) {
				if (IsBlocked (vTarget)) {
					tA = 1;
				} else {
					tA = -1;
				}
			}
			// A negative throttle carried in from Nav_T switches to forward when the target is
			// within 30°.
			if (tA < 0 && theta <= 30) {
				tA = 1;
			}
			if (tA < 0) {
				// Reversing inverts the steering so the unit still swings toward the target.
				nDir = -nDir;
			}
			Nav_A = vCross.y < 0 ? -nDir : nDir;
			Nav_T = Mathf.Lerp (Nav_T, tA, 0.05f);
		}
		// If the unit stays within √5 of the sample point for more than 10 seconds while
		// throttling, the path is dropped so AI replans.
		if (IsArrivedAt (posStuck, 5) && Nav_T != 0) {
			tNoSteer += Time.deltaTime;
			if (tNoSteer > 10) {
				tNoSteer = 0;
				path = null;
			}
		} else {
			posStuck = myUnit.navCenter;
			tNoSteer = 0;
		}
		if (Nav_T == 0 && myUnit.ltq < 0) {
			myUnit.ltq = 0;
		}
	}
	
	private bool IsBlocked (Vector3 direction) {
		NavMeshHit hitInfo;
		// True when the navmesh line toward the target is obstructed.
		return NavMesh.Raycast (myUnit.navCenter, myUnit.navCenter + direction, out hitInfo, -1);
	}
	
	private bool CanGo (Vector3 direction, float SweepTestRange = 3f) {
		RaycastHit hitInfo;
		if (myUnit.rigidbody.SweepTest (direction, out hitInfo, SweepTestRange)) {
			return false;
		}
		return true;
	}
	
	private Vector3 FollowPath () {
		if (path == null) {
			return Vector3.zero;
		}
		Vector3 toTarget;
		Vector3 myPos = myUnit.navCenter;
		Vector3 forward = myUnit.forward;
		
		forward.y = 0;
		NavMeshHit navHit;
		// Units that cannot stop to turn, and are not reversing, skip to the next corner when it
		// is directly reachable on the navmesh, at most one corner per tick.
		if (Nav_T >= 0 && nCorner < path.Length - 1 && !myUnit.bCanStopTurn && !NavMesh.Raycast (myPos, path [nCorner + 1], out navHit, -1)) {
			++nCorner;
		}
		if (path.Length > nCorner) {
			toTarget = path [nCorner] - myPos;
			toTarget.y = 0;
			float dToTarget = toTarget.sqrMagnitude;

			// Within 3 units, the corner advances if the unit cannot stop-turn, is within 1 unit,
			// or has the corner beside or behind it.
			if (dToTarget <= 9f) {
				if (!myUnit.bCanStopTurn || dToTarget <= 1f || Vector3.Dot (forward, toTarget.normalized) <= 0) {
					++nCorner;
					// Passing the last corner reports arrival with the final point and ends auto
					// navigation.
					if (nCorner >= path.Length) {
						OnNavGoal (path [nCorner - 1]);
						CancelAutoNavigation ();
						return toTarget;
					}
					toTarget = path [nCorner] - myPos;
				}
			}
		} else {
			// Once the index is past the end, the unit keeps its current heading.
			toTarget = myUnit.forward;
		}
		
		return toTarget;
	}
	
	public void CancelAutoNavigation () {
		bAutoEngaged = false;
		if (txtSpeed) {
			txtSpeed.UpdateText (string.Empty, 0f, 0f);
		}
		path = null;
		nCorner = 0;
		Nav_T = 0;
		if (goNavGoal) {
			goNavGoal.SetActive (false);
		}
		myUnit.Stop ();
	}
	
	private bool IsInRangePath (float limit) {
		float dist = 0;
		// Sums the polyline length from the unit through each point and returns false as soon as
		// it exceeds the limit. No path or an infinite limit counts as in range.
		if (path != null && limit < float.MaxValue) {
			Vector3 pFrom = myUnit.navCenter;
			for (int i = 0; i < path.Length; ++i) {
				dist += (path [i] - pFrom).magnitude;
				pFrom = path [i];
				if (dist > limit) {
					return false;
				}
			}
		}
		return true;
	}

	private Vector3 CalculatePath (Vector3 vFrom, Vector3 vTo) {
		NavMeshHit h;
		// When the straight navmesh line is clear, the path is just the destination.
		if (NavMesh.Raycast (vFrom, vTo, out h, -1)) {
			if (navPath == null) {
				navPath = new NavMeshPath ();
			}
			if (NavMesh.CalculatePath (vFrom, vTo, -1, navPath)) {
				path = navPath.corners;
				nCorner = 0;
				System.Collections.Generic.List<Vector3> post = new System.Collections.Generic.List<Vector3> ();
				int n = navPath.corners.Length;
				Vector3 p1, p2, vDir;
				if (n <= 1) {
					post.Add (navPath.corners [0]);
				}
				// Subdivides each corner segment into 10-unit steps, leaves out the final corner
				// and appends vTo. Corners at x = 0 and 25 give points at 0, 10 and 20, then vTo.
				for (int i = 1; i < n; ++i) {
					p1 = navPath.corners [i - 1];
					p2 = navPath.corners [i];
					vDir = p2 - p1;
					post.Add (p1);
					while ((p2 - p1).sqrMagnitude >= 100) {
						p1 += vDir.normalized * 10;
						post.Add (p1);
					}
				}
				post.Add (vTo);
				path = post.ToArray ();
				post.Clear ();
				post = null;
			} else {
				return new Vector3 (float.NaN, float.NaN, float.NaN);
			}
		} else {
			path = new Vector3 []{vTo};
		}
		nCorner = 0;
		return vTo;
	}
	
	protected virtual bool Want2Attack () {
		// Aggression of 0.5 or more always attacks; below that, the unit attacks only once
		// damaged.
		if (rtAggressive >= 0.5f) {
			return true;
		}
		return myUnit.IsDamaged;
	}
	
	protected virtual bool Want2Flee () {
		// Returns false while more than 30 seconds remain of the heal window set in OnNavGoal.
		if (tRegenBaseHeal - Time.time > 30) {
			return false;
		}
		if (!myUnit.IsEngaged && myUnit.IsDamaged) {
			return true;
		}
		if (rtAggressive >= 0.5f) {
			// The flee threshold on the HP ratio is 1 - (r - 0.5) * 2. At r = 0.75 the unit flees
			// below half HP; at r = 1 it never flees by HP.
			return myUnit.health_point / myUnit.org_HP < 1 - (rtAggressive - 0.5f) * 2;
		}
		// Below 0.5, armor decides instead. At r = 0.25 the unit flees below half armor; at r = 0
		// it flees whenever armor is not full.
		return myUnit.armor_durability / myUnit.org_AP < 1 - (rtAggressive) * 2;	// 0.5일때 0 ~ 1일때 -0.5
	}

	/// <summary>
	/// Each ready slot is filtered by its skill's rule. Because OnClick enforces the 0.5 second
	/// cooldown, only the first qualifying slot fires in a tick.
	/// </summary>
	private void OnWant2Fight () {
		for (int i = 0; i < (int) csUnitBase.Btn.BTN_MAX; ++i) {
			if (myUnit.IsReady4Use (i)) {
				switch (myUnit.typeAux [i]) {
				case csUnitBase.Skill.RepairSelf:
				case csUnitBase.Skill.Reflect:
					if (!myUnit.IsDamaged) {
						continue;
					}
					break;
				case csUnitBase.Skill.RapidFire:
					if (myUnit.IsEngaged && myUnit.unitTarget != null && myUnit.CanHit (myUnit.unitTarget.posCenter)) {
						break;
					}
					continue;
				case csUnitBase.Skill.AreaAttackBoost:
				case csUnitBase.Skill.AreaArmorBoost:
				case csUnitBase.Skill.AreaDotRepair:
					if (csArena.theArena.CountDamagedAllied (myUnit, 30, 0.5f) == 0) {
						continue;
					}
					break;
				case csUnitBase.Skill.Scorch:
				case csUnitBase.Skill.LockDownShot:	// activated manually
					break;				
				case csUnitBase.Skill.DropMedKit:
				case csUnitBase.Skill.Mine:
					// Drops mines and med kits at most once per 30 seconds, only while the slot
					// has charges left.
					if (myUnit.nLeftAux [i] > 0 && tLastDrop < Time.time - 30) {	// once during 30 seconds
						tLastDrop = Time.time;
					} else {
						continue;
					}
					break;
				default:
					continue;
				}
				OnClick (i + (int) csUnitBase.Btn.BTN_1);
			}
		}
	}

	private void OnWant2Chase () {
		// Presses any ready Rush or LockDownShot slot.
		for (int i = 0; i < (int) csUnitBase.Btn.BTN_MAX; ++i) {
			if (myUnit.IsReady4Use (i)) {
				switch (myUnit.typeAux [i]) {
				case csUnitBase.Skill.Rush:
				case csUnitBase.Skill.LockDownShot:	// activated manually
					OnClick (i + (int) csUnitBase.Btn.BTN_1);
					break;
				}
			}
		}
	}
	
	private void OnWant2Flee () {
		for (int i = 0; i < (int) csUnitBase.Btn.BTN_MAX; ++i) {
			if (myUnit.IsReady4Use (i)) {
				switch (myUnit.typeAux [i]) {
				case csUnitBase.Skill.Mine:
				case csUnitBase.Skill.AreaSlow:
				case csUnitBase.Skill.LeaveMeAlone:
					// Area and denial skills fire only with an enemy within 60; otherwise the drop
					// timer is stamped so OnWant2Fight holds off.
					if (csArena.theArena.IsThereEnemyExist (myUnit, 60)) {	// not manual!
						break;
					}
					tLastDrop = Time.time;
					continue;
				case csUnitBase.Skill.RepairSelf:
				case csUnitBase.Skill.AreaDotRepair:
					if (!myUnit.IsDamaged) {
						continue;
					}
					break;
				case csUnitBase.Skill.Rush:
					// Rush is used only while following a path with no turn input.
					if (path == null || Nav_A != 0) {
						continue;
					}
					break;
				default:
					continue;
				}
				OnClick (i + (int) csUnitBase.Btn.BTN_1);
			}
		}
	}

	public void Revive () {
		// The unit is deactivated around the teleport and the sync transform is reset, so the jump
		// to posEscape is not smoothed.
		myUnit.gameObject.SetActive (false);
		myUnit.transform.position = posEscape;
		myUnit.transform.rotation = orgRotation;
		myUnit.ResetSyncTransform ();
		myUnit.gameObject.SetActive (true);
		myUnit.OnRevive ();
		rtAggressive = fAggressive;
	}

	private void OnDragCam (Vector2 xy) {
		csArena.theArena.unitCam.lookLock = true;
		csArena.theArena.unitCam.lookAngle = xy;
	}
	
	private void OnReleaseCam () {
		fidDragCam = -1;
		csArena.theArena.unitCam.lookLock = false;
		csArena.theArena.unitCam.lookAngle = Vector2.zero;
	}

	private void OnPressCamLock (bool bOn) {
		// Transitions are detected by comparing with whether the camera already looks through a
		// unit. The priority is the current target, then the selected unit if it is not this unit.
		bool zoomThrough = csArena.theArena.unitCam.targetThrough != null;
		
		if (bOn) {
			if (myUnit.unitTarget) {
				csArena.theArena.unitCam.targetThrough = myUnit.unitTarget.transform;
			} else if (unitNewTarget && unitNewTarget != myUnit) {
				csArena.theArena.unitCam.targetThrough = unitNewTarget.transform;
			} else {
				csArena.theArena.unitCam.targetThrough = null;
			}
			if (!zoomThrough && csArena.theArena.unitCam.targetThrough != null) {
				myUnit.SetTransparent (true);
			}
		} else {
			// Releasing the lock restores opacity and ends any camera drag.
			if (zoomThrough) {
				csArena.theArena.unitCam.targetThrough = null;
				myUnit.SetTransparent (false);
				OnReleaseCam ();
			}
		}
	}

	private void OnPressAutoFire () {
		if (autoFireReact) {
			autoFireReact.on = !autoFireReact.on;
		}
		// Turning auto fire off also drops the target; the sync sender broadcasts the new state.
		myUnit.bAutoFire = !myUnit.bAutoFire;
		if (myUnit.bAutoFire == false) {
			myUnit.unitTarget = null;
		}
		if (isSyncSender) {
			csNetEventHelper.ShootEvent (myUnit.bAutoFire ? csNetEventHelper.NetEvent.AutoFireOn : csNetEventHelper.NetEvent.AutoFireOff, myUnit.RID);
		}
	}

	public void OnClickUnit (csUnitBase unit) {
		// If the camera is already tracking through a unit, it switches to the clicked one,
		// teammates included. Only enemies become the aim target.
		if (csArena.theArena.unitCam.targetThrough) {
			csArena.theArena.unitCam.targetThrough = unit == null ? null : unit.transform;
		}
		if (unit == null || unit.idNativeTeam == myUnit.idNativeTeam) {
			return;
		}
		myUnit.unitTarget = unit; // it could be one of teammate
		if (isSyncSender) {
			csNetEventHelper.ShootEvent (csNetEventHelper.NetEvent.ChangeAimTarget, myUnit.RID, unitNewTarget.RID);
		}
	}
}
