/*
 * Tracks short-lived pickups and traps (mines, med kits, gadgets) so every peer in a match sees
 * the same set. Drops are keyed by idKey in the static drops table; Create and RemoteCreate
 * register a drop, and OnDestroy or IsUsed removes it. SyncWrite writes each drop's state in
 * exactly the order RemoteCreate reads it back, so late joiners rebuild identical drops. Every
 * access to the table is done under lock(drops).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class csDropObject : csMobileHelper {
    public enum Type : int
    {
        Mine = 0,
        MediKit,
        Gadget
    }
    public Type type;

    [HideInInspector]
    protected float tBorn;
    public const int ALIVE_TIME = 600; // 10 minutes

    public int idFrom;  // built RID
    public int idTeam;
    public int idKey; // drop id
    protected GameObject goMarker;
    protected int nSkillLevel = 1;

    /// <summary>
    /// Maps idKey to its live drop; a key is present only until the drop is claimed or destroyed.
    /// </summary>
    public static Dictionary<int, csDropObject> drops = new Dictionary<int, csDropObject>();
    public static csDropObject Create(Type type, int idFrom, int idTeam, int nLevel, Vector3 pos, int idKey, float tAlive = ALIVE_TIME)
    {
        UnityEngine.Object pfPrefab = null;
        switch (type) {
            case Type.MediKit:  pfPrefab = csUnitBase.pfMedKit;     break;
            case Type.Mine:     pfPrefab = csUnitBase.pfMine;       break;
            case Type.Gadget:   pfPrefab = csUnitBase.pfGadget;      break;
            default:            return null;
        }
        lock (drops) {
            // A duplicate key returns the existing drop unchanged, so a repeated create message
            // spawns nothing new.
            if (drops.ContainsKey(idKey)) return drops[idKey];

            GameObject go = (GameObject)Instantiate(pfPrefab, pos, Quaternion.identity);
            csDropObject drop = go.GetComponent<csDropObject>();
            drop.SetInfo(idFrom, idTeam, nLevel);

            Destroy(go, tAlive);
            // Example: tAlive 300 at Time.time 1000 gives tBorn 700; at time 1100, SyncWrite
            // computes 600 - 400 = 200 seconds left, which matches the Destroy timer.
            drop.tBorn = Time.time + tAlive - ALIVE_TIME;
            drop.idKey = idKey;
            drops.Add(idKey, drop);
            return drop;
        }
    }

    public static void DoAction(int idKey, int ridTrigger)
    {
        lock (drops) {
            if (drops.ContainsKey(idKey)) {
                // Unknown or already claimed keys are ignored, so a late DropAction message does
                // nothing.
                drops[idKey].DoAction(ridTrigger);
            }
        }
    }

    public static void RemoteCreate(ref csNetwork.typeSerialized sync)
    {
        // The buffer holds consecutive records; the first four fields are read here and the rest
        // by the overload.
        while (!sync.eof())
        {
            int key = sync.GetInt();
            int team = sync.GetInt();
            int rid = sync.GetInt();
            float time = sync.GetFloat();
            RemoteCreate(key, team, rid, ref sync, time);
        }
    }

    public static void RemoteCreate(int idKey, int idTeam, int idFrom, ref csNetwork.typeSerialized sync, float tAlive = ALIVE_TIME)
    {
        Type type = (Type)sync.GetByte();
        int nLevel = sync.GetByte();
        Vector3 pos = sync.GetVector3();
        // On a duplicate key, this resets the existing drop's tBorn from the received tAlive.
        Create(type, idFrom, idTeam, nLevel, pos, idKey, tAlive).tBorn = Time.time - ALIVE_TIME + tAlive;
    }

    public void SyncWrite(ref BinaryWriter bw)
    {
        float tAlive = ALIVE_TIME - (Time.time - tBorn);
        // Drops with under a second left are not sent, so receivers never create one that is about
        // to expire.
        if (tAlive < 1) return;

        bw.Write(idKey);
        bw.Write(idTeam);
        bw.Write(idFrom);
        bw.Write(tAlive);
        bw.Write((byte)type);
        // The skill level is cast to a byte and travels as a single byte.
        bw.Write((byte)nSkillLevel);

        csNetEventHelper.WriteVector3(ref bw, transform.position);
    }

    /// <summary>
    /// Claims the drop: the first caller removes the key and gets false (not yet used); every later
    /// caller gets true and must stop.
    /// </summary>
    protected bool IsUsed()
    {
        lock (drops) {
            if (drops.ContainsKey(idKey)) {
                drops.Remove(idKey);
                return false;
            }
            return true;
        }
    }

    public void SetInfo(int idFrom, int idTeam, int nSkillLevel)
    {
        this.idFrom = idFrom;
        this.nSkillLevel = nSkillLevel;
        this.idTeam = idTeam;
    }

    public virtual void OnDestroy()
    {
        // Removing the key here means that after destruction a drop can neither be claimed nor
        // found by DoAction.
        lock (drops) {
            if (drops.ContainsKey(idKey)) {
                drops.Remove(idKey);
            }
        }
        if (goMarker) {
            Destroy(goMarker);
        }
    }
    public virtual void DoAction(int idTarget)
    {
        Destroy(this.gameObject);
    }
}
