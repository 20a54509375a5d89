/*
 * Simulates fire on building pieces that have a WearNTear. Each piece keeps a float under
 * "bid_fireresist" in its networked ZDO; fire damage counts it down from the MaxFireHealth
 * setting, and the piece is burning once it reaches zero. On the ZDO owner, Update ticks every
 * 15–45 seconds: it burns the piece down toward the StopBurning health fraction and passes fire to
 * and from the pieces in its support colliders and from fireplaces. Every client also thins the
 * fire effects to hold the target framerate. Harmony patches show the fire child, extinguish on
 * repair and turn salvage from burning pieces into coal.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Random = UnityEngine.Random;

namespace FireSpreads;

internal class FireWearNTear : MonoBehaviour
{
  /// <summary>
  /// The "bid_fire" child found in Awake; the UpdateVisual patch turns it on while the piece burns
  /// and off otherwise.
  /// </summary>
  public Transform _fireTransform;

  /// <summary>
  /// Fixed time of the last damage/spread tick; the seconds since it scale every damage amount
  /// applied in the next tick.
  /// </summary>
  public float _lastTime;

  /// <summary>
  /// Zero until the first tick, so the first owner Update after Awake ticks at once, with an
  /// elapsed time close to zero.
  /// </summary>
  public float _nextUpdate;

  public float _nextQualityCheck;

  private WearNTear _wt;

  /// <summary>
  /// Set only when the piece has m_notOnWood, so only such pieces can light their neighbours
  /// through the fireplace branch of Update.
  /// </summary>
  private Fireplace _fp;
  /// <summary>
  /// True for fire-using stations (see IsCookingStation); the fireplace branch of Update never
  /// lights such a piece.
  /// </summary>
  public bool _needsFire;

  private Transform m_PointLight;
  private Transform m_SmokeSpawner;
  private Transform m_Smoke;
  private Transform m_Sparks;
  private Transform m_Flare;
  private Transform m_SFX;

  /// <summary>
  /// Effect level from 0 (every effect on) to 5 (all off); IncreaseQuality and DecreaseQuality keep
  /// it in that range.
  /// </summary>
  private int m_quality;

  public void Awake()
  {
    _fireTransform = transform.Find("bid_fire");
    _lastTime = Time.fixedTime;
    _wt = GetComponentInParent<WearNTear>();
    Piece piece = GetComponentInParent<Piece>();
    if (piece != null && piece.m_notOnWood)
    {
      _fp = GetComponentInParent<Fireplace>();
    }
    
    m_PointLight = _fireTransform.Find("Point light");
    m_SmokeSpawner = _fireTransform.Find("SmokeSpawner");
    m_SFX = _fireTransform.Find("SFX");
    Transform particles = _fireTransform.Find("Particles");
    m_Smoke = particles.Find("smoke (1)");
    m_Sparks = particles.Find("sparcs (1)");
    m_Flare = particles.Find("flare");

    // Awake never calls SetQuality, so the effects keep their prefab state until a framerate check
    // first moves m_quality.
    _needsFire = IsCookingStation(_wt);
  }

  /// <summary>
  /// Lowering the number brings effects back. At 0 the value is clamped and SetQuality is skipped,
  /// so nothing changes.
  /// </summary>
  private void IncreaseQuality()
  {
    m_quality--;
    if (m_quality >= 0)
    {
      SetQuality();
      return;
    }
    m_quality = 0;

  }

  /// <summary>
  /// Raising the number turns effects off. Past 5 it is clamped and SetQuality is skipped.
  /// </summary>
  private void DecreaseQuality()
  {
    m_quality++;
    if (m_quality <= 5)
    {
      SetQuality();
      return;
    }
    m_quality = 5;
    
  }

  /// <summary>
  /// Five children are switched off first, and each case then sets all six, SFX included. For
  /// example, level 3 keeps only sparks and flare, while level 0 and any unmatched value take the
  /// default branch and enable everything.
  /// </summary>
  public void SetQuality()
  {
    m_PointLight.gameObject.SetActive(false);
    m_SmokeSpawner.gameObject.SetActive(false);
    m_Smoke.gameObject.SetActive(false);
    m_Sparks.gameObject.SetActive(false);
    m_Flare.gameObject.SetActive(false);
    switch (m_quality)
    {
      case 1:
        m_PointLight.gameObject.SetActive(false);
        m_SmokeSpawner.gameObject.SetActive(true);
        m_Smoke.gameObject.SetActive(true);
        m_Sparks.gameObject.SetActive(true);
        m_Flare.gameObject.SetActive(true);
        m_SFX.gameObject.SetActive(true);
        break;
      case 2:
        m_PointLight.gameObject.SetActive(false);
        m_SmokeSpawner.gameObject.SetActive(false);
        m_Smoke.gameObject.SetActive(true);
        m_Sparks.gameObject.SetActive(true);
        m_Flare.gameObject.SetActive(true);
        m_SFX.gameObject.SetActive(false);
        break;
      case 3:
        m_PointLight.gameObject.SetActive(false);
        m_SmokeSpawner.gameObject.SetActive(false);
        m_Smoke.gameObject.SetActive(false);
        m_Sparks.gameObject.SetActive(true);
        m_Flare.gameObject.SetActive(true);
        m_SFX.gameObject.SetActive(false);
        break;
      case 4:
        m_PointLight.gameObject.SetActive(false);
        m_SmokeSpawner.gameObject.SetActive(false);
        m_Smoke.gameObject.SetActive(false);
        m_Sparks.gameObject.SetActive(false);
        m_Flare.gameObject.SetActive(true);
        m_SFX.gameObject.SetActive(false);
        break;
      case 5:
        m_PointLight.gameObject.SetActive(false);
        m_SmokeSpawner.gameObject.SetActive(false);
        m_Smoke.gameObject.SetActive(false);
        m_Sparks.gameObject.SetActive(false);
        m_Flare.gameObject.SetActive(false);
        m_SFX.gameObject.SetActive(false);
        break;
      default:
        m_PointLight.gameObject.SetActive(true);
        m_SmokeSpawner.gameObject.SetActive(true);
        m_Smoke.gameObject.SetActive(true);
        m_Sparks.gameObject.SetActive(true);
        m_Flare.gameObject.SetActive(true);
        m_SFX.gameObject.SetActive(true);
        break;
    }
  }



  /// <summary>
  /// Weather scaling, e.g. 40 damage with ReducedWetFactor 0.5 becomes 20 while the environment is
  /// wet or its name contains "Snow".
  /// </summary>
  private static float ApplyEnvironmentModifier(float damage)
  {
    EnvSetup currentEnvironment = EnvMan.instance.GetCurrentEnvironment();
    if (currentEnvironment.m_isWet || currentEnvironment.m_name.Contains("Snow"))
    {
      damage *= FireSpreads.ReducedWetFactorConfig.Value;
    }

    return damage;
  }

  /// <summary>
  /// Clamps damage so health lands on the StopBurning floor, not below it. E.g. m_health 1000,
  /// stored health 300, damage 150, StopBurning 0.2: (300-150)/1000 = 0.15 ≤ 0.2, so damage becomes
  /// 300-200 = 100. The weather factor is applied after the clamp.
  /// </summary>
  private static void ApplyDamage(WearNTear wt, float damage)
  {
    if (wt == null || !wt.m_nview.IsValid())
    {
      return;
    }

    float health = wt.m_nview.GetZDO().GetFloat(ZDOVars.s_health, wt.m_health);
    float healthPercentage = (health - damage) / wt.m_health;
    if (healthPercentage <= FireSpreads.StopBurningConfig.Value)
    {
      float burnoutTo = wt.m_health * FireSpreads.StopBurningConfig.Value;
      damage = health - burnoutTo;
    }

    wt.ApplyDamage(ApplyEnvironmentModifier(damage));
  }

  private void Update()
  {
    float fixedTime = Time.fixedTime;
    if (_wt == null)
    {
      return;
    }

    if (!_wt.m_nview.IsValid())
    {
      return;
    }

    // This runs before the owner check, so every client adapts its own effects. The ±5 band stops
    // it flickering: with a target of 60, above 65 adds detail, below 55 removes it, and 55–65
    // leaves it alone.
    if (fixedTime >= _nextQualityCheck)
    {
      if (FireSpreads.m_lastFramerate > FireSpreads.TargetFPSConfig.Value + 5)
      {
        IncreaseQuality();
      }

      if (FireSpreads.m_lastFramerate < FireSpreads.TargetFPSConfig.Value - 5)
      {
        DecreaseQuality();
      }

      _nextQualityCheck = fixedTime + Random.Range(5f, 10f);
    }

    // Only the ZDO owner simulates burning and spread, so each piece's damage is applied once.
    if (!_wt.m_nview.IsOwner())
    {
      return;
    }
    

    if (_lastTime == 0f)
    {
      _lastTime = fixedTime;
      _nextUpdate = fixedTime + Random.Range(15f, 45f);
    }
    else
    {
      // E.g. FireDamage 2 with 30 s elapsed deals 60 damage in this tick.
      float elapsed = fixedTime - _lastTime;
      if (!(fixedTime < _nextUpdate))
      {
        _lastTime = fixedTime;
        _nextUpdate = fixedTime + Random.Range(15f, 45f);
        if (IsBurning(_wt))
        {
          // A burning piece that has reached the health floor is put out and does not spread fire
          // in this tick.
          if (_wt.m_healthPercentage <= FireSpreads.StopBurningConfig.Value)
          {
            ExtinguishFire(_wt);
            return;
          }

          ApplyDamage(_wt, FireSpreads.FireDamageConfig.Value * elapsed);
        }

        // Exceptions from UpdateSupport are ignored, and the loop below still runs on the list as
        // it stands.
        if (_wt.m_supportColliders == null || _wt.m_supportColliders.Count <= 0)
        {
          try
          {
            _wt.UpdateSupport();
          }
          catch (Exception)
          {
          }
        }

        // Loops over a copy, because changing a List while a foreach walks it throws, and the
        // damage and SetFire calls below may change the support colliders.
        foreach (Collider collider in new List<Collider>(_wt.m_supportColliders))
        {
          WearNTear wearNTear = null;
          try
          {
            wearNTear = collider.GetComponentInParent<WearNTear>();
          }
          catch (Exception)
          {
          }

          if (wearNTear == null)
          {
            continue;
          }

          // A burning neighbour either damages this burning piece further or wears down its fire
          // resistance by the spread amount times UpwardSpreadMultiplier.
          if (wearNTear != null && IsBurning(wearNTear))
          {
            if (IsBurning(_wt))
            {
              ApplyDamage(_wt, FireSpreads.FireSpreadDamageConfig.Value * elapsed);
            }
            else
            {
              SetFire(_wt, FireSpreads.FireSpreadDamageConfig.Value * elapsed * FireSpreads.UpwardSpreadMultiplierConfig.Value);
            }
          }
          else if(wearNTear != null && IsBurning(_wt))
          {
            if (IsBurnable(wearNTear))
            {
              SetFire(wearNTear, FireSpreads.FireSpreadDamageConfig.Value * elapsed);
            }
            else
            {
              ApplyDamage(wearNTear, FireSpreads.ConnectedNonBurnableDamageConfig.Value * elapsed);
            }
          }

          if (FireSpreads.SpreadFromFireplaceConfig.Value)
          {
            // This piece's own lit fireplace lights burnable neighbours that are not fire-using
            // stations.
            if (_fp != null && _fp.m_nview.IsValid() && _fp.IsBurning() && IsBurnable(wearNTear) &&
                !NeedsFire(wearNTear))
            {
              SetFire(wearNTear, FireSpreads.FireSpreadDamageConfig.Value * elapsed);
            }

            Fireplace fireplace = null;
            try
            {
              fireplace = collider.GetComponentInParent<Fireplace>();
            }
            catch (Exception)
            {
            }

            // A lit fireplace on a neighbour lights this piece. The check runs once for each
            // collider, so several colliders of one fireplace can hit this piece several times in
            // a tick.
            if (fireplace != null && fireplace.m_nview.IsValid() && fireplace.IsBurning() &&
                IsBurnable(_wt) && !NeedsFire(_wt))
            {
              SetFire(_wt, FireSpreads.FireSpreadDamageConfig.Value * elapsed);
            }
          }
        }
      }
    }
  }
  


  /// <summary>
  /// False when the piece has no FireWearNTear on the same object.
  /// </summary>
  public static bool NeedsFire(WearNTear wnt)
  {
    FireWearNTear fireWnt = wnt.GetComponent<FireWearNTear>();
    if (fireWnt == null)
    {
      return false;
    }

    return fireWnt._needsFire;
  }

  /// <summary>
  /// A Fireplace anywhere in the parents counts at once; otherwise it checks a CookingStation's
  /// m_requireFire, then a CraftingStation with a fire object. Each lookup that throws is treated
  /// as absent.
  /// </summary>
  public static bool IsCookingStation(WearNTear wnt)
  {
    CookingStation cookingStation = null;
    CraftingStation craftingStation = null;
    Fireplace fireplace = null;

    try
    {
      fireplace = wnt.GetComponentInParent<Fireplace>();
    }
    catch (Exception)
    {
    }

    if (fireplace != null)
    {
      return true;
    }

    try
    {
      cookingStation = wnt.GetComponentInParent<CookingStation>();
    }
    catch (Exception)
    {
    }

    if (cookingStation != null)
    {
      return cookingStation.m_requireFire;
    }

    try
    {
      craftingStation = wnt.GetComponentInParent<CraftingStation>();
    }
    catch (Exception)
    {
    }

    return craftingStation != null && craftingStation.m_haveFireObject != null;
  }

  /// <summary>
  /// Burnable means the WearNTear's own GameObject carries this component; a component on a child
  /// does not count.
  /// </summary>
  public static bool IsBurnable(WearNTear wnt)
  {
    return wnt.GetComponent<FireWearNTear>() != null;
  }

  /// <summary>
  /// Resets the resistance to MaxFireHealth, which makes IsBurning false, then UpdateVisual lets
  /// the patch hide the flames. It writes only if this client holds ownership after claiming it.
  /// </summary>
  public static void ExtinguishFire(WearNTear wnt)
  {
    if (wnt == null || wnt.m_nview == null || !wnt.m_nview.IsValid())
    {
      return;
    }

    wnt.m_nview.ClaimOwnership();

    if (wnt.m_nview.GetZDO() == null)
    {
      return;
    }

    if (!wnt.m_nview.IsValid())
    {
      return;
    }

    wnt.m_nview.ClaimOwnership();
    if (!wnt.m_nview.IsOwner())
    {
      return;
    }

    wnt.m_nview.GetZDO().Set("bid_fireresist".GetStableHashCode(), FireSpreads.MaxFireHealthConfig.Value);
    wnt.UpdateVisual(asNew: false);
  }

  /// <summary>
  /// Wears down fire resistance and does nothing when the piece is not burnable, already at the
  /// health floor, or already burning.
  /// </summary>
  public static void SetFire(WearNTear wnt, float firedamage)
  {
    if (wnt == null || wnt.m_nview == null || !wnt.m_nview.IsValid())
    {
      return;
    }

    if (!IsBurnable(wnt))
    {
      return;
    }

    wnt.m_nview.ClaimOwnership();
    ZDO zdo = wnt.m_nview.GetZDO();
    if (zdo == null)
    {
      return;
    }

    if (wnt.m_healthPercentage <= FireSpreads.StopBurningConfig.Value)
    {
      return;
    }

    firedamage = ApplyEnvironmentModifier(firedamage);
    float fireresist = zdo.GetFloat("bid_fireresist".GetStableHashCode(),
      FireSpreads.MaxFireHealthConfig.Value);
    if (fireresist <= 0f)
    {
      return;
    }

    // E.g. resistance 30 and damage 40 give -10, clamped to 0: the piece catches fire and takes
    // those 40 points straight away. WearNTear.ApplyDamage is called directly here, so the floor
    // clamp in the static ApplyDamage does not apply.
    fireresist -= firedamage;
    if (fireresist < 0f)
    {
      fireresist = 0f;
    }

    if (!wnt.m_nview.IsValid())
    {
      return;
    }

    wnt.m_nview.ClaimOwnership();
    if (!wnt.m_nview.IsOwner())
    {
      return;
    }

    wnt.m_nview.GetZDO().Set("bid_fireresist".GetStableHashCode(), fireresist);

    if (fireresist <= 0f)
    {
      wnt.ApplyDamage(firedamage);
      wnt.UpdateVisual(asNew: false);
    }
  }

  /// <summary>
  /// A missing key reads as MaxFireHealth, so a piece that fire has never touched is not burning
  /// unless that setting is 0 or less.
  /// </summary>
  public static bool IsBurning(WearNTear wnt)
  {
    ZDO zdo = wnt.m_nview.GetZDO();
    if (zdo == null)
    {
      return false;
    }

    if (zdo.GetFloat("bid_fireresist".GetStableHashCode(), FireSpreads.MaxFireHealthConfig.Value) <= 0f)
    {
      return true;
    }

    return false;
  }



  /// <summary>
  /// Keeps the fire child's active state matched to IsBurning after each visual refresh, and calls
  /// SetActive only when the state changes.
  /// </summary>
  [HarmonyPatch(typeof(WearNTear), "UpdateVisual", typeof(bool))]
  private class WearNTear_UpdateVisual_patch
  {
    private static void Postfix(ref WearNTear __instance)
    {
      if (!__instance.m_nview.IsValid())
      {
        return;
      }
      
      FireWearNTear fireWnt = __instance.GetComponentInParent<FireWearNTear>();
      if (fireWnt == null)
      {
        return;
      }

      Transform fire = fireWnt._fireTransform;
      if (fire == null)
      {
        return;
      }

      if (IsBurning(__instance))
      {
        if (fire.gameObject.activeSelf)
        {
          return;
        }

        fire.gameObject.SetActive(true);
      }
      else
      {
        if (!fire.gameObject.activeSelf)
        {
          return;
        }

        fire.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// The owner hands each incoming hit to FireController after WearNTear has handled it.
  /// </summary>
  [HarmonyPatch(typeof(WearNTear), "RPC_Damage", typeof(long), typeof(HitData))]
  private class WearNTear_Damage_patch
  {
    private static void Postfix(long sender, HitData hit, ref WearNTear __instance)
    {
      if (!__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
      {
        return;
      }

      FireController.Instance.ApplyFireDamage(__instance.m_nview, hit);
    }
  }

  /// <summary>
  /// Returns true in every case, so the original drop always runs. When the piece is burning, each
  /// recoverable requirement is first rewritten to drop one coal.
  /// </summary>
  [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
  private class Piece_DropResources_patch
  {
    private static bool Prefix(ref Piece __instance)
    {
      if (!FireSpreads.BurningDropsCoalConfig.Value)
      {
        return true;
      }

      WearNTear wearNTear = __instance.GetComponent<WearNTear>();
      if (wearNTear != null && IsBurning(wearNTear))
      {
        foreach (Piece.Requirement requirement in __instance.m_resources)
        {
          if (requirement.m_recover)
          {
            requirement.m_resItem = FireSpreads.m_coal_itemdrop;
            requirement.m_amount = 1;
          }
        }
      }

      return true;
    }
  }
  
  /// <summary>
  /// Repairing a burnable piece on its owner puts out the fire and restores full fire resistance.
  /// </summary>
  [HarmonyPatch(typeof(WearNTear), "RPC_Repair", typeof(long))]
  private class WearNTear_Repair_patch
  {
    private static void Postfix(long sender, ref WearNTear __instance)
    {
      if (!__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
      {
        return;
      }

      if (IsBurnable(__instance))
      {
        ExtinguishFire(__instance);
      }
    }
  }
  
}
