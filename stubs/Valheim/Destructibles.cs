// Stand-in for what Valheim damages and destroys: hits and damage types, characters and their status effects,
// pieces (WearNTear, Piece), trees, logs, stumps and their drops, fireplaces and stations, projectiles, area hits
// and effect lists. Health lives in the ZDO; at 0 each falls apart as the game's does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public interface IDestructible
{
    void Damage(HitData hit);
}

[Flags]
public enum DestructibleType
{
    None = 0,
    Default = 1,
    Tree = 2,
    Character = 4,
}

public class HitData
{
    public DamageTypes m_damage;
    public short m_toolTier;
    public Vector3 m_point;
    public Vector3 m_dir;

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    [Serializable]
    public struct DamageTypes
    {
        public float m_blunt, m_slash, m_pierce, m_fire, m_lightning, m_poison;

        public float GetTotalDamage() => m_blunt + m_slash + m_pierce + m_fire + m_lightning + m_poison;
    }
}

public class SEMan
{
    // status effect name hash -> the time it (re)started
    private readonly Dictionary<int, float> m_effects = new Dictionary<int, float>();

    /// <summary>
    /// Effects here never expire and stay until RemoveStatusEffect, whereas in the game a status
    /// effect runs out after its duration.
    /// </summary>
    public void AddStatusEffect(int nameHash, bool resetTime = false)
    {
        if (resetTime || !m_effects.ContainsKey(nameHash))
        {
            m_effects[nameHash] = Time.time;
        }
    }

    public void RemoveStatusEffect(int nameHash) => m_effects.Remove(nameHash);

    public bool HaveStatusEffect(int nameHash) => m_effects.ContainsKey(nameHash);
}

public class Character : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public SEMan m_seman;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan();
    }

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    public void RPC_Damage(long sender, HitData hit)
    {
        // The raw total damage is subtracted with no armour, resistances or damage modifiers,
        // which the game applies before health drops.
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (hit.m_damage.m_fire > 0f)
        {
            m_seman.AddStatusEffect("Burning".GetStableHashCode());
        }

        if (health <= 0f)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
    }
}

public class Piece : MonoBehaviour
{
    public bool m_notOnWood;
    public Requirement[] m_resources = new Requirement[0];

    public void DropResources()
    {
        foreach (Requirement requirement in m_resources.Where(r => r.m_recover))
        {
            for (int i = 0; i < requirement.m_amount; i++)
            {
                DropTable.Drop(requirement.m_resItem.gameObject, transform.position);
            }
        }
    }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}

public class WearNTear : MonoBehaviour, IDestructible
{
    public enum MaterialType
    {
        Wood,
        Stone,
        Iron,
        HardWood,
        Marble,
    }

    public MaterialType m_materialType;
    public float m_health = 100f;
    [NonSerialized] public float m_healthPercentage = 1f;
    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public Piece m_piece;
    [NonSerialized] public List<Collider> m_supportColliders = new List<Collider>();

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        UpdateVisual(false);
    }

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    /// <summary>
    /// The total damage goes in unchanged, with no reduction by material or damage type as in the
    /// game.
    /// </summary>
    public void RPC_Damage(long sender, HitData hit) => ApplyDamage(hit.GetTotalDamage());

    public bool ApplyDamage(float damage)
    {
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health);
        if (health <= 0f)
        {
            return false;
        }

        m_nview.GetZDO().Set(ZDOVars.s_health, health - damage);
        UpdateVisual(false);
        if (health - damage <= 0f)
        {
            m_piece.DropResources();
            ZNetScene.instance.Destroy(gameObject);
        }

        return true;
    }

    public void RPC_Repair(long sender)
    {
        m_nview.GetZDO().Set(ZDOVars.s_health, m_health);
        UpdateVisual(false);
    }

    // no worn or broken models here: the visual state is the health fraction
    public void UpdateVisual(bool asNew)
    {
        if (!m_nview.IsValid())
        {
            return;
        }

        m_healthPercentage = asNew ? 1f : Mathf.Clamp01(m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) / m_health);
    }

    /// <summary>
    /// Only gathers the colliders of other pieces that touch this piece's bounds grown by 0.2 in
    /// size; no support value is computed and nothing collapses for lack of support, unlike in the
    /// game.
    /// </summary>
    public void UpdateSupport()
    {
        Bounds mine = ColliderBounds(this);
        mine.Expand(0.2f);
        m_supportColliders.Clear();
        m_supportColliders.AddRange(OtherPieceColliders().Where(c => mine.Intersects(c.bounds)));
    }

    // a piece above this one, overlapping it in x and z
    public bool HaveRoof()
    {
        Bounds mine = ColliderBounds(this);
        return OtherPieceColliders().Select(c => c.bounds).Any(b => b.center.y > mine.max.y &&
            b.min.x < mine.max.x && b.max.x > mine.min.x && b.min.z < mine.max.z && b.max.z > mine.min.z);
    }

    private static Bounds ColliderBounds(Component piece)
    {
        Collider[] colliders = piece.GetComponentsInChildren<Collider>();
        Bounds bounds = colliders[0].bounds;
        foreach (Collider collider in colliders)
        {
            bounds.Encapsulate(collider.bounds);
        }

        return bounds;
    }

    private IEnumerable<Collider> OtherPieceColliders()
    {
        return ZNetScene.instance.m_instances.Values
            .Where(view => view != m_nview && view.GetComponent<WearNTear>() != null)
            .SelectMany(view => view.GetComponentsInChildren<Collider>());
    }
}

