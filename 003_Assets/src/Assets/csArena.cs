/*
 * Runs the war arena match: it keeps the shared list of every unit in play and answers the range,
 * targeting, area-effect and scoring questions the units ask about it. Units join through AddList
 * and leave through DeletePlayer. InstantiateWarUnit, RepositionUnits and SyncRead apply incoming
 * network data to the list, while SyncWrite and WelcomeClient send it out. Awake must run before
 * Start: it sets the static theArena, clears static caches and picks the Stage, and Start then
 * branches on that Stage to set up a demo, a headless master server or a connecting client. Each
 * frame, Update drives gadget drops or the local player's HUD and escape checks, depending on
 * Stage, and OnGUI draws markers and the scrolling alert list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// War arena. High level controlling flow.
/// </summary>
public class csArena : csSyncBase
{
	public const float GAME_TIME = 600f;
    /// <summary>
    /// Singleton set in Awake; the static helpers and IsReady read it, so nothing that uses them
    /// may run before the arena's Awake.
    /// </summary>
    public static csArena theArena = null;
    public static DateTime tRealtimeSinceLoadStart;
    public int myServerKey;
	public int myMapVersion;
	public WarType fWarType = WarType.Red_Defence;
	public enum WarType { Red_Defence, Blue_Defence, FreeForAll };
    public StageEnum Stage = StageEnum.DemoScene;
	public enum StageEnum { DemoScene,MasterClient_Mode,LoadWarfare };

	public static string[] szUnitName = { "MZ", "NK", "TK", "DD", "HL", "W", "Drone" };
	public csUnitDecorator UnitLevel;
	public SmoothFollowAlign unitCam;
	public csControl myControl;
	public csUnitBase myUnit = null;                                    // my Unit
	public static int[,] MissionParam = new int[,]{{10,15,20},	{5,3,2},	{1,2,3},	{2,1,0}};
	
	public GUISkin HUDSkin;
	/// <summary>
	/// True only once an arena exists and its syncRoot is set; OnClick(999) clears syncRoot, so
	/// leaving the arena turns this false again.
	/// </summary>
	public static bool IsReady { get { return theArena != null && theArena.syncRoot != null; } }
	
	[Header("Information")]
	public csPlayerInfo infoTarget;
	public csPlayerInfo[] infoDisplay;
	public static bool bHalfGameMode = false;

	public static bool bAmIServer    = false;
	public static int idMyTeam;
    /// <summary>
    /// Counter behind ridNew; it starts at int.MinValue, so the first ids handed out are large
    /// negative numbers that count upward.
    /// </summary>
    static int _idUnique = int.MinValue;
    /// <summary>
    /// Takes a lock on the arena instance, so it must not be called before Awake has assigned
    /// theArena.
    /// </summary>
    public static int ridNew() { lock( theArena ){ return _idUnique++; } }

    public static int nBoostRedMinion = 0, nBoostBlueMinion = 0;
    [HideInInspector]
    public static List<int> myAllyRID = new List<int>();
    /// <summary>
    /// List.Find returns the matching element, or 0 when none matches, so this is true only for a
    /// positive RID that is present in myAllyRID.
    /// </summary>
    public static bool IsAlly(int RID) { return myAllyRID.Find((int v) => v == RID) > 0; }

    public static Player infoReturn = null;
    public static Dictionary<string, UnityEngine.Object> rscCache = new Dictionary<string, UnityEngine.Object>();
    /// <summary>
    /// Caches loaded assets keyed by the item name alone, so a later request for the same item
    /// under a different path gets back the asset that was loaded first.
    /// </summary>
    public static UnityEngine.Object ResourceLoad(string strPath, string item)
    {
        // Resources.Load runs only on the first request for an item; any null it returns is cached
        // as well.
        if (!rscCache.ContainsKey(item)) rscCache.Add(item, Resources.Load(strPath + item));
        return rscCache[item];
    }
    /// <summary>
    /// Spawns a named prefab from the Effects resource folder at a world position; a tAutoDestruct
    /// of 0 or less leaves the object alive.
    /// </summary>
    public static void ShowEffect(string effect, Vector3 position, float tAutoDestruct = 0)
    {
        // A headless master server shows nothing, so it skips creating visual effects.
        if (csGame.bMasterServerMode) return;

        GameObject goEffect = (GameObject)Instantiate(ResourceLoad("Effects/", effect), position, Quaternion.identity);
        if (tAutoDestruct > 0) Destroy(goEffect, tAutoDestruct);
    }

    /// <summary>
    /// Pool of instantiated objects tagged "Reusable", shared by FindInstance and AddInstance under
    /// a lock on the list itself.
    /// </summary>
    List<GameObject> goInstances = new List<GameObject>(50);
    /// <summary>
    /// Gives back an inactive pooled copy of a Reusable prefab when one exists; otherwise it
    /// instantiates a new copy and registers it through AddInstance.
    /// </summary>
    public GameObject FindInstance(GameObject prefab)
    {
        if (prefab.CompareTag("Reusable"))
        {
            lock (goInstances)
            {
                for (int i = 0; i < goInstances.Count; i++)
                {
                    // A match needs a live, inactive object whose name starts with the prefab's
                    // name, which holds because Instantiate names a copy after its prefab. The
                    // object is returned still inactive.
                    if (goInstances[i] != null && !goInstances[i].activeInHierarchy && goInstances[i].name.StartsWith(prefab.name)) return goInstances[i];
                }
            }
        }
        return AddInstance(Instantiate(prefab));
    }
    /// <summary>
    /// Adds the object to the pool only when it carries the Reusable tag; the object is returned
    /// either way, so callers can wrap any Instantiate call with it.
    /// </summary>
    public GameObject AddInstance(UnityEngine.Object goPrj)
    {
        lock (goInstances)
        {
            if (((GameObject)goPrj).CompareTag("Reusable")) goInstances.Add((GameObject)goPrj);
        }
        return (GameObject)goPrj;
    }
	
	public csMsText txtRedScore, txtBlueScore;
	public csMsText txtTimer;
	GameObject pfMarker,pfTarget,pfAttention;
	
	public Transform tMiniMap;
	/// <summary>
	/// Unused placeholder in the shown code; the escape and area-limit timers live in
	/// escapeCountdown and blockCountdown.
	/// </summary>
	csCountDown countdown = null;
	/// <summary>
	/// Seconds accumulated by Update; GadgetDrop resets it to 0 every time it passes 60.
	/// </summary>
	public float  fTimeUsed = 0;

    /// <summary>
    /// Set whenever the roster or a reward changes; CheckAreaEscape clears it and rebuilds the
    /// score texts through UpdateScore, so the HUD is refreshed at most once per frame.
    /// </summary>
    public bool bDirtyScore = true;
    [HideInInspector]
    public List<csUnitBase> UnitList = new List<csUnitBase>();

    /// <summary>
    /// Current scroll offset of the alert list; DrawGUIMessage eases it toward the total height of
    /// the alert lines.
    /// </summary>
    float yScrollAlert;
    List<Alert> AlertList = new List<Alert>();
    StringBuilder sb = new StringBuilder(32);
    public AudioClip sndWin, sndLose, sndScore;
    public AudioClip sndEnter;
    public AudioClip sndNuclear, sndMinion, sndAimed, sndBraaam;

    /// <summary>
    /// Handles the server's reply to a joining client. An older local map starts a 10 second
    /// countdown that leaves the arena; otherwise a different ruling team is adopted and
    /// OnChangeOwnerTeam applies it.
    /// </summary>
    public void OnMapVersion(int ServerVersion, int idRuleTeam)
    {
        // The wait indicator was raised in Start for the LoadWarfare stage, so it is lowered
        // before either branch runs.
        csGame.theGame.ShowWait(false);
        if (myMapVersion < ServerVersion)
        {
            csCountDown.Create(csText.get(csText.Type.OPENWAR_MAP_CHANGED), 10, () => { OnClick(999, null); });
            return;
        }
        if (idRuleTeam != csGame.Server_idRuleTeam)
        {
            csGame.Server_idRuleTeam = idRuleTeam;
            OnChangeOwnerTeam();
        }

        PlayOneShot(sndEnter);
    }

    UnityEngine.Object[] matTargets;
	// Server Models
	public Transform blueSpawner, redSpawner;
    public csEscapeArea[] exits;
    // top area information
    string[] mainInfos = new string[4];
    /// <summary>
    /// Bonus labels from the OPENWAR_BONUSTYPES text split on '/'; loaded lazily on the first
    /// UpdateScore.
    /// </summary>
    string[] infos = null;

    /// <summary>
    /// Half-width of the playable square, measured from the point (200, 0, 200); GadgetDrop and
    /// BlockEscape both measure from that centre.
    /// </summary>
    public int AreaSize = 400;

    /// <summary>
    /// Reads records of an int RID followed by that unit's HP/AP data until the buffer ends; known
    /// units parse their own part through UpdateHPAP.
    /// </summary>
    public override void SyncRead(ref csNetwork.typeSerialized sync)
    {
        while( !sync.eof() )
        {
            int RID = sync.GetInt();
            csUnitBase unitObj = GetUnit(RID);
            if( unitObj != null ) unitObj.UpdateHPAP(ref sync);
            else sync.Skip(4);  // Skil IAP shortint
        }
        return;
    }

    /// <summary>
    /// Writes the RID and HP/AP of each unit whose HP/AP is dirty, the same record layout SyncRead
    /// expects, and calls OnUpdatedHPAP on each unit it writes.
    /// </summary>
    public override void SyncWrite(ref BinaryWriter bw)
    {
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].IsHPAPDirty())
                {
                    bw.Write(UnitList[i].RID);
                    UnitList[i].WriteHPAP(ref bw);
                    UnitList[i].OnUpdatedHPAP();
                }
            }
        }
    }
    /// <summary>
    /// Server side: brings a newly joined player up to date with several separate targeted messages
    /// sent to ridNewBie. The order is map version and ruling team, positions of scene units,
    /// spawns of player units, changed HP/AP, live effects per unit, dropped objects, and finally
    /// refinery state.
    /// </summary>
    public void WelcomeClient(int ridNewBie)
    {
        MemoryStream mStream = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(mStream);
        bw.Write(csGame.Server_idRuleTeam);
        csNetEventHelper.SyncObject(myMapVersion, (byte)csNetEventHelper.NetEvent.MapVersion, mStream.ToArray(), ridNewBie);

        // The memory stream is reused for each message, so it is truncated before every new
        // payload.
        mStream.SetLength(0);
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                // Units whose name contains "(Clone)" were spawned at runtime and are sent later
                // as spawn requests; only units placed in the scene and having a rigidbody get a
                // position update here.
                if (UnitList[i].name.Contains("(Clone)")) continue;
                if (UnitList[i].rigidbody == null) continue;

                bw.Write(UnitList[i].RID);
                csNetEventHelper.WriteHalf3(ref bw, UnitList[i].transform.position);
                csNetEventHelper.WriteQuaternion(ref bw, UnitList[i].transform.rotation);
            }
            // RepositionUnits on the client reads this as RID, half-precision position,
            // quaternion, repeated.
            if (mStream.Length > 0) csNetEventHelper.SyncObject(RID, (byte)csNetEventHelper.NetEvent.RepositionUnits, mStream.ToArray(), ridNewBie);
            mStream.SetLength(0);
            for (int i = 0; i < UnitList.Count; i++)
            {
                // Runtime-spawned player units are recreated on the newcomer through the same path
                // and team that InstantiateWarUnit uses, built from the unit's player type and
                // team.
                if ( UnitList[i].name.Contains("(Clone)") && UnitList[i].player != null) csNetEventHelper.InstantiateWarUnit("Units/Unit_" + szUnitName[UnitList[i].player.nType], UnitList[i].transform.position, UnitList[i].transform.rotation, UnitList[i].player.idTeam, UnitList[i].player.RID, ridNewBie, false);
                // Only units whose HP or armor differ from their starting values are included,
                // sent under this object's own syncType so SyncRead on the client can parse them.
                if ( UnitList[i].health_point != UnitList[i].org_HP || UnitList[i].armor_durability != UnitList[i].org_AP)
                {
                    bw.Write(UnitList[i].RID);
                    UnitList[i].WriteHPAP(ref bw);
                }
            }
            if (mStream.Length > 0) csNetEventHelper.SyncObject(RID, syncType, mStream.ToArray(), ridNewBie);
            for (int i = 0; i < UnitList.Count; i++)
            {
                // Truncated per unit, so each unit's effects go out as their own AddEffects
                // message keyed by that unit's RID.
                mStream.SetLength(0);
                if (UnitList[i].IsAlive)
                {
                    lock (UnitList[i].effects)
                    {
                        for (int j = 0; j < UnitList[i].effects.Count; j++)
                        {
                            csEffect fx = UnitList[i].effects[j];
                            // Expired effects and those with 1 second or less left are not worth
                            // sending and are skipped.
                            if (fx.isExpired || fx.tDuration <= 1) continue;
                            fx.SyncWrite(ref bw);
                        }
                    }
                }
                if (mStream.Length > 0) csNetEventHelper.SyncObject(UnitList[i].RID, (byte)csNetEventHelper.NetEvent.AddEffects, mStream.ToArray(), ridNewBie);
            }
        }

        mStream.SetLength(0);
        foreach ( KeyValuePair<int, csDropObject> p in csDropObject.drops ) p.Value.SyncWrite(ref bw);
        if (mStream.Length > 0) csNetEventHelper.SyncObject(RID, (byte)csNetEventHelper.NetEvent.DropObjects, mStream.ToArray(), ridNewBie);

        // Each refinery flag sends its own state to the newcomer.
        foreach (csFlagArea fl in csFlagArea.Refinerys)
            fl.WelcomeSync( ridNewBie);
        bw.Close();
        mStream.Close();
    }
    public static int nBlueGhost = 0, nRedGhost = 0;
    /// <summary>
    /// Static fields keep their values across Unity scene loads, so Awake wipes the resource cache,
    /// drops, sync registry, refinery list and ghost counters before a new match.
    /// </summary>
    public static void ClearStaticData()
    {
        rscCache.Clear();
        csDropObject.drops.Clear();
        csSyncBase.Syncs.Clear();
        csFlagArea.Refinerys.Clear();
        csArena.nBlueGhost = csArena.nRedGhost = 0;
    }
	/// <summary>
	/// Registers this arena as the singleton, loads shared resources and picks the Stage:
	/// MasterClient_Mode for a headless server, LoadWarfare when a room id is set, otherwise the
	/// DemoScene set in the inspector.
	/// </summary>
	public override void Awake()
	{
		theArena = this;
		// This arena's own sync interval in seconds, used by the base sync class.
		constSyncDuration = 0.2f;

        if ( !csGame.bMasterServerMode) {
			pfMarker	= (GameObject)Resources.Load("Arena/MiniMapMarker");
			pfTarget	= (GameObject)Resources.Load("Arena/MiniMapTarget");
			pfAttention	= (GameObject)Resources.Load("Arena/MiniMapAttention");
		}

		Time.timeScale	= 1;
		// Gravity is set to roughly twice Earth's default for this scene.
		Physics.gravity = new Vector3( 0, -19.81f, 0);
		matTargets		= Resources.LoadAll("Arena/Target Materials");
		csUnitBase.LoadCommonResources();
        // Cleared before ClearStaticData so no unit from an earlier scene survives into the new
        // match.
        UnitList.Clear();
        ClearStaticData();
        
        // The headless server levels units, runs free-for-all, turns off mobile effects, enters
        // the warfare, and disables every renderer, including inactive ones found through
        // FindObjectsOfTypeAll, since nothing is drawn.
        if (csGame.bMasterServerMode)
        {
            Stage = StageEnum.MasterClient_Mode;
            UnitLevel.Do(csGame.Server_UnitLevel);
            fWarType = csArena.WarType.FreeForAll;
            csMobileHelper.bEffect = false;
            csGame.theGame.EnterWarfare();

            Renderer[] rs = (Renderer[])Resources.FindObjectsOfTypeAll(typeof(Renderer));
            foreach (Renderer r in rs) r.enabled = false;
            SkinnedMeshRenderer[] srs = (SkinnedMeshRenderer[])Resources.FindObjectsOfTypeAll(typeof(SkinnedMeshRenderer));
            foreach (SkinnedMeshRenderer sr in srs) sr.enabled = false;
            return;
        }

        // Fresh tally of what the local player earns this match, filled by OnYouveGot and read by
        // the HUD and the return logic.
        infoReturn = new Player();
		if ( csGame.Server_RoomID > 0 )
		{
			Stage		= StageEnum.LoadWarfare;
			UnitLevel.Do(csGame.Server_UnitLevel);
			fWarType	= WarType.FreeForAll;
		}
	}
    /// <summary>
    /// Runs after Awake has chosen the Stage. It applies the war type to units that registered
    /// early, then wires up players and networking for that stage and finally registers the arena
    /// for sync.
    /// </summary>
    public override void Start()
    {
        base.Start();

        if (csGame.my != null) idMyTeam = csGame.my.idTeam;
        if (csGame.theGame != null) csGame.theGame.enabled = true;
		ApplyWarType();
		
		switch( Stage )
		{
		// Offline demo: a local Player with RID 1 is created and this client acts as server,
		// driving the scene unit myUnit directly with local input.
		case StageEnum.DemoScene:
			Player player = new Player();
			player.RID	= 1;
			player.Name = "Demo Player";
			csGame.my	= player;
			bAmIServer	= true;
			csNetEventHelper.net = null;
			myUnit.RID	= 1;
			csGame.my.RID= 1;
			myUnit.player = player;
            idMyTeam    = myUnit.idTeam;
			myUnit.AdjustCam(unitCam);
			myUnit.localInput = myControl;
			myUnit.isClient = false;
            myControl.InstallUnit(myUnit);
			myUnit.netInput = new NetControl();
			infoDisplay[0].SetUnit(myUnit);
			break;
		case StageEnum.MasterClient_Mode:
			bAmIServer = true;
			// The master server has no player view; all cameras and UI are turned off except the
			// minimap camera, which is widened and rendered to the screen.
			Camera.main.gameObject.SetActive(false);
			unitCam.gameObject.SetActive(false);
            GameObject.Find("UI").SetActive(false);

            Camera cam = tMiniMap.FindChild("Camera:MiniMap").camera;
            cam.gameObject.GetComponent<AudioListener>().enabled = true;
            cam.targetTexture = null;
            cam.orthographicSize = 600;
			
            StartMasterServer();
			break;
		case StageEnum.LoadWarfare:
			bAmIServer = false;
            csGame.theGame.ShowWait(true);
			csMsgLogDialog.Create(null);

            // A client first puts every existing unit under network control, then asks for its own
            // unit to be spawned on the master.
            StartMasterServer();	// Listen to serialized update order from Master
			StartPlayer(csGame.my);		// Client Unit migration to master
			break;
		}
		// The arena itself is a client-side sync object exactly when this process is not the
		// server.
		isClient			= !bAmIServer;
        bDirtyScore			= true;

        // Runs after all stage setup, so duplicate RIDs among living units are resolved before
        // syncing starts.
        CheckIDConflict();

		EnableSync(this);
	}

    /// <summary>
    /// For every pair of distinct living units sharing a RID, the second one found in the pair gets
    /// its health set to 0.
    /// </summary>
    void CheckIDConflict()
    {
        lock (UnitList)
        {
            foreach (csUnitBase u1 in UnitList)
            {
                if (!u1.IsAlive) continue;
                foreach (csUnitBase u2 in UnitList)
                {
                    if (!u2.IsAlive) continue;
                    if (u1 != u2 && u1.RID == u2.RID) u2.health_point = 0;
                }
            }
        }
    }
	public void ApplyWarType()
	{
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++) ApplyWarType(UnitList[i]);
        }
	}
    /// <summary>
    /// Only units with a negative RID are reassigned. Blue_Defence puts them on team 0, Red_Defence
    /// on team 1, and FreeForAll on the server's ruling team.
    /// </summary>
    void ApplyWarType(csUnitBase unit)
    {
        if (unit.RID < 0)
        {
            switch (fWarType)
            {
                case WarType.Blue_Defence: unit.idTeam = 0; break;
                case WarType.Red_Defence: unit.idTeam = 1; break;
                case WarType.FreeForAll:
                    unit.idTeam = csGame.Server_idRuleTeam;
                    break;
            }
        }
    }

	/// <summary>
	/// Sets every listed unit to client or server mode and enables its sync. The server also
	/// enables damage meters, while a client hands every unit except its own to NetControl and
	/// disables any local csControl.
	/// </summary>
	public void StartMasterServer()
	{
        lock (UnitList)
        {
            foreach (csUnitBase unit in UnitList)
            {
                unit.isClient = !bAmIServer;
                unit.EnableSync(unit);
                if (bAmIServer) unit.EnableDamageMeter();
                else if (unit != myUnit)
                {
                    unit.netInput = new NetControl();
                    unit.localInput = null;

                    csControl ctrl = unit.GetComponent<csControl>();
                    if( ctrl != null ) ctrl.enabled = false;
                }
            }
        }
	}
	/// <summary>
	/// Team 0 spawns at the blue spawner and any other team at the red one. The unit type comes
	/// from csGame.my, not from info, and the request goes out with target 0.
	/// </summary>
	public void StartPlayer(Player info)
	{
		Transform spawner = (info.idTeam == 0) ? blueSpawner : redSpawner;

		csNetEventHelper.InstantiateWarUnit("Units/Unit_"+szUnitName[csGame.my.nType], spawner.position, spawner.rotation, info.idTeam, info.RID, 0, true);
	}
	/// <summary>
	/// Applies the RID, position, rotation records sent by WelcomeClient; records for unknown RIDs
	/// are still read and then dropped, and ResetSyncTransform is called after each move.
	/// </summary>
	public void RepositionUnits(csNetwork.typeSerialized sync)
	{
		while( !sync.eof() )
		{
			int RID = sync.GetInt();
			Vector3 position			= sync.GetHalf3();
			Quaternion rotation			= sync.GetQuaternion();
			csUnitBase unit		= GetUnit(RID);
			if( unit != null )
			{
				unit.transform.position	= position;
				unit.transform.rotation	= rotation;
                unit.ResetSyncTransform();
			}
		}
	}
	/// <summary>
	/// Creates a unit from a spawn message. A positive idFrom marks a player spawn: the sender must
	/// be known, a pending ghost count for its side is lowered, and the server sends the newcomer
	/// the full state. Any other idFrom makes a sender-less unit that takes idFrom as its RID and,
	/// on the server, an AI controller.
	/// </summary>
	public void InstantiateWarUnit(csNetwork.typeSerialized sync)
	{
        Player sender = null;
        if (sync.idFrom> 0)
        {
            sender = (sync.idFrom == csGame.my.RID) ? csGame.my : csNetEventHelper.GetNIP(sync.idFrom);
            if (sender == null) return;
            // Ghost counts are floored at 0. A sender on the ruling team lowers the blue count and
            // anyone else the red count; UpdateScore shows a spawner only while its count is above
            // 0.
            if (sender.idTeam == csGame.Server_idRuleTeam) nBlueGhost = Math.Max(nBlueGhost - 1, 0);
            else nRedGhost = Math.Max(nRedGhost - 1, 0);

            if (bAmIServer) WelcomeClient(sync.idFrom);
        }
        // Reading order must match the writer: path string, half-precision position, quaternion,
        // then team id.
        string strPath          = sync.GetString();
        UnityEngine.Vector3 pos = sync.GetHalf3();
        UnityEngine.Quaternion rot = sync.GetQuaternion();
        int idTeam              = sync.GetInt();

        GameObject goNew = (GameObject)GameObject.Instantiate(Resources.Load(strPath), pos, rot);
        csUnitBase cc = goNew.GetComponent<csUnitBase>();
        if ( cc != null ) 
        {
            cc.player   = sender;
            cc.idTeam   = idTeam;
            if (sender == null)
            {
                cc.RID = sync.idFrom;
                if (bAmIServer)
                {
                    csControl ctrl = goNew.AddComponent<csControl>();
                    ctrl.connection = csControl.From.AI;
                    ctrl.RID = sync.idFrom;
                }
            }
            else 
            {
                cc.RID = sender.RID;
                // A player's unit carries the player's three chosen skills in typeAux.
                cc.typeAux[0] = sender.skill0;
                cc.typeAux[1] = sender.skill1;
                cc.typeAux[2] = sender.skill2;
            }
            
            // The local player's unit takes over the camera, local input and team, and is synced
            // as an owner rather than a client.
            if (cc.RID == csGame.my.RID)
            {
                idMyTeam    = idTeam;
                myUnit      = cc;

                myUnit.AdjustCam(unitCam);
                myUnit.localInput   = myControl;
                myUnit.localInput.isClient = false;
                myUnit.bLerpMove    = true;
                myUnit.isClient     = false;
                myUnit.EnableSync(myUnit);
                myControl.InstallUnit(myUnit);

                infoDisplay[0].SetUnit(myUnit);
                // Shows a help entry for players above level 2 who are not on the ruling team.
                if(csGame.my.Level() > 2 && csGame.Server_idRuleTeam != csGame.my.idTeam)
                    csMsgLogDialog.theLog.addHelp(csText.Type.TRN_SAFEANDSOUND0, 0);
            }
            else
            {
                // Ally units fill the next info slot after slot 0, which belongs to the local
                // unit; RefreshParty later rebuilds slots 1 to 4 by distance.
                if (IsAlly(sync.idFrom)) infoDisplay[idxInformation++].SetUnit(cc);

                cc.isClient         = true;
                cc.EnableSync(cc);
                cc.localInput       = null;

                // Clients hear sndEnter when the new unit's team matches their own native team,
                // otherwise sndLose.
                if( !bAmIServer && myUnit != null ) PlayOneShot((idTeam == myUnit.idNativeTeam) ? sndEnter : sndLose);
            }
            cc.netInput = new NetControl();
            if (bAmIServer) cc.EnableDamageMeter();
        }
        bDirtyScore = true;
	}
	public void CenterMinimap(bool bCenter)
	{
        csMinimapMarker map = tMiniMap.FindChild("Camera:MiniMap").GetComponent<csMinimapMarker>();
		map.bCenterOn = bCenter;
    }
    public bool IsMiniMapZoomed()
    {
        csMinimapMarker map = tMiniMap.FindChild("Camera:MiniMap").GetComponent<csMinimapMarker>();
        return map.bCenterOn;
    }
	/// <summary>
	/// Clients only: adds a minimap marker for the unit under the minimap transform, placed at the
	/// unit's x and z while keeping the marker prefab's height. The local unit also becomes the
	/// minimap camera's follow target.
	/// </summary>
	public void RegisterOnMap( csUnitBase unit )
	{
		// only clients
		if (csGame.bMasterServerMode) return;

		if( unit.RID == csGame.my.RID )
		{
			csMinimapMarker map = tMiniMap.FindChild("Camera:MiniMap").GetComponent<csMinimapMarker>();
			map.target = unit.transform;
		}

		// Add Map Marker
		csMinimapMarker marker      = ((GameObject)Instantiate(pfMarker)).GetComponent<csMinimapMarker>();
		marker.transform.parent     = tMiniMap;
		marker.transform.localPosition = Vector3.zero;
		marker.transform.position   = new Vector3(unit.transform.position.x, marker.transform.position.y, unit.transform.position.z);
		marker.SetUnit( unit, idMyTeam);
		
		unit.marker = marker;
	}
	public void AddList( csUnitBase unit )
	{
        lock (UnitList)
        {
            ApplyWarType(unit);
            UnitList.Add(unit);
        }
	}
	/// <summary>
	/// RID 0 makes the local client leave the arena. Otherwise the unit with that RID is announced
	/// as disconnected, the server reports full damage and a zero-gold return for it, and it is
	/// removed.
	/// </summary>
	public void DeleteUnitList(int RID)
	{
        if ( RID == 0)
        {
            OnClick(999, null);
            return;
        }
		lock( UnitList )
		{
			foreach( csUnitBase unit in UnitList )
			{
				if( unit.RID == RID )
				{
					AddMessage( string.Format(csText.get(csText.Type.FR_DISCONNECT), unit.player.Name), Color.gray, 10, false);
					if( bAmIServer )
					{
						csGame.theGame.RequestAreaUpdateDamage(RID, (int)unit.unitTag, 100, unit.ridKiller);
						csGame.theGame.RequestAreaSafeReturnEarn(RID, 0, unit.player.Win, 0);
					}
					if (RID == csGame.my.RID)
					{
						infoReturn.Reset();
						// A UsedStar of 100 is the same value the death and forced-exit paths
						// record.
						infoReturn.UsedStar = 100;
					}
					DeletePlayer(unit, false);
					return;
				}
			}
		}
	}
	/// <summary>
	/// The server reports the returning player's gold, wins and gadgets before the unit is removed
	/// with bSafeReturn set.
	/// </summary>
	public void OnSafeReturn( int RID )
	{
		lock( UnitList )
		{
			csUnitBase unit = GetUnit(RID);
			if( unit != null )
			{
				if( bAmIServer ) csGame.theGame.RequestAreaSafeReturnEarn( RID, unit.player.Gold, unit.player.Win, unit.player.Gadget);
				DeletePlayer( unit, true );
			}
		}
	}
    /// <summary>
    /// Rebuilds the score texts and the four rotating info lines. Score x counts living blue units
    /// and y living red ones, among those with a positive RID.
    /// </summary>
    public void UpdateScore()
    {
        if (csGame.bMasterServerMode) return;
        Vector2 score = CountUnit();
        txtBlueScore.UpdateText(string.Format("{0:00}", score.x), 0, 0);
        txtRedScore.UpdateText(string.Format("{0:00}", score.y), 0, 0);
        blueSpawner.gameObject.SetActive(nBlueGhost > 0);
        redSpawner.gameObject.SetActive(nRedGhost > 0);

        if( infos == null ) infos = csText.get(csText.Type.OPENWAR_BONUSTYPES).Split('/');
		// The format {1:+#;-#;0} shows signed gains: 5 becomes "+5", -3 becomes "-3" and 0 becomes
		// "0".
		sb.Length=0; mainInfos[0] = sb.AppendFormat("{0:S} {1:+#;-#;0}", infos[0], infoReturn.Gold).ToString();
		sb.Length=0; mainInfos[1] = sb.AppendFormat("{0:S} {1:+#;-#;0}", infos[1], infoReturn.Exp).ToString();
		sb.Length=0; mainInfos[2] = sb.AppendFormat("{0:S} {1:+#;-#;0}", infos[2], infoReturn.Gadget).ToString();
        // The fourth line reads as the local team's refineries over all refineries, for example
        // "2/5".
        sb.Length = 0; mainInfos[3] = sb.AppendFormat("{0:S} {1:D}/{2:D}", infos[3], CountRefinery(idMyTeam), csFlagArea.Refinerys.Count).ToString();
    }
    int CountRefinery(int idTeam)
    {
        int nRefinery = 0;
        for (int i = 0; i < csFlagArea.Refinerys.Count; i++ )
            if( csFlagArea.Refinerys[i].idTeam == idTeam) nRefinery++;
        return nRefinery;
    }
	/// <summary>
	/// Places a minimap marker at the world x and z and gives it the material at index (int)type of
	/// the "Arena/Target Materials" resources, so MarkerType's order must match the order in which
	/// those materials load.
	/// </summary>
	public GameObject SetMinimapMarker( Vector3 position, MarkerType type)
	{
        if (csGame.bMasterServerMode) return null;

		GameObject goTarget		= (GameObject) Instantiate(pfTarget);
		goTarget.transform.parent = tMiniMap;
		goTarget.transform.localPosition	= new Vector3(position.x, 0, position.z);
		goTarget.renderer.material			= (Material)matTargets[(int)type];
		return goTarget;
	}
	public void SetMinimapAttention( Vector3 position)
	{
        if (csGame.bMasterServerMode) return;

		GameObject goTarget		= (GameObject) Instantiate(pfAttention);
		goTarget.transform.parent = tMiniMap;
		goTarget.transform.localPosition	= new Vector3(position.x, 0, position.z);
	}
	/// <summary>
	/// True when some living enemy targets me while my own target is a different unit.
	/// </summary>
	public bool AmITargetedBehind( csUnitBase me )
	{
		lock( UnitList )
		{
			return (UnitList.Find((csUnitBase u) => { return u.IsAlive && u.idTeam != me.idTeam && u.unitTarget == me && me.unitTarget != u;		}) != null);
		}
	}
    /// <summary>
    /// Every living, armed unit that is not on the caller's team, has no current target and has the
    /// given position within its sight range switches its target to the unit with RID ridFrom.
    /// </summary>
    public void HelpMe(Vector3 position, int ridFrom)
    {
        lock (UnitList)
        {
            csUnitBase unit = GetUnit(ridFrom);
            if (unit == null) return;
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (unit.idTeam != UnitList[i].idTeam && UnitList[i].unitTarget == null && UnitList[i].IsAlive && UnitList[i].GunPower > 0)
                {
                    if ((UnitList[i].posCenter - position).sqrMagnitude <= UnitList[i].Sight_Range * UnitList[i].Sight_Range)
                    {
                        UnitList[i].unitTarget = unit;
                    }
                }
            }
        }
    }
    bool findhelper(csUnitBase unit)
    {
        return unit != null && unit.RID == RID;
    }
	/// <summary>
	/// RID 0 never matches; otherwise this is a linear search returning the first unit with that
	/// RID.
	/// </summary>
	public csUnitBase GetUnit(int RID)
	{
        if (RID == 0) return null;
		lock( UnitList )
		{
			for( int i = 0; i < UnitList.Count; i++ ) { if (UnitList[i].RID == RID) return UnitList[i]; }
		}
		return null;
	}
    public void RecordDamageDeal(int RID, float fImpact, bool bDead)
    {
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].RID == RID)
                {
                    UnitList[i].OnMyAttackSuccess(fImpact, bDead);
                    return;
                }
            }
        }
    }
	public string GetUnitName( int RID )
	{
		lock( UnitList )
		{
			for( int i = 0; i < UnitList.Count; i++ ) { if (UnitList[i].RID == RID) return UnitList[i].ToString(); }
		}
        return string.Empty;
	}
	/// <summary>
	/// Scores how close the nearest living enemy is. With distance d the result is round(clamp((100
	/// - d) / 25, 0, 4)), so d = 30 gives 2.8, which rounds to 3. No enemy leaves the distance at
	/// float.MaxValue and gives 0.
	/// </summary>
	public int GetEnemyMinionValue(Vector3 org, int idAllyTeam)
	{
		float value		= float.MaxValue;
		float distance	= 0;
		lock( UnitList ) 
		{
		 	for( int i = 0; i < UnitList.Count; i++ )
			{
				if( idAllyTeam != UnitList[i].idTeam && UnitList[i].IsAlive)
				{
					if( (distance=(org - UnitList[i].posCenter).magnitude) <= value )
					{
						value = distance;
					}
				}
			}
		}
		value = Mathf.Clamp((100 - value)/25, 0, 4);
		return Mathf.RoundToInt(value);
	}
	/// <summary>
	/// Adds the effect to each living unit within fRange of the spawner's centre. bInclude picks
	/// units of idTeam; when false it picks units of any other team instead.
	/// </summary>
	public void DoAreaEffect(csUnitBase Spawner, csEffect e, int idTeam, float fRange, bool bInclude = true)
	{
		// The range is squared once so each check can compare squared distances without a square
		// root.
		fRange *= fRange;
		lock( UnitList ) 
		{
			for( int i = 0; i < UnitList.Count; i++ )
			{
				if ( (bInclude && idTeam == UnitList[i].idTeam) || (!bInclude && idTeam != UnitList[i].idTeam))
				{
					if( UnitList[i].IsAlive )
					{
						if((Spawner.posCenter - UnitList[i].posCenter).sqrMagnitude <= fRange ) UnitList[i].AddEffect( e );
					}
				}
			}
		}
	}
    /// <summary>
    /// Same selection as above, measured from a fixed position; bIgnoreY drops the height
    /// difference so the area becomes a vertical cylinder.
    /// </summary>
    public void DoAreaEffect(Vector3 position, csEffect e, int idTeam, float fRange, bool bIgnoreY, bool bInclude = true)
    {
        fRange *= fRange;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if ((bInclude && idTeam == UnitList[i].idTeam) || (!bInclude && idTeam != UnitList[i].idTeam))
                {
                    if (UnitList[i].IsAlive)
                    {
                        Vector3 diff = position - UnitList[i].posCenter;
                        if (bIgnoreY) diff.y = 0;
                        if (diff.sqrMagnitude <= fRange)
                        {
                            UnitList[i].AddEffect(e);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Cylinder test: horizontal distance within fRangeXZ, and the unit's centre no more than
    /// fRangeY above the position and no more than 2 units below it.
    /// </summary>
    public void DoAreaEffect(Vector3 position, csEffect e, int idTeam, float fRangeXZ, float fRangeY, bool bInclude = true)
    {
        fRangeXZ *= fRangeXZ;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if ((bInclude && idTeam == UnitList[i].idTeam) || (!bInclude && idTeam != UnitList[i].idTeam))
                {
                    if (UnitList[i].IsAlive)
                    {
						Vector3 diff = (UnitList[i].posCenter - position);
						float sqrXZ = diff.x*diff.x + diff.z*diff.z;
                        if (fRangeXZ >= sqrXZ && fRangeY >= diff.y
							&& diff.y >= -2f)
                        {
                            UnitList[i].AddEffect(e);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Calls RemoveEffect on every living unit within range of posOrg; units on idTeam count as
    /// allies.
    /// </summary>
    public void DoAreaEffectRemove(int idTeam, Vector3 posOrg, float fRange, int nSkillLevel)
    {
        fRange *= fRange;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].IsAlive)
                {
                    if ((posOrg - UnitList[i].posCenter).sqrMagnitude <= fRange)
                    {
                        RemoveEffect(UnitList[i], UnitList[i].idTeam == idTeam, nSkillLevel );
                    }
                }
            }
        }
    }
	/// <summary>
	/// On allies only LockDownShot, ConfuseShot and Threat effects are stripped, and on other units
	/// every other type. Effects above nSkillLevel are kept. The loop walks a copy of the list, so
	/// removing from unit.effects inside it is allowed.
	/// </summary>
	public static void RemoveEffect( csUnitBase unit, bool bAlly, int nSkillLevel )
	{
		lock (unit.effects)
		{
			foreach (csEffect fx in unit.effects.ToArray())
			{
			    if (fx == null || fx.isExpired || fx.nSkillLevel > nSkillLevel) continue;
			    switch (fx.type)
			    {
			        case csUnitBase.Skill.LockDownShot:
			        case csUnitBase.Skill.ConfuseShot:
					case csUnitBase.Skill.Threat:
			            if (bAlly)
			            {
			                fx.tDuration = 0;
			                unit.OnEndEffect(fx);
			                unit.effects.Remove(fx);
			            }
			            break;
			        default:
			            if (!bAlly)
			            {
			                fx.tDuration = 0;
			                unit.OnEndEffect(fx);
			                unit.effects.Remove(fx);
			            }
			            break;
			    }
			}
		}
	}

	/// <summary>
	/// True if a living non-ally unit's position is within fRange and no more than 1 unit below the
	/// given position.
	/// </summary>
	public bool IsThereEnemyExist(Vector3 position, int idAllyTeam, float fRange)
	{
		fRange *= fRange;
		lock( UnitList )
		{
			for( int i = 0; i < UnitList.Count; i++ )
			{
				if( idAllyTeam != UnitList[i].idTeam && UnitList[i].IsAlive)
				{
					var d = UnitList[i].transform.position - position;
					if(d.y >= -1f && d.sqrMagnitude <= fRange)
						return true;
				}
			}
			return false;
		}
	}
    /// <summary>
    /// Same test between unit centres, against the given unit's team.
    /// </summary>
    public bool IsThereEnemyExist(csUnitBase unit, float fRange)
    {
        fRange *= fRange;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if ( unit.idTeam != UnitList[i].idTeam && UnitList[i].IsAlive)
                {
                    Vector3 dif = UnitList[i].posCenter - unit.posCenter;
                    if (dif.y >= -1f && dif.sqrMagnitude <= fRange) return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// Counts living units on the same team within range whose armor is under rAP of full; the
    /// defaults count units under half armor within 30 units. The unit passed in is counted too
    /// when it qualifies.
    /// </summary>
    public int CountDamagedAllied( csUnitBase unit, float fRange = 30, float rAP = 0.5f)
    {
        fRange *= fRange;
        int count = 0;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].IsAlive && unit.idTeam == UnitList[i].idTeam)
                {
                    if ( UnitList[i].armor_durability < UnitList[i].org_AP * rAP && (UnitList[i].posCenter - unit.posCenter).sqrMagnitude <= fRange)
                        count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Returns the team of the living units inside the flag's radius when all of them share one
    /// team; returns -1 when the area is empty or contested.
    /// </summary>
    public int FindSeizeTeam(csFlagArea flag)
    {
        float fRange = flag.fRange * flag.fRange;
        int lastSeize = -1;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (!UnitList[i].IsAlive) continue;
                var d = UnitList[i].transform.position - flag.transform.position;
                if (d.sqrMagnitude <= fRange)
                {
                    if( lastSeize >= 0 && UnitList[i].idTeam != lastSeize) return -1;
                    lastSeize = UnitList[i].idTeam;
                }
            }
        }
        return lastSeize;           // -1 or Team ID
    }
	/// <summary>
	/// True while the local unit is alive inside any refinery's radius; that refinery's
	/// nAccumulated is raised to at least 1.
	/// </summary>
	public bool AmITriggerRefinery()
	{
        if (myUnit == null) return false;
		lock( csFlagArea.Refinerys )
		{
			foreach( csFlagArea flag in csFlagArea.Refinerys )
			{
			    float fRange    = flag.fRange * flag.fRange;
			    var d = myUnit.transform.position - flag.transform.position;
			    if (myUnit.IsAlive && d.sqrMagnitude <= fRange)
			    {
			        flag.nAccumulated = Math.Max(1, flag.nAccumulated);
			        return true;
			    }
			}
			return false;
		}
	}
	/// <summary>
	/// Splits the flag's accumulated prize evenly, with integer division, among the living members
	/// of the flag's team inside its radius: 100 for 3 units pays 33 each. With no one inside,
	/// nothing is paid.
	/// </summary>
	public void GivePrize2SeizeTeam( csFlagArea flag )
	{
		int nPrize		= (int)flag.nAccumulated;
		float fRange    = flag.fRange * flag.fRange;
		lock( UnitList )
		{
			List<int> helpers	= new List<int>( UnitList.Count );
			for( int i = 0; i < UnitList.Count; i++ )
			{
			    if (!UnitList[i].IsAlive || flag.idTeam != UnitList[i].idTeam) continue;
			    var d = UnitList[i].transform.position - flag.transform.position;
			    if (d.sqrMagnitude <= fRange) helpers.Add(UnitList[i].RID);
			}
			if( helpers.Count == 0 ) return;

			nPrize /= helpers.Count;
			foreach( int k in helpers )
			{
				csNetEventHelper.YouEarn( k, nPrize, csNetEventHelper.BonusType.Gold);
				csUnitBase unit = GetUnit(k);
                if ( unit != null && unit.player != null ) unit.player.Gold += nPrize;
			}
		}
	}


    /// <summary>
    /// Shared buffer behind GetTargets, locked while in use; callers get a copy of it as an array.
    /// </summary>
    List<csUnitBase> list_target = new List<csUnitBase>(20);
    /// <summary>
    /// Collects enemies within the shooter's sight range that are alive, not cloaked, and not
    /// hidden behind geometry on the layer mask used in the linecast from the shooter's radar
    /// origin.
    /// </summary>
    public csUnitBase[] GetTargets(csUnitBase shooter)
    {
        lock (list_target)
        {
            list_target.Clear();
            float limit = shooter.Sight_Range * shooter.Sight_Range;
            lock (UnitList)
            {
                for (int i = 0; i < UnitList.Count; i++)
                {
                    if (UnitList[i] == shooter || UnitList[i].idTeam == shooter.idTeam || !UnitList[i].IsAlive || UnitList[i].IsCloaking) continue;
                    Vector3 posSeeker = shooter.GetRadarOrigin;
                    Vector3 posTarget = UnitList[i].posCenter;
                    if (Physics.Linecast(posSeeker, posTarget, 32768)) continue;
                    if ((posTarget - posSeeker).sqrMagnitude < limit) list_target.Add(UnitList[i]);
                }
            }
            return list_target.ToArray();
        }
    }
    /// <summary>
    /// Returns the unit whose centre projects closest to a screen point, among those strictly
    /// within r pixels and in front of the camera; the local unit is never picked.
    /// </summary>
    public csUnitBase FindTargetByScreenPoint(Vector2 pos, float r)
    {
        float rr = r * r;
        float cc = float.MaxValue;
        Camera cam = unitCam.GetCamera();
        csUnitBase n = null;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i] == null || UnitList[i] == myUnit ) continue;
                Vector3 posScreen = cam.WorldToScreenPoint(UnitList[i].posCenter);
                if (posScreen.z < 0) continue;
                float dd = ((Vector2)posScreen - pos).sqrMagnitude;
                if (rr <= dd || cc <= dd) continue;

                cc = dd;
                n = UnitList[i];
            }
            return n;
        }
    }
    /// <summary>
    /// Returns the nearest living, uncloaked enemy in gun range of the muzzle. ss shrinks to each
    /// accepted distance so later units must be closer. When the shooter is under a Threat effect,
    /// its source is taken at once, but only if it is reached while still within the shrinking
    /// range.
    /// </summary>
    public csUnitBase FindTarget(csUnitBase shooter, Vector3 posMuzzle)
    {
        csUnitBase target = null;
        csEffect effect;
        shooter.IsSuffering(csUnitBase.Skill.Threat, out effect);
        float ss = shooter.Gun_Range * shooter.Gun_Range;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
				if(UnitList[i].idTeam == shooter.idTeam
					|| UnitList[i].IsCloaking
					|| !UnitList[i].IsAlive
				 	) continue;
				Vector3 offset = UnitList[i].posCenter - posMuzzle;
                if(  offset.sqrMagnitude > ss ) continue;
                if ( effect != null && UnitList[i].RID == effect.ridFrom )
                {
                    target = UnitList[i];
                    ss = 0;
                    break;
                }
                target = UnitList[i];
                ss = offset.sqrMagnitude;
            }
        }
        return target;
    }

	// NPC Attacking
	public void DoAreaHit(int ridFrom, Vector3 groundZero, float fRange, float dmgW, float dmgH, bool bImpact = false)
	{
		// Damage falls off in rings of fRange: under 1 range full damage, under 2 a quarter of
		// dmgW and half of dmgH, under 3 a ninth and a third, beyond that nothing. With fRange 10,
		// a unit 15 away takes dmgW/4 and dmgH/2.
		lock( UnitList )
		{
			for( int i = 0; i < UnitList.Count; i++ )
			{
				if( UnitList[i].IsAlive)
				{
					// weight is less for higher target 
					Vector3 diff	= groundZero - UnitList[i].posCenter;
					// When ground zero lies above the unit, the height gap counts five times, so
					// units below the blast are reached less easily.
					if( diff.y > 0) diff.y *= 5f;

					float distance	= diff.magnitude/fRange;
					if (distance < 1) UnitList[i].OnDamage( ridFrom, dmgW, dmgH);
					else if (distance < 2) UnitList[i].OnDamage(ridFrom, dmgW / 4, dmgH / 2);
					else if (distance < 3) UnitList[i].OnDamage(ridFrom, dmgW / 9, dmgH / 3);
				}
			}
		}
	}

    public int CountOurUnits(int idTeam, csUnitBase.Type type)
    {
        lock (UnitList)
        {
			int count = 0;
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].idTeam == idTeam && UnitList[i].unitTag == type && UnitList[i].IsAlive) count++;
            }
			return count;
        }
    }
    #region event
    /// <summary>
    /// Server side, for a dead player: the assisting unit, found through FindAssist and only if it
    /// is a different unit on another native team, gets half the dead player's gold, which is then
    /// halved. The killer then gets whatever gold is left. A killer on the same native team gets no
    /// gold and loses 3 times the victim's level in Win, while an enemy killer gets plus the
    /// victim's level as honor. A gadget is dropped for units with a positive RID.
    /// </summary>
    public void OnSomeoneDead(csUnitBase unitDead, int byRID)
    {
        if (bAmIServer && unitDead.player != null)
        {
            int assist  = unitDead.FindAssist(byRID);
            csUnitBase killer   = GetUnit(assist);
            if (assist != unitDead.RID && assist != byRID && killer != null && killer.player != null && killer.idNativeTeam != unitDead.idNativeTeam)
            {
                if (killer.idNativeTeam != unitDead.idNativeTeam)
                {
                    killer.player.Gold += unitDead.player.Gold/2;
                    csNetEventHelper.YouEarn(assist, (unitDead.player.Gold/2), csNetEventHelper.BonusType.Gold, unitDead.RID);
                }
                unitDead.player.Gold /= 2;

                int honorFromServer = ((killer.idNativeTeam == unitDead.idNativeTeam) ? -3 : 1) * (int)unitDead.player.Level();

			    if (honorFromServer < 0) killer.player.Win += honorFromServer;
			    csNetEventHelper.YouEarn(assist, honorFromServer,csNetEventHelper.BonusType.Honor);
            }
            killer = GetUnit(byRID);
            if (byRID != unitDead.RID && killer != null && killer.player != null)
            {
                if (killer.idNativeTeam != unitDead.idNativeTeam)
                {
                    killer.player.Gold += unitDead.player.Gold;
                    csNetEventHelper.YouEarn(byRID, unitDead.player.Gold, csNetEventHelper.BonusType.Gold, unitDead.RID);
                }
                int honorFromServer =((killer.idNativeTeam == unitDead.idNativeTeam) ? -3 : 1) * (int)unitDead.player.Level();
			    if (honorFromServer < 0) killer.player.Win += honorFromServer;
			    csNetEventHelper.YouEarn(byRID, honorFromServer,csNetEventHelper.BonusType.Honor);
            }
            // The dead player keeps no gold once the rewards above are paid.
            unitDead.player.Gold = 0;
            if (unitDead.RID > 0) csNetEventHelper.DropObject(unitDead, csDropObject.Type.Gadget, 1, new Vector3());
		}

        // At most one pair of news messages per 60 seconds, and only while a ruling team is set;
        // the category depends on whether the room id is 1 or 7.
        if (bAmIServer && csGame.Server_idRuleTeam >= 0 && tNewsSent < Time.realtimeSinceStartup - 60)
        {
            tNewsSent = Time.realtimeSinceStartup;
			int category = (csGame.Server_RoomID == 1 || csGame.Server_RoomID == 7) ? (int)csText.Type.NEWS_CAPITAL_ATTACKED : (int)csText.Type.NEWS_AREA_ATTACKED;
			csGame.theGame.SendNews(csGame.Server_idRuleTeam == 0, 0xff0000, category + "/" + csGame.Server_RoomID );
			category = (csGame.Server_RoomID == 1 || csGame.Server_RoomID == 7) ? (int)csText.Type.NEWS_CAPITAL_LOST : (int)csText.Type.NEWS_AREA_CAPTURED;
			csGame.theGame.SendNews(csGame.Server_idRuleTeam == 1, 0x00ff00, category + "/" + csGame.Server_RoomID );
        }
        if (myUnit)
        {
            // Kill messages involving the local unit are cyan and others yellow. When the local
            // unit dies, the camera goes to free rotation and auto navigation is cancelled.
            Color c = (unitDead.RID == myUnit.RID || byRID == myUnit.RID) ? Color.cyan : Color.yellow;
            AddMessage(string.Format(csText.get(csText.Type.ARENA_DESTROY_BY), csText.exp(GetUnitName(byRID), "이", "가"), csText.exp(unitDead.ToString(), "을", "를")), c, 10, false);
            if (unitDead == myUnit)
            {
                unitCam.rotateMode = true;
                myControl.CancelAutoNavigation();
            }
        }
    }
    public void OnSomeoneRevived(csUnitBase unitRevived)
    {
        if( unitRevived == myUnit ) unitCam.rotateMode = false;
    }

    /// <summary>
    /// Marks the score dirty on every peer. The server alone pays the capturers and, if the new
    /// team differs from the ruling team and now holds every refinery, changes the area owner,
    /// broadcasts OwnerChange and sends news.
    /// </summary>
    public void OnSomeFlagCaptured(csFlagArea newFlag)
    {
        bDirtyScore = true;
        if (!bAmIServer) return;
        GivePrize2SeizeTeam(newFlag);
        
        if (newFlag.idTeam == csGame.Server_idRuleTeam) return;

        foreach ( csFlagArea flag in csFlagArea.Refinerys )
        {
            // Any refinery still held by another team ends the check, so ownership changes only on
            // a full sweep.
            if (newFlag.idTeam != flag.idTeam) return;
        }

        csGame.theGame.RequestAreaOwnerChanged(csGame.Server_RoomID, newFlag.idTeam);
        csGame.Server_idRuleTeam = newFlag.idTeam;
		csNetEventHelper.ShootEvent(csNetEventHelper.NetEvent.OwnerChange, newFlag.idTeam, true);
		int category = (csGame.Server_RoomID == 1 || csGame.Server_RoomID == 7) ? (int)csText.Type.NEWS_CAPITAL_LOST : (int)csText.Type.NEWS_AREA_CAPTURED;
		csGame.theGame.SendNews(csGame.Server_idRuleTeam == 1, 0xffa000, category + "/" + csGame.Server_RoomID );
		csGame.theGame.SendNews(csGame.Server_idRuleTeam == 0, 0xff00ff, (int)csText.Type.NEWS_AREA_CAPTURE + "/" + csGame.Server_RoomID );
    }

    /// <summary>
    /// Applies a new ruling team. Negative-RID units switch to it with reset damage meters. On the
    /// server, players native to the ruler gain 100 times the resource level in gold and 10 times
    /// (unit level + 1) in Win and are healed, while the others lose that Win. Every unit's target
    /// is cleared.
    /// </summary>
    public void OnChangeOwnerTeam()
    {
        lock (UnitList)
        {
            foreach (csUnitBase unit in UnitList)
            {
                if (unit.RID < 0)
                {
                    unit.SetTeam(csGame.Server_idRuleTeam);
                    unit.ResetDamageMeter();
                }
                else if( unit.player != null && bAmIServer )
                {
                    if (csGame.Server_idRuleTeam == unit.idNativeTeam)
                    {
                        unit.player.Gold  += 100 * csGame.Server_nResourceLevel;
                        unit.player.Win   += 10 * (csGame.Server_UnitLevel + 1);
                        unit.ResetHealth();
                    }
                    else unit.player.Win -= 10 * (csGame.Server_UnitLevel + 1);
                }
				unit._unitTarget		= null;
            }
        }
        if (myUnit != null)
        {
            string newOwner = string.Format(csText.get((csGame.Server_idRuleTeam == myUnit.idNativeTeam) ? csText.Type.ARENA_INVADE : csText.Type.ARENA_PROTECT), csGame.Server_RoomID);
            AddMessage(newOwner, colorOrange, 10, true);

            if (csGame.Server_idRuleTeam == myUnit.idNativeTeam)
            {
                // The same amounts are shown to the local player: resource level 2 and unit level
                // 1 mean +200 gold and +20 honor, or -20 honor on the losing side.
                OnYouveGot(0, csNetEventHelper.BonusType.Gold, 100 * csGame.Server_nResourceLevel);
                OnYouveGot(0, csNetEventHelper.BonusType.Honor, 10 * (csGame.Server_UnitLevel + 1));
            }
            else OnYouveGot(0, csNetEventHelper.BonusType.Honor, -10 * (csGame.Server_UnitLevel + 1)); 
        }
    }

    Color colorGold    = new Color(1f, 0.85f, 0f);
    Color colorOrange  = new Color(1f, 0.5f, 0f);
	Color colorSkyBlue = new Color(0.125f, 0.625f, 1f); 
    /// <summary>
    /// Records a reward in infoReturn and shows it as a message built from the bonus label for that
    /// type, for example a label followed by "+50", plus the source unit's name when rid is
    /// positive.
    /// </summary>
    public void OnYouveGot(int rid, csNetEventHelper.BonusType type, int nAmount = 1)
    {
        string strAmount = csText.get(csText.Type.OPENWAR_BONUSTYPES).Split('/')[(int)type];
        strAmount += " ";
        if (nAmount > 0) strAmount += "+";
        strAmount += nAmount;

        Color c = colorGold;
        switch (type)
        {
            case csNetEventHelper.BonusType.Gold: infoReturn.Gold   += nAmount; break;
            case csNetEventHelper.BonusType.Honor: c = colorSkyBlue; infoReturn.Exp += nAmount; break;
            case csNetEventHelper.BonusType.Gadget: infoReturn.Gadget += nAmount; c = Color.green; break;
        }
        // Shows a help entry once per arena, on the first reward, for players of level 2 or lower.
        if (nHelped++ == 0 && csGame.my.Level() <= 2)
            csMsgLogDialog.theLog.addHelp((csGame.Server_idRuleTeam == csGame.my.idTeam) ? csText.Type.TRN_SAFEANDSOUND1 : csText.Type.TRN_SAFEANDSOUND2, 0);
        if (rid > 0) strAmount += "(" + GetUnitName(rid) + ")";
        theArena.bDirtyScore = true;
        AddMessage(strAmount, (nAmount >= 0) ? c : Color.red, 10, false);
    }
    int nHelped = 0, _nRed = 0, _nBlue = 0;

    /// <summary>
    /// Counts positive-RID units per team and reports them for this room only when the counts
    /// differ from the last report.
    /// </summary>
    private void UpdateArmyDB()
    {
        int nRed = 0, nBlue = 0;
        foreach (csUnitBase u in UnitList) if (u.RID > 0 ) { if (u.idTeam == 0) nBlue++; if (u.idTeam == 1) nRed++; }
        if (_nRed != nRed || _nBlue != nBlue)
        {
            if (csGame.theGame != null) csGame.theGame.RequestAreaArmyUpdate(csGame.Server_RoomID, nRed, nBlue);
            _nRed = nRed; _nBlue = nBlue;
        }
    }
	#endregion

    float tNewsSent = 0;
    /// <summary>
    /// Demo without a main game object drains the queued network events locally. The master server
    /// only drops gadgets, and a client only runs the local HUD and escape checks.
    /// </summary>
    public void Update()
    {
		fTimeUsed += Time.deltaTime;
        switch (Stage)
        {
            case StageEnum.DemoScene:
                if ( !csGame.theGame ) // No Main, run simulation loop here
                {
                    while (csGame.netEvent.Count > 0) csNetEventHelper.OnEvent((csNetwork.typeSerialized)csGame.netEvent.Dequeue());
                }
                GadgetDrop();
                CheckAreaEscape();
                break;
            case StageEnum.MasterClient_Mode: GadgetDrop(); 	break;
            case StageEnum.LoadWarfare: CheckAreaEscape(); break;
        }
    }
    /// <summary>
    /// Every 60 seconds of fTimeUsed the server drops one gadget at a random spot within AreaSize -
    /// 50 of the area centre, 200 units up, and reports army counts. With AreaSize 400 the spot
    /// lies within 350 of (200, 200).
    /// </summary>
    void GadgetDrop()
    {
        if (fTimeUsed >= 60)
        {
            fTimeUsed = 0;
            GC.Collect();
            if ( bAmIServer ) 
            {
                Vector3 pos = UnityEngine.Random.insideUnitSphere * (AreaSize-50) +  new Vector3(200, 0, 200);
                pos.y = 200;
                csNetEventHelper.DropObject(null, csDropObject.Type.Gadget,1, pos);
                UpdateArmyDB();
            }
        }
    }
    private Vector2 CountUnit()
    {
        Vector2 counter = Vector2.zero;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].IsAlive && UnitList[i].RID > 0)
                {
                    if (UnitList[i].idTeam == 0) counter.x++;
                    if (UnitList[i].idTeam == 1) counter.y++;
                }
            }
        }
        return counter;
    }
    /// <summary>
    /// Counts units with a positive RID, alive or not, for the master server's status label.
    /// </summary>
    int CountUser()
    {
        int counter = 0;
        lock (UnitList)
        {
            for (int i = 0; i < UnitList.Count; i++)
            {
                if (UnitList[i].RID > 0 ) counter++;
            }
        }
        return counter;
    }

    csCountDown escapeCountdown = null;
	csCountDown blockCountdown = null;
	/// <summary>
	/// Outside the square of half-width AreaSize around (200, 200) a 10 second countdown starts
	/// and, if it runs out, the player leaves with UsedStar 100. Once the countdown's tExact is
	/// earlier than now plus 9 seconds, coming back at least 10 units inside the edge cancels it
	/// through ExitEscapeArea.
	/// </summary>
	void BlockEscape() {
		if(
			myUnit.transform.position.x - 200 > AreaSize 
			|| myUnit.transform.position.x - 200 < -AreaSize
         	|| myUnit.transform.position.z - 200 > AreaSize
         	|| myUnit.transform.position.z - 200 < -AreaSize 
        ) 
		{
			if(blockCountdown == null) 
            {
                blockCountdown = csCountDown.Create(csText.get(csText.Type.OPENWAR_AREALIMIT), 10, () =>
				{
					infoReturn.Reset();
                    infoReturn.UsedStar = 100;
					if (csGame.net != null) csGame.net.EnterRoom(0);
					DeletePlayer(myUnit, false);
				});
			}
		} 
        else if (blockCountdown)
        {
			if( blockCountdown.tExact < DateTime.UtcNow.AddSeconds(9)) {
				if(myUnit.transform.position.x - 200 < (AreaSize - 10)
				&& myUnit.transform.position.x - 200 > (-AreaSize + 10)
				&& myUnit.transform.position.z - 200 < (AreaSize - 10) 
				&& myUnit.transform.position.z - 200 > (-AreaSize + 10) )
				{
					ExitEscapeArea();
				}
			}
		}
	}

    bool bImTargetted = false;
    /// <summary>
    /// Per-frame client HUD: refreshes the score when dirty, plays the aim warning when a rear
    /// threat first appears (at most once per second), rebuilds the party panel each second,
    /// rotates the info line, and either starts the exit countdown on death or checks the area
    /// edge.
    /// </summary>
    private void CheckAreaEscape()
    {
        if (myUnit == null) return;
		if(bDirtyScore){
			bDirtyScore = false;
			UpdateScore();
		}

		bool imTarget = AmITargetedBehind( myUnit );
		if( !bImTargetted &&  tAimWarnCool <= Time.time && imTarget ) {
			tAimWarnCool = Time.time+1;
			PlayOneShot( sndAimed);
		}
		bImTargetted = imTarget;

		if( tPartyRefresh < Time.time )
		{
			tPartyRefresh = Time.time + 1;
			RefreshParty();
		}

		// Shows each of the four info lines for 2 seconds in turn: at time 5.3 the index is
		// (int)(2.65) % 4, which is 2.
		txtTimer.UpdateText(mainInfos[(Math.Abs((int)(Time.time / 2))) % 4], 0, 0);
		if( !myUnit.IsAlive ) {
            // A dead player's gold is cleared locally.
            myUnit.player.Gold		= 0;
		    EnterEscapeAreaOrDead();
        } else BlockEscape();
	}
	float tAimWarnCool	= 0;
	float tPartyRefresh	= 0;

    int idxInformation = 1;
    /// <summary>
    /// Sorts the whole unit list by squared distance from the local unit and fills info slots 1 to
    /// 4 with the nearest other players on the local team, clearing the slots left over.
    /// </summary>
    private void RefreshParty()
    {
        int nIndex = 1;
        lock (UnitList)
        {
            UnitList.Sort( (csUnitBase u1, csUnitBase u2) => { 
                return (int)((u1.navCenter - myUnit.navCenter).sqrMagnitude - (u2.navCenter - myUnit.navCenter).sqrMagnitude); 
            });
            for (int i = 0; i < UnitList.Count && nIndex < 5; i++)
            {
				if(UnitList[i].player != null && UnitList[i].idNativeTeam == idMyTeam && UnitList[i].RID != myUnit.RID) infoDisplay[nIndex++].SetUnit(UnitList[i]);
            }
        }
        for (; nIndex < 5; nIndex++) infoDisplay[nIndex].SetUnit(null);
    }
    /// <summary>
    /// Starts one 10 second exit countdown. When it ends, a surviving unit records damage taken as
    /// UsedStar and sends SafeReturn, while a dead one records 100; the damage is reported and the
    /// unit removed.
    /// </summary>
    public void EnterEscapeAreaOrDead()
	{
        if (escapeCountdown == null) {
			PlayOneShot( sndScore );
			escapeCountdown = csCountDown.Create(csText.get(csText.Type.OPENWAR_ESCAPESTART), 10, () =>
			{   // 편하게 죽을 수도, 안전 복귀할 수 있다
				if(myUnit.IsAlive){
					// UsedStar is 100 minus remaining HP plus armor as a percentage of full,
					// capped at 99: 50 HP and 30 armor out of 100 and 100 gives 100 - 40 = 60.
					infoReturn.UsedStar = (int)Mathf.Clamp(100 - (((myUnit.health_point + myUnit.armor_durability) * 100)/(myUnit.org_AP + myUnit.org_HP)), 0, 99);
					csNetEventHelper.ShootEvent( csNetEventHelper.NetEvent.SafeReturn, myUnit.RID, false);
				} else {
					infoReturn.UsedStar = 100;
				}
				if (csGame.theGame) csGame.theGame.RequestAreaUpdateDamage(myUnit.RID, (int)myUnit.unitTag, infoReturn.UsedStar, 0);
				DeletePlayer(myUnit, myUnit.IsAlive);
			});
		}
    }
	/// <summary>
	/// Immediate version of the exit countdown's survivor path, with no delay and no death check.
	/// </summary>
	public void DoSafeReturn()
	{
		infoReturn.UsedStar = (int)Mathf.Clamp(100 - (((myUnit.health_point + myUnit.armor_durability) * 100)/(myUnit.org_AP + myUnit.org_HP)), 0, 99);
		csNetEventHelper.ShootEvent( csNetEventHelper.NetEvent.SafeReturn, myUnit.RID, false);
		csGame.theGame.RequestAreaUpdateDamage(myUnit.RID, (int)myUnit.unitTag, infoReturn.UsedStar, 0);
		DeletePlayer(myUnit, myUnit.IsAlive);
	}
	public void ExitEscapeArea()
	{
	    if ( escapeCountdown != null )
	    {
	        Destroy(escapeCountdown.gameObject);
	        escapeCountdown = null;
	    }
		if ( blockCountdown != null )
		{
			Destroy(blockCountdown.gameObject);
			blockCountdown = null;
		}
        AddMessage(csText.get(csText.Type.OPENWAR_ESCAPECANCEL), Color.red, 5, true);
	}

    /// <summary>
    /// Removes the unit's marker and list entry and clears myUnit when it matches. The server
    /// destroys the object and forces a garbage collection, while a client lets the unit run its
    /// own Delete with the safe-return flag.
    /// </summary>
    public void DeletePlayer(csUnitBase deleting, bool bSafeReturn)
    {
        lock( UnitList )
        {
		    if( deleting.marker ) {
				Destroy(deleting.marker.gameObject);
			}
            UnitList.Remove(deleting);
            if (deleting == myUnit) myUnit = null;
            if (bAmIServer)
            {
                Destroy(deleting.gameObject);
                System.GC.Collect();
            }
            else
            {
			    deleting.Delete(bSafeReturn);
            }
            bDirtyScore = true;
        }	
    }





    /// <summary>
    /// Button 998 captures and shares a GameResult.png screenshot. Button 999 leaves the arena: it
    /// disables this component, clears syncRoot so IsReady turns false, drops team-play callbacks,
    /// enters room 0 and returns to the previous level.
    /// </summary>
    public override bool OnClick(int idButton, object param)
    {
        switch (idButton)
        {
            case 998: /*GameResult.png*/
                csGame.theGame.ShareScreenShot();
                Application.CaptureScreenshot("GameResult.png");
                csGameHelper.ShareImage(Application.persistentDataPath + "/GameResult.png");
                break;
            case 999:
                this.enabled = false;
                this.syncRoot = null;
                csGame.net.SetTeamPlayCallBacks(null, null);
                csGame.net.EnterRoom(0);
                csGame.theGame.ShowWait(true);
                csGame.returnLevel(true);
                break;
        }
        return true;
    }
    /// <summary>
    /// The master server only shows room and user counts and toggles the minimap with 'A'. While a
    /// popup is open, alerts still count down but are not drawn.
    /// </summary>
    void OnGUI()
    {
        csMobileHelper.SetGUIMatrix();
        GUI.skin = HUDSkin;
        this.useGUILayout = false;
        if (csGame.bMasterServerMode)
        {
            Rect roomInformation = new Rect(50, 0, 200, 50);
            GUI.Label(roomInformation, "Room:" + csGame.Server_RoomID + ", User:" + CountUser() + "\nMiniMap Activate - Press 'A'");
            if (Input.GetKeyDown(KeyCode.A)) tMiniMap.gameObject.SetActive(!tMiniMap.gameObject.activeSelf);
            return;
        }

        if (csDialog.Popup.Count > 0) { DrawGUIMessage(false); return; }
        for (int i = 0; i < exits.Length; i++)
            DrawName(exits[i].transform.position, string.Empty, exits[i].idTeam, 3);
        DrawCombatGUI();
        DrawGUIMessage(true);
    }
    readonly float LineHeight = 18;
    /// <summary>
    /// Each alert takes one line per '\n' plus one. The scroll eases toward the total height.
    /// Expired alerts subtract their height from the scroll so the rest do not jump, and more than
    /// six visible lines shorten the oldest alert to at most 1 second.
    /// </summary>
    void DrawGUIMessage(bool bDraw)
    {
        Rect rcAlert = new Rect();
        float yStart = 0;
		float yScrollTarget = 0;
        int pos = -1;
        do
        {
            // Alert Message Part
            for (int i = 0; i < AlertList.Count; i++)
            {
                Alert alert = AlertList[i];
                do
                {
                    yScrollTarget += LineHeight;
                    pos = alert.strMessage.IndexOf('\n', pos + 1);
                } while (pos >= 0);
            }

            // yStart serves as the SmoothDamp velocity here and is reset straight after, before it
            // is reused as the running line offset.
            yScrollAlert = Mathf.SmoothDamp(yScrollAlert, yScrollTarget, ref yStart, 0.1f);
            yStart = 0;
            foreach (Alert alert in AlertList.ToArray())
            {
                alert.tDuration -= Time.deltaTime;
                if (alert.tDuration <= 0)
                {
                    pos = -1;
                    do
                    {
                        yScrollAlert -= LineHeight;
                        pos = alert.strMessage.IndexOf('\n', pos + 1);
                    } while (pos >= 0);
                    AlertList.Remove(alert);
                    continue;
                }
                else
                {
                    if (bDraw)
                    {
                        // Color.Lerp clamps t to 1, so an alert keeps its full colour until its
                        // last second and then fades to transparent.
                        GUI.color = Color.Lerp(new Color(0, 0, 0, 0), alert.color, alert.tDuration);
                        rcAlert.Set(5, csMobileHelper.DefaultScreenHeight * 0.55f - yScrollAlert + yStart, 5, 5);
                        GUI.Label(rcAlert, alert.strMessage, GUI.skin.customStyles[5]);
                    }
                    pos = -1;
                    do
                    {
                        yStart += LineHeight;
                        pos = alert.strMessage.IndexOf('\n', pos + 1);
                    } while (pos >= 0);
                }
            }
            if (yStart > LineHeight * 6)
            { // too many lines
                AlertList[0].tDuration = Mathf.Min(1, AlertList[0].tDuration);
            }
        } while (false);
    }
    /// <summary>
    /// True when the target lies outside the narrow cone in front of the local unit, where the dot
    /// product with the forward vector is 0.85 or more.
    /// </summary>
    bool IsBehind(csUnitBase target)
    {
        return target != null && Vector3.Dot(myUnit.forward, target.posCenter - myUnit.posCenter) < 0.85f;
    }
    /// <summary>
    /// Shows the current and the newly picked target with overlays and draws up to four of the
    /// local unit's effect icons in a row at the top left.
    /// </summary>
    void DrawCombatGUI()
    {
        if (myUnit == null) return;
        infoTarget.SetUnit(myUnit.unitTarget);
        if (myUnit.unitTarget != null)
        {
            DrawUnit2(myUnit.unitTarget);
        }
        if (myControl.unitNewTarget != null && myControl.unitNewTarget != myUnit.unitTarget) { DrawUnit2(myControl.unitNewTarget); }

        if ((myUnit != null) && (myUnit.effects != null))
        {
            GUI.color = Color.white;
            Rect rcSkill = new Rect(65, 2, 32, 32);
            for (int i = 0; i < 4 && i < myUnit.effects.Count; i++ ) {
                GUI.DrawTexture( rcSkill , (Texture)csControl.texSkills[(int)myUnit.effects[i].type], ScaleMode.ScaleToFit);
                rcSkill.x += 32;
            }
        }
	}

    /// <summary>
    /// Draws a unit's name, a distance or lock ring, armor and health bars, and its effect icons at
    /// its screen position. Units behind the camera and enemy units that are cloaking are skipped.
    /// </summary>
    void DrawUnit2(csUnitBase unit)
    {
        Camera cam = unitCam.GetCamera();
        Vector3 pos = cam.WorldToScreenPoint(unit.posCenter);
        if (pos.z < 0 || (unit.IsCloaking && unit.idTeam != idMyTeam)) return;
        // Screen coordinates start at the bottom and GUI coordinates at the top, so y is flipped
        // before mapping through the inverse GUI matrix.
        pos.y = cam.pixelHeight - pos.y;
        pos = GUI.matrix.inverse.MultiplyPoint(pos);

        float dist = (myUnit.posCenter - unit.posCenter).magnitude;
        GUI.color = unit.IsAlive ? ((unit.idTeam == idMyTeam) ? Color.green : Color.red) : Color.grey;
        Rect rc = new Rect();
        // The overlay shrinks with distance but stays between 24 and 48 pixels; at distance 100
        // the scale is about 42.
        float scale = Mathf.Clamp(4196 / dist, 24, 48);
        // When the selected target can be hit, a pulsing orange ring replaces the distance label,
        // its size swinging down to 70% of scale.
        if (unit == myUnit.unitTarget && myUnit.CanHit(unit.posCenter))
        { 
            GUI.color = colorOrange;
            float scaleInOut = scale * (1-Math.Abs(Mathf.Sin(Time.time * 6f)) * 0.3f);
            rc.Set(pos.x - scale, pos.y - scale - 8, 2 * scale, 1);
            GUI.Label(rc, unit.ToString());
            rc.Set(pos.x - scaleInOut, pos.y - scaleInOut, scaleInOut * 2, scaleInOut * 2);
			GUI.Label(rc, string.Empty, GUI.skin.customStyles[2]);
        }
        else
        {
            rc.Set(pos.x - scale, pos.y - scale - 8, 2 * scale, 1);
            GUI.Label(rc, unit.ToString());
            rc.Set(pos.x - scale, pos.y - scale, scale * 2, scale * 2);
            GUI.Label(rc, ((int)dist).ToString(), GUI.skin.customStyles[2]);
        }

        GUI.color = Color.yellow;
        // Bar widths are the fraction of armor and health left, times the overlay width.
        float ap = unit.armor_durability / unit.org_AP;
        rc.Set(pos.x - scale, pos.y + scale + 1, ap * (2 * scale), 4f);
        GUI.Label(rc, string.Empty, GUI.skin.customStyles[1]);

        GUI.color = Color.white;
        float hp = unit.health_point / unit.org_HP;
        rc.Set(pos.x - scale, pos.y + scale + 5, hp * (2 * scale), 6f);
		GUI.Label(rc, string.Empty, GUI.skin.customStyles[0]);

		DrawEffect(pos.x + scale, pos.y - scale, unit);
    }
	/// <summary>
	/// Draws a team-coloured label at a world position when a local unit exists.
	/// </summary>
	void DrawName(Vector3 pos, string name, int idTeam, int styleIndex = 3){
		if (myUnit == null)
            return;

		var cam = unitCam.GetCamera();
        Vector3 p = cam.WorldToScreenPoint(pos);
        if (p.z < 0)
            return;

        Color guiColor = idTeam == idMyTeam ? Color.green : Color.red;
        // Alpha is |1 - 2x / width|, so the label fades out toward the screen centre: it is 0 at
        // mid-screen and 1 at either edge.
        guiColor.a = Mathf.Abs(1 - 2f*p.x / cam.pixelWidth);
        GUI.color = guiColor;

        p.y = cam.pixelHeight - p.y;
        p = GUI.matrix.inverse.MultiplyPoint(p);

        float dist = (myUnit.posCenter - pos).magnitude;
        float scale = Mathf.Clamp(4196 / dist, 12, 48);

		Rect rc = new Rect();
		rc.Set(p.x - scale * 0.9f, p.y - scale, scale * 2, scale * 2);
		GUI.Label(rc, name, GUI.skin.customStyles[styleIndex]);
	}
	/// <summary>
	/// Lays out the unit's effect icons two per row, starting at (x, y).
	/// </summary>
	void DrawEffect(float x, float y, csUnitBase u, float fSize=16)
	{
		int col = 0;
		Rect rcFxIcon = new Rect(x, y, fSize, fSize);
        lock( u.effects ) {
		    for (int i = 0; i < u.effects.Count; i++)
		    {
				GUI.DrawTexture(rcFxIcon, (Texture)csControl.texSkills[(int)u.effects[i].type]);
				rcFxIcon.x += fSize;
		        col++;
		        if (col == 2) {
					col = 0;
					rcFxIcon.x = x;
		            rcFxIcon.y += fSize;
                }
		    }
        }
	}
	public void AddNuclearWarning()
	{
		if(csGame.bMasterServerMode) return;
		AddMessage(csText.get(csText.Type.ARENA_NUKE), Color.magenta, 10, false);
		if(csMobileHelper.bEffect) PlayOneShot( sndNuclear );
	}
	public void AddWarning(WarnType warn, bool bSound)
	{
		if(csGame.bMasterServerMode) return;
		// Picks the warning text by offsetting MAPPING_WARN1 by the enum value, so WarnType's
		// order must match the order of the text entries.
		AddMessage(csText.get(csText.Type.MAPPING_WARN1 + (int)warn), Color.red, 10, false);
		if(bSound) PlayOneShot( sndMinion);
	}
    /// <summary>
    /// bClear empties the alert list first, so only the new message remains on screen.
    /// </summary>
    public void AddMessage(string strMsg, Color color, float tDuration = 10, bool bClear = false)
    {
        if(csGame.bMasterServerMode) return;

        if (bClear) AlertList.Clear();
        AlertList.Add(new Alert(strMsg, tDuration, color));
    }
    public enum MarkerType  { Nuclear, Mine, MedKit, NavGoal, }
    public enum WarnType    { MinionApproaching, HomeIsUnderAttack, TurretisUnderAttack , HomeDestroyed }
}
