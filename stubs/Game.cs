// Stand-in for the game's own classes: the members the plugin patches or reads, and the ones the
// start and the tests set up. The patched methods spawn their effects where the game does, so the
// plugin's hooks run around a real spawn; they are never inlined, so a patch reaches every caller.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>
    /// Spawns every entry with no position, rotation or parent; the game's Create takes those as
    /// arguments and skips entries that are disabled.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject[] Create()
    {
        GameObject[] spawned = new GameObject[m_effectPrefabs.Length];
        for (int i = 0; i < spawned.Length; i++)
        {
            spawned[i] = Object.Instantiate(m_effectPrefabs[i].m_prefab);
        }
        return spawned;
    }

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class HitData
{
    public bool m_crit;
    public bool m_backstab;

    public enum DamageModifier { Normal }
}

public class Character : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_critHitEffects = new EffectList();
    public EffectList m_backstabHitEffects = new EffectList();

    public virtual bool IsPlayer()
    {
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (hit.m_crit)
        {
            m_critHitEffects.Create();
        }
        if (hit.m_backstab)
        {
            m_backstabHitEffects.Create();
        }
        ApplyDamage(hit, true, true, HitData.DamageModifier.Normal);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod)
    {
        if (triggerEffects)
        {
            m_hitEffects.Create();
        }
    }
}

public class Player : Character
{
    public override bool IsPlayer()
    {
        return true;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public EffectList m_hitEffect = new EffectList();
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
        }
    }
}

public class Attack
{
    public EffectList m_hitEffect = new EffectList();
    public ItemDrop.ItemData m_weapon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoMeleeAttack()
    {
        SpawnHitEffects();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoAreaAttack()
    {
        SpawnHitEffects();
    }

    private void SpawnHitEffects()
    {
        m_hitEffect.Create();
        m_weapon?.m_shared.m_hitEffect.Create();
    }
}

public class Projectile : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();

    // A landing in water makes a splash, not a hit burst.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (!water)
        {
            m_hitEffects.Create();
        }
    }
}

public class Aoe : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Collider collider, Vector3 hitPoint)
    {
        m_hitEffects.Create();
    }
}

public class StatusEffect
{
    public Character m_character;
    public EffectList m_startEffects = new EffectList();
    public float m_tickInterval = 1f;
    private float m_tickTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TriggerStartEffects()
    {
        m_startEffects.Create();
    }

    public virtual void UpdateStatusEffect(float dt)
    {
    }

    // Spawns the tick effect once each m_tickInterval seconds of updates.
    protected void Tick(float dt, EffectList tickEffect)
    {
        m_tickTimer += dt;
        if (m_tickTimer >= m_tickInterval)
        {
            m_tickTimer -= m_tickInterval;
            tickEffect.Create();
        }
    }
}

public class SE_Stats : StatusEffect
{
    public EffectList m_tickEffect = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        Tick(dt, m_tickEffect);
    }
}

public class SE_Burning : StatusEffect
{
    public EffectList m_tickEffect = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        Tick(dt, m_tickEffect);
    }
}

public class SE_Poison : StatusEffect
{
    public EffectList m_tickEffect = new EffectList();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        Tick(dt, m_tickEffect);
    }
}

public class ZDO
{
    public int m_prefab;

    public int GetPrefab()
    {
        return m_prefab;
    }
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    // Instantiates the registered prefab whose name hashes to the object's prefab.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = m_prefabs.Find(p => p != null && p.name.GetStableHashCode() == zdo.GetPrefab());
        return prefab == null ? null : Object.Instantiate(prefab);
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
}

// Null on the main menu and in single player; IsServer tells a server from a client.
public class ZNet
{
    public static ZNet instance;
    public bool m_isServer;

    public bool IsServer()
    {
        return m_isServer;
    }
}

public static class StringExtensionMethods
{
    // FNV-1a over the name's characters: the same on every run and machine, unlike GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}
