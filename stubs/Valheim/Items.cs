// Stand-in for Valheim's items as plain data: ItemDrop with its ItemData and SharedData, Attack, and Recipe.
using System;
using UnityEngine;

/// <summary>
/// Items held as plain fields: an ItemDrop owns an ItemData, whose SharedData carries name, damage,
/// armour, an Attack and effect lists, and a Recipe ties an ItemDrop to a CraftingStation and its
/// resource requirements. No method acts on these values here, unlike the game's ItemDrop and
/// Attack, which run pickup and attack logic.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    public bool m_autoPickup = true;

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public int m_toolTier;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public float m_maxDurability = 100f;
            public bool m_useDurability;
            public bool m_teleportable = true;
            public float m_equipDuration = 1f;
            public float m_movementModifier;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public bool m_dodgeable;
            public bool m_blockable;
            public float m_blockPower = 10f;
            public float m_deflectionForce;
            public float m_deflectionForcePerLevel;
            public float m_timedBlockBonus = 1.5f;
            public float m_armor = 10f;
            public float m_armorPerLevel = 1f;
            public Attack m_attack = new Attack();
            public EffectList m_hitEffect = new EffectList();
            public EffectList m_blockEffect = new EffectList();
            public EffectList m_startEffect = new EffectList();
        }
    }
}

[Serializable]
public class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
    }

    public enum HitPointType
    {
        Closest,
        Average,
        First,
    }

    public AttackType m_attackType;
    public string m_attackAnimation = "";
    public int m_attackRandomAnimations;
    public int m_attackChainLevels;
    public bool m_loopingAttack;
    public bool m_consumeItem;
    public bool m_hitTerrain = true;
    public bool m_isHomeItem;
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public float m_speedFactor = 0.2f;
    public float m_speedFactorRotation = 0.2f;
    public float m_attackStartNoise = 10f;
    public float m_attackHitNoise = 30f;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_recoilPushback;
    public int m_selfDamage;
    public string m_attackOriginJoint = "";
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackOffset;
    public float m_reloadTime = 2f;
    public float m_attackAngle = 90f;
    public float m_attackRayWidth;
    public HitPointType m_hitPointtype;
    public bool m_multiHit = true;
    public float m_lastChainDamageMultiplier = 2f;
    public float m_raiseSkillAmount = 1f;
    public DestructibleType m_skillHitType = DestructibleType.Character;
    public GameObject m_attackProjectile;
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}
