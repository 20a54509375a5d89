// Stand-in for the game's prefabs: blank placeholders (no art) with the children and components the code looks up
// by name, and the small world that burns: a beech with its log, half log and stump, wooden and stone walls, a greyling.
// A renderer's or collider's bounds are the unit cube under its transform, so each "model" child is scaled to its size.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Prefabs
{
    private static readonly Material s_material = new Material(Shader.Find("Standard")) { name = "placeholder" };
    private static Material s_flameMaterial;

    // the prefabs ZNetScene holds, plus a location (for ZoneSystem) and a dungeon room (for DungeonDB)
    public static List<GameObject> Create(out GameObject location, out GameObject room)
    {
        var gradient = new Texture2D(32, 32);
        gradient.SetPixels(Enumerable.Range(0, 32 * 32).Select(i => new Color(1f, i / 32 / 31f, 0.1f, 1f - i / 32 / 31f)).ToArray());
        gradient.Apply();
        s_flameMaterial = new Material(Shader.Find("Particles/Standard Unlit")) { name = "flames", mainTexture = gradient };
        GameObject.s_creatingPrefabs = true;
        var prefabs = new List<GameObject>();
        GameObject Add(string name)
        {
            var prefab = new GameObject(name);
            prefabs.Add(prefab);
            return prefab;
        }

        GameObject Get(string name) => prefabs.First(p => p.name == name);

        foreach (string name in new[] { "Coal", "Wood", "Flametal", "Iron", "YggdrasilWood", "Tar", "Bilebag", "LeatherScraps",
                     "skeleton_sword_hildir", "BombBile", "TrophySurtling", "ArrowFire" })
        {
            GameObject item = Net(Add(name));
            item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            Model(item, Vector3.one * 0.3f, 0.15f, "model", false);
        }

        GameObject wood = Get("Wood");
        GameObject bomb = Model(Child(Get("BombBile"), "attach"), Vector3.one * 0.3f, 0f, "bomb", false);
        Child(bomb, "ooz");
        Particle(Child(Get("TrophySurtling"), "attach"), "fx_Torch_Carried");
        ItemDrop.ItemData.SharedData arrow = Get("ArrowFire").GetComponent<ItemDrop>().m_itemData.m_shared;
        arrow.m_damages.m_fire = 22f;
        arrow.m_damages.m_pierce = 22f;
        Get("skeleton_sword_hildir").GetComponent<ItemDrop>().m_itemData.m_shared.m_damages.m_slash = 50f;

        GameObject pit = MakePiece(Add("fire_pit"), WearNTear.MaterialType.Stone, 200f, wood, 1, new Vector3(1.5f, 0.5f, 1.5f));
        pit.GetComponent<Piece>().m_notOnWood = true;
        pit.AddComponent<Fireplace>();
        GameObject high = Child(pit, "_enabled_high");
        Child(high, "Point light").AddComponent<Light>();
        Child(high, "SmokeSpawner");
        Child(high, "SFX");
        Child(high, "FireWarmth");
        Aoe burn = Child(high, "FireBurn").AddComponent<Aoe>();
        burn.m_ttl = 0f;
        burn.m_radius = 0.5f;
        Model(high, new Vector3(2f, 2f, 0.01f), 0f, "Quad (1)", false);
        GameObject pitParticles = Child(high, "Particles");
        foreach (string name in new[] { "smoke (1)", "sparcs (1)", "flare", "low_flames", "flames", "flames (1)" })
        {
            Particle(pitParticles, name);
        }

        GameObject explosion = Net(Add("bilebomb_explosion"));
        Aoe bile = explosion.AddComponent<Aoe>();
        bile.m_radius = 4f;
        bile.m_damage.m_poison = 20f;
        bile.m_ttl = 4f;
        bile.m_hitInterval = 1f;
        Child(explosion, "Point light").AddComponent<Light>();
        GameObject explosionParticles = Child(explosion, "particles");
        foreach (string name in new[] { "wetsplsh", "splash_overtime", "ooz (1)", "flakes", "flame ring", "low_flames", "flames (2)" })
        {
            Particle(explosionParticles, name);
        }

        GameObject bileProjectile = Net(Add("bilebomb_projectile"));
        bileProjectile.AddComponent<Projectile>().m_spawnOnHit = explosion;
        Model(bileProjectile, Vector3.one * 0.3f, 0f, "bomb", false);
        Child(bileProjectile, "ooz");
        GameObject arrowProjectile = Net(Add("bow_projectile_fire"));
        Projectile fireArrow = arrowProjectile.AddComponent<Projectile>();
        fireArrow.m_damage.m_fire = 22f;
        fireArrow.m_damage.m_pierce = 22f;
        Model(arrowProjectile, new Vector3(0.05f, 0.05f, 1f), 0f, "model", false);
        arrow.m_attack.m_attackProjectile = arrowProjectile;
        Aoe lightning = Child(Net(Add("lightningAOE")), "AOE_ROD").AddComponent<Aoe>();
        lightning.m_damage.m_lightning = 60f;
        lightning.m_radius = 5f;
        lightning.m_ttl = 1f;

        Add("Fenring_attack_flames_aoe");
        var blueCoal = new Material(s_material) { name = "coal_blue" };
        blueCoal.SetColor("_EmissionColor", new Color(0.2f, 0.5f, 1f));
        Model(Child(Add("MountainKit_brazier_blue"), "_enabled"), Vector3.one * 0.5f, 0f, "Coal (1)", false)
            .GetComponent<MeshRenderer>().sharedMaterial = blueCoal;
        Particle(Add("vfx_Wet"), "vfx_BloodHit 1");
        GameObject bathtub = Add("vfx_watersplash_bathtub");
        Particle(bathtub, "RightSplash");
        Particle(bathtub, "drops (1)");
        // These prefabs are bare objects with no components here, unlike the game's prefabs of the
        // same names, which carry their own effect and sound components.
        foreach (string name in new[] { "Thor", "odin", "sfx_sword_hit", "vfx_torch_hit", "fx_hit_camshake", "sfx_metal_blocked", "vfx_blocked", "fx_blocked_camshake" })
        {
            Add(name);
        }

        GameObject cut = Add("vfx_beech_cut");
        Model(cut, Vector3.one, 0.5f, "model", false);
        Add("blackforge").AddComponent<CraftingStation>().m_name = "$piece_blackforge";
        Add("piece_workbench").AddComponent<CraftingStation>().m_name = "$piece_workbench";

        GameObject half = Net(Add("beech_log_half"));
        TreeLog halfLog = half.AddComponent<TreeLog>();
        halfLog.m_health = 60f;
        halfLog.m_dropWhenDestroyed.m_drops.Add(Drop(wood, 1));
        half.AddComponent<Rigidbody>();
        Model(half, new Vector3(0.8f, 0.8f, 4f));

        GameObject log = Net(Add("beech_log"));
        TreeLog treeLog = log.AddComponent<TreeLog>();
        treeLog.m_health = 100f;
        treeLog.m_subLogPrefab = half;
        treeLog.m_subLogPoints = new[] { Child(log, "subLogPoint", new Vector3(0f, 0f, -2f)).transform, Child(log, "subLogPoint (1)", new Vector3(0f, 0f, 2f)).transform };
        treeLog.m_dropWhenDestroyed.m_drops.Add(Drop(wood, 2));
        log.AddComponent<Rigidbody>();
        Model(log, new Vector3(0.8f, 0.8f, 8f));

        GameObject stub = Net(Add("Beech_Stub"));
        Destructible stump = stub.AddComponent<Destructible>();
        stump.m_destructibleType = DestructibleType.Tree;
        stump.m_health = 50f;
        stub.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(Drop(wood, 1));
        Model(stub, new Vector3(1.5f, 1f, 1.5f), 0.5f);

        GameObject beech = Net(Add("Beech1"));
        TreeBase tree = beech.AddComponent<TreeBase>();
        tree.m_health = 400f;
        tree.m_logPrefab = log;
        tree.m_stubPrefab = stub;
        tree.m_logSpawnPoint = Child(beech, "logSpawnPoint", new Vector3(0f, 5f, 0f)).transform;
        tree.m_destroyedEffect.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = cut } };
        Model(beech, new Vector3(4f, 10f, 4f), 5f);

        MakePiece(Add("woodwall"), WearNTear.MaterialType.Wood, 400f, wood, 2, new Vector3(2f, 2f, 0.2f));
        MakePiece(Add("stone_wall_1x1"), WearNTear.MaterialType.Stone, 400f, wood, 1, new Vector3(2f, 2f, 0.2f));
        Net(Add("Greyling")).AddComponent<Character>().m_health = 100f;
        Model(Get("Greyling"), new Vector3(0.6f, 1f, 0.6f), 0.5f);

        // a location and a room hold copies of the prefabs, named as the prefabs
        GameObject Group(string name, params (string, Vector3)[] parts)
        {
            var group = new GameObject(name);
            foreach ((string part, Vector3 at) in parts)
            {
                GameObject copy = Object.Instantiate(Get(part), group.transform);
                copy.name = part;
                copy.transform.localPosition = at;
            }

            return group;
        }

        location = Group("WoodHouse1", ("woodwall", Vector3.zero), ("Beech1", new Vector3(5f, 0f, 0f)), ("stone_wall_1x1", new Vector3(-3f, 0f, 0f)));
        room = Group("dungeon_room", ("woodwall", Vector3.zero), ("stone_wall_1x1", new Vector3(3f, 0f, 0f)));
        GameObject.s_creatingPrefabs = false;
        return prefabs;
    }

    // a blank box of this size: a renderer and, when solid, a collider
    public static GameObject Model(GameObject parent, Vector3 size, float y = 0f, string name = "model", bool solid = true)
    {
        GameObject model = Child(parent, name, new Vector3(0f, y, 0f));
        model.transform.localScale = size;
        model.AddComponent<MeshRenderer>().sharedMaterial = s_material;
        if (solid)
        {
            model.AddComponent<Collider>();
        }

        return model;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    private static GameObject Net(GameObject go)
    {
        go.AddComponent<ZNetView>();
        return go;
    }

    private static void Particle(GameObject parent, string name)
    {
        GameObject particle = Child(parent, name);
        particle.AddComponent<ParticleSystem>();
        particle.AddComponent<ParticleSystemRenderer>().sharedMaterial = s_flameMaterial;
    }

    private static GameObject MakePiece(GameObject go, WearNTear.MaterialType material, float health, GameObject resource, int amount, Vector3 size)
    {
        Net(go).AddComponent<Piece>().m_resources = new[] { new Piece.Requirement { m_resItem = resource.GetComponent<ItemDrop>(), m_amount = amount } };
        WearNTear wnt = go.AddComponent<WearNTear>();
        wnt.m_materialType = material;
        wnt.m_health = health;
        Model(go, size, size.y / 2f);
        return go;
    }

    private static DropTable.DropData Drop(GameObject item, int stack)
    {
        return new DropTable.DropData { m_item = item, m_stackMin = stack, m_stackMax = stack, m_weight = 1f };
    }
}
