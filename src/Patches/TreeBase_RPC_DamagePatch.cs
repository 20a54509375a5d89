/*
 * Rewrites two TreeBase methods so fire carries over from a burning tree. When the tree is
 * destroyed, its falling effects are tinted with the burning colour. When it spawns a log and a
 * stub, both are set on fire. Each hook is a delegate call inserted into the IL and checks
 * IsBurning on the tree's network view before changing anything.
 */
using HarmonyLib;
using System.Reflection.Emit;
using System.Collections.Generic;
using UnityEngine;

namespace FireSpreads
{
	[HarmonyPatch(typeof(TreeBase))]
	internal static class TreeBase_RPCDamage_Patch
	{
		[HarmonyPatch("RPC_Damage")]
		[HarmonyTranspiler]
		private static IEnumerable<CodeInstruction> OnRPCDamageTranspiler(IEnumerable<CodeInstruction> instructions)
			=> new CodeMatcher(instructions)
			.MatchStartForward(new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(TreeBase), "m_destroyedEffect")))
			.ThrowIfInvalid("Could not patch TreeBase.RPC_Damage()! m_destroyedEffect")
			.MatchEndForward(new CodeMatch(OpCodes.Callvirt, AccessTools.Method(typeof(EffectList), nameof(EffectList.Create))),
						  new CodeMatch(OpCodes.Pop)).ThrowIfInvalid("Could not patch TreeBase.RPC_Damage() EffectList.Create! ")
			.RemoveInstructions(1)
			.InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0), CodeInstruction.CallClosure<System.Action<GameObject[], TreeBase>>(OnRPCDamageDelegate))
			.InstructionEnumeration();

		private static void OnRPCDamageDelegate(GameObject[] effects, TreeBase treebase)
		{
			// Every renderer under each spawned effect gets emission enabled and the burning
			// colour; nothing changes for a tree that is not burning.
			if (FireController.Instance.IsBurning(treebase.m_nview))
				foreach (var effect in effects)
					foreach (var renderer in effect.GetComponentsInChildren<Renderer>())
					{
						renderer.material.EnableKeyword("_EMISSION");
						renderer.material.SetColor("_EmissionColor", FireController.s_burningColor);
						renderer.material.SetColor("_Color", FireController.s_burningColor);
						renderer.material.SetColor("_MainTex", FireController.s_burningColor);
					}
		}
	}

	[HarmonyPatch(typeof(TreeBase))]
	internal static class TreeBase_SpawnLog_Burning_Patch
	{
		[HarmonyPatch("SpawnLog")]
		[HarmonyTranspiler]
		private static IEnumerable<CodeInstruction> OnSpawnLogTranspiler(IEnumerable<CodeInstruction> instructions)
		{
			// Matches only move forward, so the stub Instantiate must come after the log
			// Instantiate in the IL, or ThrowIfInvalid stops the patch.
			return new CodeMatcher(instructions)
	.MatchEndForward(new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(TreeBase), nameof(TreeBase.m_logPrefab))))
	.ThrowIfInvalid("Could not patch TreeBase.SpawnLog() TreeBase.m_logPrefab!").MatchEndForward(new CodeMatch(i => i.IsCall("Object", "Instantiate")), new CodeMatch(OpCodes.Stloc_0))
	.ThrowIfInvalid("Could not patch TreeBase.SpawnLog() Object.Instantiate!")
	.Advance(1)
	.InsertAndAdvance(new CodeInstruction(OpCodes.Ldarg_0),
		new CodeInstruction(OpCodes.Ldloc_0),
		CodeInstruction.CallClosure<System.Action<TreeBase, GameObject>>(OnSpawnLogDelegate))
	.MatchEndForward(new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(TreeBase), nameof(TreeBase.m_stubPrefab))))
	.ThrowIfInvalid("Could not patch TreeBase.SpawnLog() Object.Instantiate! TreeBase.m_stubPrefab").MatchEndForward(new CodeMatch(i => i.IsCall("Object", "Instantiate")))
	.ThrowIfInvalid("Could not patch TreeBase.SpawnLog() Object.Instantiate! stubPrefab")
	.Advance(1)
	.InsertAndAdvance(new CodeInstruction(OpCodes.Dup),
		new CodeInstruction(OpCodes.Ldarg_0),
		CodeInstruction.CallClosure<System.Action<GameObject, TreeBase>>(OnSpawnStubDelegate))
	.InstructionEnumeration();
		}

		private static void OnSpawnLogDelegate(TreeBase treebase, GameObject go)
		{
			if (FireController.Instance.IsBurning(treebase.m_nview))
			{
				var log = go.GetComponent<TreeLog>();
				if (log != null)
				{
					// SetFire returns the log's fire state. m_burnStartHealth is overwritten
					// before UpdateVisuals, so the visual refresh uses the new value.
					var firestate = FireController.Instance.SetFire(log, log.m_nview, 1.0F, true);
					firestate.m_burnStartHealth = 999999.0F;
					firestate.UpdateVisuals(false, false);
				}
			}
		}

		private static void OnSpawnStubDelegate(GameObject go, TreeBase treebase)
		{
			if (FireController.Instance.IsBurning(treebase.m_nview))
			{
				var stub = go.GetComponent<Destructible>();
				// The stub gets the same ignition as the log, using the Destructible found on the
				// spawned stub.
				var firestate = FireController.Instance.SetFire(stub, stub.m_nview, 1.0F, true);
				firestate.m_burnStartHealth = 999999.0F;
				firestate.UpdateVisuals(false, false);
			}
		}
	}
}
