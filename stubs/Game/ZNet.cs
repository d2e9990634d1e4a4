// Stand-in for the game's network objects (ZNetView, ZDO, ZDOID, ZNetScene) and its string and
// prefab-name helpers: plain working replacement, not the game. No networking: a ZDO is a local
// bag of values by hashed key, and ZNetScene maps ZDO ids to the live objects that carry them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>Same number for the same text in every run (32-bit FNV-1a).</summary>
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in text ?? "")
                hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class Utils
{
    /// <summary>The object's name without the "(Clone)" an instantiated copy gets.</summary>
    public static string GetPrefabName(GameObject go) => go == null ? "" : GetPrefabName(go.name);

    public static string GetPrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
    }
}

public struct ZDOID : System.IEquatable<ZDOID>
{
    public static readonly ZDOID None = default;
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }

    public bool IsNone() => UserID == 0 && ID == 0;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>A saved object's values. Keys are hashed names; string keys are hashed the same way.</summary>
public class ZDO
{
    private static uint s_nextID;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public ZDOID m_uid;
    public int m_prefab;
    private long m_owner;

    public ZDO() : this(new ZDOID(ZNetView.s_sessionID, ++s_nextID)) { }
    public ZDO(ZDOID uid) { m_uid = uid; }

    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => m_owner == ZNetView.s_sessionID;

    public void Set(int hash, int value) => m_values[hash] = value;
    public void Set(int hash, float value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(int hash, bool value) => m_values[hash] = value;
    public void Set(int hash, string value) => m_values[hash] = value;
    public void Set(int hash, Vector3 value) => m_values[hash] = value;
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(string name, Vector3 value) => Set(name.GetStableHashCode(), value);

    private T Get<T>(int hash, T fallback) => m_values.TryGetValue(hash, out object value) && value is T typed ? typed : fallback;

    public int GetInt(int hash, int fallback = 0) => Get(hash, fallback);
    public float GetFloat(int hash, float fallback = 0f) => Get(hash, fallback);
    public long GetLong(int hash, long fallback = 0L) => Get(hash, fallback);
    public bool GetBool(int hash, bool fallback = false) => Get(hash, fallback);
    public string GetString(int hash, string fallback = "") => Get(hash, fallback);
    public Vector3 GetVec3(int hash, Vector3 fallback) => Get(hash, fallback);
    public int GetInt(string name, int fallback = 0) => GetInt(name.GetStableHashCode(), fallback);
    public float GetFloat(string name, float fallback = 0f) => GetFloat(name.GetStableHashCode(), fallback);
    public long GetLong(string name, long fallback = 0L) => GetLong(name.GetStableHashCode(), fallback);
    public bool GetBool(string name, bool fallback = false) => GetBool(name.GetStableHashCode(), fallback);
    public string GetString(string name, string fallback = "") => GetString(name.GetStableHashCode(), fallback);
    public Vector3 GetVec3(string name, Vector3 fallback) => GetVec3(name.GetStableHashCode(), fallback);
}

/// <summary>
/// Gives its object a ZDO when it wakes: a fresh one, or m_initZDO when the host set it (to bring a
/// saved object back). With m_forceDisableInit set (prefabs, ghosts) it stays without one.
/// </summary>
public class ZNetView : MonoBehaviour
{
    /// <summary>
    /// Fixed at 1 here, so every ZDO this stub creates or wakes is owned by the local session
    /// unless the host changes this value; the game takes its session id from its network layer
    /// instead.
    /// </summary>
    public static long s_sessionID = 1;
    public static bool m_forceDisableInit;
    public static ZDO m_initZDO;

    private ZDO m_zdo;

    public void Awake()
    {
        if (m_forceDisableInit)
        {
            m_zdo = null;
            return;
        }

        m_zdo = m_initZDO ?? new ZDO { m_prefab = Utils.GetPrefabName(gameObject).GetStableHashCode() };
        m_initZDO = null;
        m_zdo.SetOwner(s_sessionID);
        ZNetScene.Register(this);
    }

    public void OnDestroy() => ZNetScene.Unregister(this);

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void ClaimOwnership()
    {
        if (m_zdo != null)
            m_zdo.SetOwner(s_sessionID);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    private static readonly Dictionary<ZDOID, ZNetView> s_live = new Dictionary<ZDOID, ZNetView>();

    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    internal static void Register(ZNetView view) => s_live[view.GetZDO().m_uid] = view;

    internal static void Unregister(ZNetView view)
    {
        ZDO zdo = view.GetZDO();
        if (zdo != null && s_live.TryGetValue(zdo.m_uid, out ZNetView live) && ReferenceEquals(live, view))
            s_live.Remove(zdo.m_uid);
    }

    public void AddPrefab(GameObject prefab)
    {
        if (!m_prefabs.Contains(prefab))
            m_prefabs.Add(prefab);
        m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash)
    {
        if (m_namedPrefabs.TryGetValue(hash, out GameObject found) && found != null)
            return found;
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null && prefab.name.GetStableHashCode() == hash)
                return m_namedPrefabs[hash] = prefab;
        }
        return null;
    }

    public GameObject FindInstance(ZDOID id) =>
        s_live.TryGetValue(id, out ZNetView view) && view != null ? view.gameObject : null;

    public GameObject FindInstance(ZDO zdo) => zdo == null ? null : FindInstance(zdo.m_uid);

    /// <summary>Makes the object a saved ZDO stands for again (as when its area loads).</summary>
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.m_prefab);
        if (prefab == null)
            return null;
        ZNetView.m_initZDO = zdo;
        try
        {
            return Object.Instantiate(prefab);
        }
        finally
        {
            ZNetView.m_initZDO = null;
        }
    }
}
