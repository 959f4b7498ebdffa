/*
 * Capturable area whose owner and stored resource are decided by the sync sender and mirrored to
 * clients through SyncWrite and SyncRead. Resource refills linearly to maxResource, and a full
 * area reverts to neutral. While a live unit stays in the trigger and at least one unit of
 * resource is stored, that unit's team builds a seize timer. Reaching time2Change hands the area
 * to that team, notifies the arena and runs OnCapture, which empties the resource and applies a
 * repair effect around the area.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class csFlagArea : csSyncBase {

    public AudioClip sndCapture;
    
    public int idTeam = -1;
    public int idTryTeam = -1;
    public float fRange = 1.0f;
    public float nAccumulated = 0;
    public float time2Change = 10;
    public float time4Service = 1800; // 30 min
    /// <summary>
    /// Seize progress in seconds for each team, indexed by team id, so idTryTeam must be 0 or 1
    /// when used as an index.
    /// </summary>
    float[] tSeize = new float[2];

    [HideInInspector]
    public Transform trRange;
    public Transform[] leftTime;
    public Transform[] gauge;
    ParticleSystem ring;
    csSimpleRotate rotateRing;
    

    Color[] clrPossession = new Color[]{
        Color.white,
        new Color(0.00f, 0.235f, 0.66f),
        new Color(0.66f, 0.00f, 0.00f)
    };
    LineRenderer line;
    
    [HideInInspector]
    public float maxResource;
    public override void Awake()
    {
        base.Awake();
        ring = trRange.GetComponent<ParticleSystem>();
        rotateRing = trRange.GetComponent<csSimpleRotate>();
        line = GetComponent<LineRenderer>();

        // Grows with the square of the server resource level: level 3 gives 9 * 10 = 90, while
        // levels 0 and 1 both give 10.
        maxResource = Mathf.Max(1, csGame.Server_nResourceLevel * csGame.Server_nResourceLevel) * 10;

        // sync
        constSyncDuration = 10;
    }

    public static List<csFlagArea> Refinerys = new List<csFlagArea>();

    public override void Start()
    {
        base.Start();
        Refinerys.Add(this);

        if (csArena.bAmIServer)
        {
            idTeam = -1;
            nAccumulated = maxResource;
        }
        isClient = !csArena.bAmIServer;
        EnableSync(this);
    }

    public override void SyncWrite(ref BinaryWriter bw)
    {
        // Field order must match the reads in SyncRead: team as int, then resource as a half
        // float.
        bw.Write(idTeam);
        bw.Write(csNetwork.Float2Half(nAccumulated));
    }

    public override void SyncRead(ref csNetwork.typeSerialized sync)
    {
        int idTeam = sync.GetInt();
        nAccumulated = sync.GetHalf();

        // When the owner changes while a seize is showing on this client, OnCapture runs locally,
        // so the client plays the sound and clears its timers too.
        if (idTeam != this.idTeam)
        {
            this.idTeam = idTeam;
            UpdateLine();

            csArena.theArena.bDirtyScore = true;
            if (idTryTeam >= 0) OnCapture();
        }
    }
	void Update() {
        // With maxResource 90 and time4Service 1800, the area gains 0.05 per second and refills
        // from empty in 1800 seconds.
        nAccumulated = Mathf.Min(maxResource, nAccumulated + (Time.deltaTime * maxResource / time4Service));
        if (isSyncSender && nAccumulated == maxResource && idTeam != -1)
        {
            idTeam = -1;
            ExpireSync();
            csArena.theArena.bDirtyScore = true;
        }

        // OnTriggerStay sets idTryTeam on each physics step, and enter and exit clear it, so
        // progress only builds while a live unit stays inside.
        if (nAccumulated >= 1 && idTryTeam >= 0)
        {
            tSeize[idTryTeam] = Mathf.Min(time2Change, tSeize[idTryTeam] + Time.deltaTime);
			trRange.gameObject.SetActive(true);
            UpdateRing();
        }
        else
        {
            float total = 0;
            for (int i = 0; i < tSeize.Length; i++)
            {
                // Both timers drain at twice real time, so 4 seconds of progress is gone in 2.
                // Once both reach zero, the attempt is dropped and the ring is hidden.
                total += tSeize[i] = Mathf.Max(0, tSeize[i] - 2 * Time.deltaTime);

            }
            if (total == 0)
            {
                idTryTeam = -1;
                trRange.gameObject.SetActive(false);
            }
        }

        // This is also reached when the trying team already owns the area: ownership stays the
        // same, but the arena is still notified and OnCapture still empties the resource.
        if (isSyncSender && Mathf.Max(tSeize[0], tSeize[1]) >= time2Change)
        {
            if (idTeam != idTryTeam)
            {
                idTeam = idTryTeam;
                UpdateLine();
                idTryTeam = -1;
            }
            csArena.theArena.OnSomeFlagCaptured(this);
            OnCapture();
            ExpireSync();
        }
        UpdateGrid();
	}

    void OnCapture()
    {
        csSimpleSpotSound.Create(transform.position, sndCapture, 10);

        for (int i = 0; i < tSeize.Length; i++)
            tSeize[i] = 0;
        nAccumulated = 0;
		trRange.gameObject.SetActive(false);
        csArena.theArena.DoAreaEffect(transform.position, new csEffect(csUnitBase.Skill.AreaDotRepair, this.RID, 15.0f, csGame.Server_nResourceLevel + 1), idTeam, fRange, true, true);
    }

    void UpdateGrid()
    {
        if (csGame.bMasterServerMode) return;

        float fLeftTime = Mathf.Clamp(Mathf.Max(tSeize[0], tSeize[1]) / time2Change, 0, 1);
        float fGauge = Mathf.Clamp(nAccumulated / maxResource, 0, 1);
        for (int i = 0; i < 2; i++)
        {
            leftTime[i].renderer.material.SetFloat("_Ratio", fLeftTime);
            gauge[i].renderer.material.SetFloat("_Ratio", fGauge);
        }
    }

    void UpdateLine()
    {
        if (csGame.bMasterServerMode) return;
        line.SetColors(clrPossession[idTeam + 1], clrPossession[idTeam + 1]);
    }

    void UpdateRing()
    {
        if (csGame.bMasterServerMode) return;
        if (audio && csMobileHelper.bEffect && !audio.isPlaying) audio.Play();
        trRange.localScale = Vector3.one * fRange;

        // The ring takes the trying team's color. It spins +1 while team 0 leads and -1 otherwise,
        // at a speed that follows the leading timer's progress.
        ring.startColor = clrPossession[idTryTeam + 1];
        int v = tSeize[0] > tSeize[1] ? 1 : -1;
        float fSpeed = Mathf.Max(tSeize[0], tSeize[1]) / time2Change;
        rotateRing.vRotate.z = Mathf.Lerp(rotateRing.vRotate.z, v * 120 * fSpeed, Time.deltaTime);
        if (audio && csMobileHelper.bEffect) audio.pitch = 1 + Mathf.Abs(fSpeed) * 0.5f;
    }
    void OnTriggerEnter(Collider c)
    {
        idTryTeam = -1;
    }

    void OnTriggerExit(Collider c)
    {
        idTryTeam = -1;
    }

    void OnTriggerStay(Collider c)
    {
        csUnitBase unit = c.attachedRigidbody ? c.attachedRigidbody.GetComponent<csUnitBase>() : null;
        if (unit != null && unit.IsAlive) idTryTeam = unit.idTeam;
    }
}