public class TreeBase : MonoBehaviour, IDestructible
{
    public float m_health = 100f;
    public int m_minToolTier;
    public GameObject m_logPrefab;
    public GameObject m_stubPrefab;
    public Transform m_logSpawnPoint;
    public EffectList m_destroyedEffect = new EffectList();
    [NonSerialized] public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    public void RPC_Damage(long sender, HitData hit)
    {
        if (hit.m_toolTier < m_minToolTier)
        {
            return;
        }

        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            m_destroyedEffect.Create(transform.position, transform.rotation, transform);
            SpawnLog();
            ZNetScene.instance.Destroy(gameObject);
        }
    }

    public void SpawnLog()
    {
        GameObject log = Object.Instantiate(m_logPrefab, m_logSpawnPoint.position, m_logSpawnPoint.rotation);
        log.transform.localScale = transform.localScale;
        Object.Instantiate(m_stubPrefab, transform.position, transform.rotation);
    }
}

public class TreeLog : MonoBehaviour, IDestructible
{
    public float m_health = 60f;
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_subLogPrefab;
    public Transform[] m_subLogPoints = new Transform[0];
    [NonSerialized] public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    public void RPC_Damage(long sender, HitData hit)
    {
        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            Destroy();
        }
    }

    public void Destroy()
    {
        ZNetScene.instance.Destroy(base.gameObject);
        foreach (GameObject item in m_dropWhenDestroyed.GetDropList())
        {
            DropTable.Drop(item, transform.position);
        }

        if (m_subLogPrefab != null)
        {
            foreach (Transform point in m_subLogPoints)
            {
                Object.Instantiate(m_subLogPrefab, point.position, point.rotation);
            }
        }
    }
}

public class Destructible : MonoBehaviour, IDestructible
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public int m_minToolTier;
    [NonSerialized] public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void Damage(HitData hit) => RPC_Damage(0L, hit);

    public void RPC_Damage(long sender, HitData hit)
    {
        if (hit.m_toolTier < m_minToolTier)
        {
            return;
        }

        float health = m_nview.GetZDO().GetFloat(ZDOVars.s_health, m_health) - hit.GetTotalDamage();
        m_nview.GetZDO().Set(ZDOVars.s_health, health);
        if (health <= 0f)
        {
            Destroy(hit.m_point, hit.m_dir);
        }
    }

    public void Destroy(Vector3 hitPoint, Vector3 hitDir)
    {
        DropOnDestroyed drops = GetComponent<DropOnDestroyed>();
        if (drops != null)
        {
            drops.OnDestroyed();
        }

        ZNetScene.instance.Destroy(gameObject);
    }
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();

    public void OnDestroyed()
    {
        foreach (GameObject item in m_dropWhenDestroyed.GetDropList())
        {
            DropTable.Drop(item, transform.position);
        }
    }
}

[Serializable]
public class DropTable
{
    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;

