/*
 * Decorates the start-menu scene by walking every root object's hierarchy and setting some menu
 * trees on fire. A matching tree gets an emissive burning colour on all its renderers and a copy
 * of the fire particle prefab. That copy is sized to the tree's combined bounds through
 * ScalerTreeBase.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace FireSpreads
{
	[HarmonyPatch(typeof(FejdStartup))]
	[HarmonyPatch("Start")]
	public static class FejdStartup_Start_Patch
	{
		private static void Postfix(FejdStartup __instance)
		{
			var activeScene = SceneManager.GetActiveScene();

			foreach (var rootGameObject in activeScene.GetRootGameObjects()) ParseChildren(rootGameObject.transform);
		}

		/// <summary>
		/// Recursion runs depth-first: children are handled before their parent is tested, and any
		/// matching tree at any depth is a candidate.
		/// </summary>
		private static void ParseChildren(Transform parent)
		{
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			block.SetColor("_EmissionColor", FireController.s_burningColor);

			foreach (Transform child in parent)
			{
				ParseChildren(child);

				if (child.name.StartsWith("Menu_fir") || child.name.StartsWith("Menu_Pine"))
				{
					// Only trees left of x = -170 qualify, and Random.Range > 0.75 lights roughly
					// one in four of those.
					if (child.transform.position.x < -170 && Random.Range(0.0F, 1.0F) > 0.75F)
					{
						foreach (var renderer in child.GetComponentsInChildren<Renderer>())
						{
							// Accessing renderer.material gives this renderer its own material
							// instance; the keyword enables emission so the block's _EmissionColor
							// shows.
							renderer.material.EnableKeyword("_EMISSION");
							renderer.SetPropertyBlock(block);
						}

						// The copied prefab is expected to contain Particles/flames (1), which the
						// Find calls below look up.
						var burningprefab = Object.Instantiate(FireSpreads.particlesChild.gameObject);
						burningprefab.name = "bid_fire";
						burningprefab.SetActive(true);
						burningprefab.transform.parent = child.transform;
						burningprefab.transform.localPosition = Vector3.zero;
						burningprefab.transform.localRotation = Quaternion.identity;

						// Combined bounds of the whole tree become the only filled field of
						// PrefabBounds, and ScalerTreeBase sizes the flames from them.
						var combinedbounds = FireSpreads.CalculateCombinedBounds(child.transform);
						var bounds = new PrefabBounds();
						bounds.m_bounds = combinedbounds;
						Transform fire = burningprefab.transform.Find("Particles").transform.Find("flames (1)");
						new ScalerTreeBase(child.gameObject, bounds).ApplyScale(fire, combinedbounds.size);
						// After scaling, x and z are cut to 75% and y is kept. For example, a
						// scale of (2, 3, 2) becomes (1.5, 3, 1.5).
						fire.transform.localScale = Vector3.Scale(fire.transform.localScale, new Vector3(0.75F, 1.0F, 0.75F));
					}
				}
			}
		}
	}
}
