/*
 * Tracks burning objects by a fire-resist value in each object's ZDO: damage lowers it, and zero
 * or less means burning. Every write of that value is broadcast by RPC. Update turns due late
 * inits into fire states, then walks a snapshot of all scene ZNetViews in batches. Take may let
 * rain put out an owned burning object, burns it down, and spreads damage to burnable objects
 * whose bounds meet its widened bounds; burning registered fireplaces spread too. Building pieces
 * are handed to FireWearNTear, while trees, logs and tree destructibles burn here and carry a
 * FireState for flames and tint. The constructor sets Instance, which the static and nested
 * members use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace FireSpreads
{
	// Keeps the fire of trees, logs and stumps (and the spread and weather of pieces, which FireWearNTear burns):
	// the fire resist lives in the object's ZDO, so every client agrees on what burns.
	public class FireController
	{
		/// <summary>
		/// Set by the constructor, so the last controller constructed wins. DestroyFire returns
		/// early while it is null.
		/// </summary>
		public static FireController Instance;
		/// <summary>
		/// Emission colour that SetVisualTinted writes into each non-particle renderer.
		/// </summary>
		public static Color s_burningColor = new Color(1f, 0.3f, 0.05f, 1f);
		/// <summary>
		/// Keyed by the fireplace's GameObject. Take treats a view as a spreading fireplace only
		/// when its GameObject is here, the fireplace is not null and it is burning.
		/// </summary>
		public static Dictionary<GameObject, Fireplace> s_fireplaces = new Dictionary<GameObject, Fireplace>();
		/// <summary>
		/// Keyed by prefab name. Without an entry, TryGetBounds fails, so such objects neither
		/// spread fire nor catch it by spreading.
		/// </summary>
		public static Dictionary<string, PrefabBounds> m_allBounds = new Dictionary<string, PrefabBounds>();
		/// <summary>
		/// Prefab names whose objects can move. A true entry makes TryGetBounds compute bounds from
		/// the live transform instead of the cached prefab box.
		/// </summary>
		public static Dictionary<string, bool> s_hasRigidBody = new Dictionary<string, bool>();

		/// <summary>
		/// Holds trimmed prefab names; blank names never enter.
		/// </summary>
		private static readonly HashSet<string> s_nonBurnables = new HashSet<string>();
		/// <summary>
		/// A missing value reads as MaxFireHealthConfig, so untouched objects start at full resist.
		/// </summary>
		private static readonly int s_fireresistHash = "bid_fireresist".GetStableHashCode();
		/// <summary>
		/// Only AddFireStateTo sets this flag, and only to true; nothing in this class clears it,
		/// so the tint outlives the flames.
		/// </summary>
		private static readonly int s_burnTintHash = "bid_burntint".GetStableHashCode();

		/// <summary>
		/// At most one pending entry per view; a later AddLateInit replaces it. While an entry is
		/// pending, Take skips the object and Spread will not ignite it.
		/// </summary>
		private readonly Dictionary<ZNetView, LateInit> m_lateInits = new Dictionary<ZNetView, LateInit>();
		/// <summary>
		/// Its size caps new ignitions at MaxBurningPiecesConfig; Take re-adds or removes each view
		/// as it finds it.
		/// </summary>
		private readonly HashSet<ZNetView> m_burning = new HashSet<ZNetView>();
		/// <summary>
		/// Time of each object's last Take, used to turn per-second rates into per-visit amounts.
		/// </summary>
		private readonly Dictionary<ZNetView, float> m_lastTaken = new Dictionary<ZNetView, float>();
		/// <summary>
		/// Snapshot of scene views for the current round; m_next is the next index to visit.
		/// </summary>
		private readonly List<ZNetView> m_round = new List<ZNetView>();
		private int m_next;

		private class LateInit
		{
			public Component m_component;
			public float m_time;
			public bool m_newFire;
		}

		public FireController()
		{
			Instance = this;
		}

		/// <summary>
		/// A name that is blank after trimming is ignored.
		/// </summary>
		public static void AddNonBurnable(string name)
		{
			name = name.Trim();
			if (name.Length > 0)
				s_nonBurnables.Add(name);
		}

		/// <summary>
		/// Pieces with a WearNTear burn only when piece burning is enabled and their material is
		/// Wood or HardWood. Anything else burns only if it is a tree, a log or a tree-type
		/// Destructible and vegetation burning is enabled. A listed prefab name or a null object is
		/// never burnable.
		/// </summary>
		public static bool IsBurnable(GameObject go)
		{
			if (go == null || s_nonBurnables.Contains(Utils.GetPrefabName(go)))
				return false;
			WearNTear wnt = go.GetComponent<WearNTear>();
			if (wnt != null)
				return FireSpreads.WntBurningConfig.Value &&
				       (wnt.m_materialType == WearNTear.MaterialType.Wood || wnt.m_materialType == WearNTear.MaterialType.HardWood);
			Destructible destructible = go.GetComponent<Destructible>();
			bool vegetation = go.GetComponent<TreeBase>() != null || go.GetComponent<TreeLog>() != null ||
			                  (destructible != null && destructible.m_destructibleType == DestructibleType.Tree);
			return vegetation && FireSpreads.VegBurningConfig.Value;
		}

		public static bool ContainsFireSource(GameObject go)
		{
			// The true argument also finds fireplaces on inactive children.
			return go.GetComponentInChildren<Fireplace>(true) != null;
		}

		public bool IsBurning(ZNetView nview)
		{
			return nview != null && nview.IsValid() && GetFireResist(nview) <= 0f;
		}

		public bool HasBurnTint(ZNetView nview)
		{
			return nview != null && nview.IsValid() && nview.GetZDO().GetBool(s_burnTintHash, false);
		}

		private static float GetFireResist(ZNetView nview)
		{
			return nview.GetZDO().GetFloat(s_fireresistHash, FireSpreads.MaxFireHealthConfig.Value);
		}

		/// <summary>
		/// Reading renderer.material gives that renderer its own material instance, so enabling
		/// emission does not touch shared materials. Particle renderers are skipped, so flames keep
		/// their own colours.
		/// </summary>
		public static void SetVisualTinted(GameObject go)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			block.SetColor("_EmissionColor", s_burningColor);
			foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
			{
				if (renderer is ParticleSystemRenderer)
					continue;
				renderer.material.EnableKeyword("_EMISSION");
				renderer.SetPropertyBlock(block);
			}
		}

		public void ApplyFireDamage(ZNetView nview, HitData hit)
		{
			// Only the owner of a valid view reacts to hits.
			if (nview == null || !nview.IsValid() || !nview.IsOwner())
				return;
			// A hit whose tool tier is the negated fire tier puts the fire out instead of lighting
			// it.
			if (hit.m_toolTier == -FireSpreads.FireToolTier)
			{
				Extinguish(nview);
				return;
			}

			// Objects already burning are left alone. Once the burning count reaches the cap, no
			// new fire starts.
			if (!IsBurnable(nview.gameObject) || IsBurning(nview) || m_burning.Count >= FireSpreads.MaxBurningPiecesConfig.Value)
				return;
			bool fireTool = hit.m_toolTier == FireSpreads.FireToolTier;
			// Example: a plain hit with 10 fire and 5 lightning damage, with only fire damage
			// enabled, gives 10. A fire-tool hit always counts both, giving 15.
			float damage = 0f;
			if (FireSpreads.FireDamageCausesBurningConfig.Value || fireTool)
				damage += hit.m_damage.m_fire;
			if (FireSpreads.LightningDamageCausesBurningConfig.Value || fireTool)
				damage += hit.m_damage.m_lightning;
			if (damage <= 0f)
				return;

			RandomEvent randomEvent = RandEventSystem.instance != null ? RandEventSystem.instance.m_randomEvent : null;
			// During a random event named in EventImmediateFireConfig, the fire starts at once. A
			// piece then gets its whole remaining resist divided by the wet factor (100 with a
			// factor of 0.5 gives 200). Other objects are forced straight to zero.
			bool immediate = randomEvent != null && FireSpreads.Parse2List(FireSpreads.EventImmediateFireConfig.Value).Contains(randomEvent.m_name);
			WearNTear wnt = nview.GetComponent<WearNTear>();
			if (wnt != null)
				IgnitePiece(nview, wnt, immediate ? GetFireResist(nview) / WeatherFactor(true, false) : damage);
			else
				SetFire(nview, nview, damage, immediate);
		}

		public FireState SetFire(Component component, ZNetView nview, float damage, bool force)
		{
			if (nview == null || !nview.IsValid())
				return null;
			// Ownership is claimed before the ZDO write, so this client writes the value it then
			// broadcasts.
			nview.ClaimOwnership();
			// Example: resist 100 with damage 30 leaves 70 and returns null. Damage 120 clamps to
			// 0, which adds a FireState marked as a new fire.
			float fireresist = force ? 0f : Mathf.Max(0f, GetFireResist(nview) - damage);
			nview.GetZDO().Set(s_fireresistHash, fireresist);
			nview.InvokeRPC(ZNetView.Everybody, "FireResistsChanged", fireresist);
			return fireresist <= 0f ? AddFireStateTo(component, true) : null;
		}

		private void IgnitePiece(ZNetView nview, WearNTear wnt, float damage)
		{
			// The piece is tracked only if FireWearNTear reports it burning afterwards.
			FireWearNTear.SetFire(wnt, damage);
			if (FireWearNTear.IsBurning(wnt))
				m_burning.Add(nview);
		}

		private void Extinguish(ZNetView nview)
		{
			// Local tracking is dropped before the object itself is reset.
			m_burning.Remove(nview);
			m_lastTaken.Remove(nview);
			WearNTear wnt = nview.GetComponent<WearNTear>();
			if (wnt != null)
			{
				FireWearNTear.ExtinguishFire(wnt);
				return;
			}

			// Non-piece objects are restored to full resist, and the value is broadcast like any
			// other change.
			nview.ClaimOwnership();
			nview.GetZDO().Set(s_fireresistHash, FireSpreads.MaxFireHealthConfig.Value);
			nview.InvokeRPC(ZNetView.Everybody, "FireResistsChanged", FireSpreads.MaxFireHealthConfig.Value);
		}

		public FireState AddFireStateTo(Component component, bool newFire)
		{
			// An existing FireState is reused, so repeated calls never stack components.
			FireState state = component.GetComponent<FireState>();
			bool added = state == null;
			if (added)
				state = component.gameObject.AddComponent<FireState>();
			// Only a new fire, on the owner's side, sets the tint flag in the ZDO.
			if (newFire && state.m_nview.IsValid() && state.m_nview.IsOwner())
				state.m_nview.GetZDO().Set(s_burnTintHash, true);
			m_burning.Add(state.m_nview);
			// Visuals are drawn here only for a freshly added state, with bounds when the
			// visual-debug config is on.
			if (added)
				state.UpdateVisuals(false, FireSpreads.VisualDebugConfig.Value);
			return state;
		}

		public FireState GetFireState(GameObject go)
		{
			return go.GetComponent<FireState>();
		}

		public void AddLateInit(Component component, ZNetView nview, float delay, bool newFire)
		{
			// Due at Time.time + delay. Update gives the object a fire state then, and only if it
			// is still burning.
			m_lateInits[nview] = new LateInit { m_component = component, m_time = Time.time + delay, m_newFire = newFire };
		}

		public static void DestroyFire(GameObject go)
		{
			// The fireplace entry goes even when there is no controller or no ZNetView.
			s_fireplaces.Remove(go);
			ZNetView nview = go.GetComponent<ZNetView>();
			if (Instance == null || nview == null)
				return;
			Instance.m_lateInits.Remove(nview);
			Instance.m_burning.Remove(nview);
			Instance.m_lastTaken.Remove(nview);
			FireState state = go.GetComponent<FireState>();
			if (state != null)
				Object.Destroy(state);
		}

		public void Update()
		{
			// Due entries are copied to a list first, because the dictionary is changed inside the
			// loop.
			foreach (KeyValuePair<ZNetView, LateInit> late in m_lateInits.Where(l => l.Value.m_time <= Time.time).ToList())
			{
				m_lateInits.Remove(late.Key);
				if (late.Value.m_component != null && IsBurning(late.Key))
					AddFireStateTo(late.Value.m_component, late.Value.m_newFire).UpdateVisuals(false, false);
			}

			if (ZNetScene.instance == null)
				return;
			// Only objects that Take actually handles count toward the batch. Example: with a
			// batch of 20 over 500 views, a frame visits views until 20 are handled or the round
			// ends.
			int taken = 0;
			for (int scanned = m_round.Count; scanned > 0 && taken < FireSpreads.CalculationBatchSizeConfig.Value; scanned--)
			{
				if (m_next >= m_round.Count)
					break;
				if (Take(m_round[m_next++]))
					taken++;
			}

			// When the round is used up, the snapshot is rebuilt from the scene. Objects spawned
			// mid-round therefore wait for the next round, and the first call only fills the
			// snapshot.
			if (m_next >= m_round.Count)
			{
				m_round.Clear();
				m_round.AddRange(ZNetScene.instance.m_instances.Values);
				m_next = 0;
			}
		}

		// one burning object (or burning fireplace) of the round: rain, burn, spread
		private bool Take(ZNetView nview)
		{
			// Returns false for views that did no work, so they do not use up the batch.
			if (nview == null || !nview.IsValid() || !nview.IsOwner() || m_lateInits.ContainsKey(nview))
				return false;
			GameObject go = nview.gameObject;
			bool burning = IsBurning(nview);
			if (burning)
				m_burning.Add(nview);
			else
				m_burning.Remove(nview);
			bool fireplace = FireSpreads.SpreadFromFireplaceConfig.Value && s_fireplaces.TryGetValue(go, out Fireplace fp) && fp != null && fp.IsBurning();
			if (!burning && !fireplace)
			{
				m_lastTaken.Remove(nview);
				return false;
			}

			// Seconds since this object was last handled; the first visit uses one frame's delta.
			float dt = Time.time - (m_lastTaken.TryGetValue(nview, out float last) ? last : Time.time - Time.deltaTime);
			m_lastTaken[nview] = Time.time;
			WearNTear wnt = go.GetComponent<WearNTear>();
			if (burning && EnvMan.instance.GetCurrentEnvironment().m_isWet)
			{
				float probability = wnt != null && wnt.HaveRoof()
					? FireSpreads.RainExtinguishesCoveredProbabilityConfig.Value
					: FireSpreads.RainExtinguishesProbabilityConfig.Value;
				// the probability holds per second, whatever the frame rate
				if (Random.value < 1f - Mathf.Pow(1f - probability, dt))
				{
					Extinguish(nview);
					return true;
				}
			}

			// Only non-piece objects are burnt here. If Burn reports the fire out or the object
			// gone, nothing spreads.
			if (burning && wnt == null && !Burn(nview, dt))
				return true;
			if (FireSpreads.FireSpreadsConfig.Value)
			{
				// A burning fireplace spreads from its fire-source bounds, separately from the
				// object's own bounds.
				if (burning && TryGetBounds(go, false, out Bounds bounds))
					Spread(nview, bounds, dt);
				if (fireplace && TryGetBounds(go, true, out Bounds fireBounds))
					Spread(nview, fireBounds, dt);
			}

			return true;
		}

		// returns whether it still burns
		private bool Burn(ZNetView nview, float dt)
		{
			// Example: full health 200 and StopBurning 0.25 put the fire out at health 50 or
			// below.
			GameObject go = nview.gameObject;
			if (GetHealth(go) <= GetFullHealth(go) * FireSpreads.StopBurningConfig.Value)
			{
				Extinguish(nview);
				return false;
			}

			HitData hit = new HitData();
			// Damage scales with time since the last visit and with both the wet and wind factors.
			hit.m_damage.m_fire = FireSpreads.FireDamageConfig.Value * dt * WeatherFactor(true, true);
			hit.m_toolTier = (short)FireSpreads.FireToolTier;
			hit.m_point = go.transform.position;
			go.GetComponent<IDestructible>().Damage(hit);
			// The damage may have destroyed the object.
			if (!nview.IsValid())
				return false;
			FireState state = GetFireState(go);
			if (state != null)
				state.UpdateVisuals(false, false);
			return true;
		}

		private void Spread(ZNetView source, Bounds bounds, float dt)
		{
			// Bounds.Expand grows the size, so twice the spread distance moves each face out by
			// that distance.
			bounds.Expand(2f * FireSpreads.FireSpreadDistanceConfig.Value);
			// Iterates a copy, so changes to the scene's dictionary during ignition do not break
			// the enumeration.
			foreach (ZNetView other in ZNetScene.instance.m_instances.Values.ToList())
			{
				if (m_burning.Count >= FireSpreads.MaxBurningPiecesConfig.Value)
					return;
				// The target's ownership is not checked here; SetFire claims it.
				if (other == source || other == null || !other.IsValid() || m_lateInits.ContainsKey(other) || IsBurning(other) ||
				    !IsBurnable(other.gameObject) || !TryGetBounds(other.gameObject, false, out Bounds otherBounds) ||
				    !bounds.Intersects(otherBounds))
					continue;
				// Example: spread damage 4 with dt 0.5 gives 2. A target whose centre lies higher,
				// with an upward multiplier of 2, takes 4.
				float damage = FireSpreads.FireSpreadDamageConfig.Value * dt;
				if (otherBounds.center.y > bounds.center.y)
					damage *= FireSpreads.UpwardSpreadMultiplierConfig.Value;
				WearNTear wnt = other.GetComponent<WearNTear>();
				if (wnt != null)
					IgnitePiece(other, wnt, damage * WeatherFactor(false, true)); // FireWearNTear applies the wet factor
				else
					SetFire(other, other, damage * WeatherFactor(true, true), false);
			}
		}

		/// <summary>
		/// Snowy environments count as wet by name. Wind counts above intensity 0.5. Example: a wet
		/// factor of 0.5 with a wind factor of 1.5 gives 0.75.
		/// </summary>
		private static float WeatherFactor(bool wet, bool wind)
		{
			float factor = 1f;
			EnvSetup environment = EnvMan.instance.GetCurrentEnvironment();
			if (wet && (environment.m_isWet || environment.m_name.Contains("Snow")))
				factor *= FireSpreads.ReducedWetFactorConfig.Value;
			if (wind && EnvMan.instance.GetWindIntensity() > 0.5f)
				factor *= FireSpreads.IncreasedWindFactorConfig.Value;
			return factor;
		}

		private static bool TryGetBounds(GameObject go, bool firesource, out Bounds bounds)
		{
			string prefabName = Utils.GetPrefabName(go);
			bounds = default;
			if (!m_allBounds.TryGetValue(prefabName, out PrefabBounds prefabBounds))
				return false;
			// Fire-source bounds come from the prefab's m_firesource and fail when it is null,
			// even for moving prefabs.
			if (firesource)
				prefabBounds = prefabBounds.m_firesource;
			else if (s_hasRigidBody.TryGetValue(prefabName, out bool rolls) && rolls)
			{
				bounds = FireSpreads.CalculateCombinedBounds(go.transform);
				return true;
			}

			if (prefabBounds == null)
				return false;
			bounds = prefabBounds.m_bounds;
			// The cached box is re-centred without rotation. Example: position (10,0,5) with
			// offset (0,-1,0) gives centre (10,1,5).
			bounds.center = go.transform.position - prefabBounds.m_offset;
			return true;
		}

		private static float GetFullHealth(GameObject go)
		{
			TreeBase tree = go.GetComponent<TreeBase>();
			if (tree != null)
				return tree.m_health;
			TreeLog log = go.GetComponent<TreeLog>();
			if (log != null)
				return log.m_health;
			Destructible destructible = go.GetComponent<Destructible>();
			// Returns 0 when the object has none of these components.
			return destructible != null ? destructible.m_health : 0f;
		}

		private static float GetHealth(GameObject go)
		{
			ZNetView nview = go.GetComponent<ZNetView>();
			// Reads the synced health and falls back to full health when the ZDO has none.
			return nview != null && nview.IsValid() ? nview.GetZDO().GetFloat(ZDOVars.s_health, GetFullHealth(go)) : GetFullHealth(go);
		}

		public class FireState : MonoBehaviour
		{
			public float m_burnStartHealth;
			public ZNetView m_nview;
			private Transform m_fire;
			private Vector3 m_fireScale;

			private void Awake()
			{
				m_nview = GetComponent<ZNetView>();
				m_fire = transform.Find("bid_fire");
				if (m_fire != null)
					m_fireScale = m_fire.localScale;
				// Health at ignition is the baseline for how far the flames have grown.
				m_burnStartHealth = GetHealth(gameObject);
			}

			// extinguished: the fire goes out (the charred look stays); showBounds: draws the fire bounds
			public void UpdateVisuals(bool extinguished, bool showBounds)
			{
				if (m_fire != null)
				{
					m_fire.gameObject.SetActive(!extinguished);
					// Example: start 200, now 100 gives burnt 0.5, so the flame is drawn at 0.75
					// of its original scale. A zero baseline counts as fully burnt.
					float burnt = m_burnStartHealth > 0f ? Mathf.Clamp01(1f - GetHealth(gameObject) / m_burnStartHealth) : 1f;
					m_fire.localScale = extinguished ? m_fireScale : m_fireScale * (0.5f + 0.5f * burnt);
				}

				// The tint is reapplied whenever the ZDO flag is set, including after
				// extinguishing.
				if (Instance.HasBurnTint(m_nview))
					SetVisualTinted(gameObject);
				if (showBounds && TryGetBounds(gameObject, false, out Bounds bounds))
					Debug.DrawWireframeCube(gameObject, bounds, transform.rotation, gameObject.name);
			}

			/// <summary>
			/// getNview lets the caller choose which view belongs to inst. The state is added as
			/// not new, so this handler never sets the tint flag.
			/// </summary>
			public static void FireresistsChanged<T>(T inst, long sender, float fireresists, Func<T, ZNetView> getNview) where T : Component
			{
				ZNetView nview = inst != null ? getNview(inst) : null;
				if (nview == null || !nview.IsValid())
					return;
				if (fireresists <= 0f)
				{
					Instance.AddFireStateTo(inst, false);
					return;
				}

				FireState state = inst.GetComponent<FireState>();
				if (state == null)
					return;
				state.UpdateVisuals(true, false);
				// After turning the flame off, the state is destroyed, which Unity defers to the
				// end of the frame.
				Object.Destroy(state);
			}
		}
	}
}