    // m_dropMin..m_dropMax picks, each a stack of one weighted entry
    public List<GameObject> GetDropList()
    {
        var items = new List<GameObject>();
        if (m_drops.Count == 0 || Random.value > m_dropChance)
        {
            return items;
        }

        float totalWeight = m_drops.Sum(d => d.m_weight);
        for (int picks = Random.Range(m_dropMin, m_dropMax + 1); picks > 0; picks--)
        {
            float roll = Random.Range(0f, totalWeight);
            DropData drop = m_drops.Last();
            foreach (DropData candidate in m_drops)
            {
                if (roll < candidate.m_weight)
                {
                    drop = candidate;
                    break;
                }

                roll -= candidate.m_weight;
            }

            items.AddRange(Enumerable.Repeat(drop.m_item, Random.Range(drop.m_stackMin, drop.m_stackMax + 1)));
        }

        return items;
    }

    // stand-in helper: an item prefab placed in the world near a point
    public static GameObject Drop(GameObject item, Vector3 near)
    {
        Vector3 offset = new Vector3(Random.Range(-0.5f, 0.5f), 0.5f, Random.Range(-0.5f, 0.5f));
        return Object.Instantiate(item, near + offset, Quaternion.identity);
    }

    [Serializable]
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }
}

public class Fireplace : MonoBehaviour
{
    public float m_startFuel = 1f;
    [NonSerialized] public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, -1f) < 0f)
        {
            m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
        }
    }

    /// <summary>
    /// Fuel is set once in Awake and never burns down here, so a fireplace given fuel stays lit,
    /// whereas in the game fuel is used up over time.
    /// </summary>
    public bool IsBurning() => m_nview.IsValid() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) > 0f;
}

public class CookingStation : MonoBehaviour
{
    public bool m_requireFire = true;
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public GameObject m_haveFireObject;
}

public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public GameObject m_spawnOnHit;
    [NonSerialized] public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        GameObject hitObject = collider != null ? collider.gameObject : null;
        IDestructible destructible = hitObject != null ? hitObject.GetComponentInParent<IDestructible>() : null;
        Vector3 spawnPoint = hitPoint + normal * 0.1f;
        Quaternion spawnRotation = Quaternion.identity;
        HitData hitData = new HitData();
        hitData.m_damage = m_damage;
        hitData.m_point = hitPoint;
        hitData.m_dir = transform.forward;
        if (destructible != null && !water)
        {
            destructible.Damage(hitData);
        }

        if (m_spawnOnHit != null)
        {
            Object.Instantiate(m_spawnOnHit, spawnPoint, spawnRotation);
        }

        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public int m_toolTier;
    public float m_ttl = 4f;
    public float m_radius = 4f;
    public float m_hitInterval;
    public bool m_hitSame;
    public bool m_hitOwner;
    public bool m_hitFriendly = true;
    public bool m_hitEnemy = true;
    public float m_damageSelf;
    private float m_awakeTime;
    private float m_nextHit;
    private bool m_hasHit;

    private void Awake()
    {
        m_awakeTime = Time.time;
    }

    private void Update()
    {
        if (m_ttl > 0f && Time.time - m_awakeTime >= m_ttl)
        {
            ZNetView view = GetComponentInParent<ZNetView>();
            if (view != null)
            {
                ZNetScene.instance.Destroy(view.gameObject);
            }
            else
            {
                Object.Destroy(transform.root.gameObject);
            }

            return;
        }

        if (m_hasHit && (m_hitInterval <= 0f || Time.time < m_nextHit))
        {
            return;
        }

        m_hasHit = true;
        m_nextHit = Time.time + m_hitInterval;
        float radius = m_radius * transform.lossyScale.x;
        // Targets are chosen by the distance from this object to each network object's origin, not
        // by colliders overlapping the sphere as in the game; m_hitSame, m_hitOwner,
        // m_hitFriendly, m_hitEnemy and m_damageSelf are never read.
        foreach (ZNetView view in ZNetScene.instance.m_instances.Values.ToList())
        {
            IDestructible target = view.IsValid() ? view.GetComponent<IDestructible>() : null;
            if (target != null && Vector3.Distance(view.transform.position, transform.position) <= radius)
            {
                target.Damage(new HitData { m_damage = m_damage, m_toolTier = (short)m_toolTier, m_point = view.transform.position });
            }
        }
    }
}

[Serializable]
public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>
    /// baseParent is ignored, so every created effect stays unparented, whereas the game attaches
    /// effects marked for it to the given parent.
    /// </summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        var created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs.Where(e => e.m_enabled && (e.m_variant < 0 || e.m_variant == variant)))
        {
            GameObject go = Object.Instantiate(effect.m_prefab, basePos, baseRot);
            go.transform.localScale *= scale;
            created.Add(go);
        }

        return created.ToArray();
    }

    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
    }
}
