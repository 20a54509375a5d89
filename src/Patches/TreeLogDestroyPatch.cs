/*
 * Moves a TreeLog's own network destruction from the middle of Destroy to the end, and turns a
 * burning log's drops into Coal. The prefix swaps the drops and the transpiler removes the
 * ZNetScene.Destroy call. The transpiler also hooks the last Instantiate so a log spawned from a
 * burning log is set alight. The postfix then destroys the object after the rest of the method has
 * run.
 */
using HarmonyLib;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using System.Reflection.Emit;
using Debug = UnityEngine.Debug;

namespace FireSpreads
{
	[HarmonyPatch(typeof(TreeLog))]
	[HarmonyPatch("Destroy")]
	internal static class TreeLog_Destroy_Patch
	{
		[HarmonyPatch]
		private static bool Prefix(TreeLog __instance)
		{
			// Drop entries are copied out, set to Coal and written back, and the original Destroy
			// still runs because the prefix returns true.
			if (FireController.Instance.IsBurning(__instance.m_nview))
				for (var i = 0; i < __instance.m_dropWhenDestroyed.m_drops.Count; i++)
				{
					var drop = __instance.m_dropWhenDestroyed.m_drops[i];
					drop.m_item = ObjectDB.instance.GetItemPrefab("Coal");
					__instance.m_dropWhenDestroyed.m_drops[i] = drop;
				}

			return true;
		}

		[HarmonyPatch]
		private static void Postfix(TreeLog __instance)
		{
			// This restores the destruction taken out by the transpiler, now after any new log has
			// been spawned and ignited.
			ZNetScene.instance.Destroy(__instance.gameObject);
		}

		[HarmonyTranspiler]
		private static IEnumerable<CodeInstruction> OnDestroyTranspiler(IEnumerable<CodeInstruction> instructions)
			=> new CodeMatcher(instructions)
			.MatchStartForward(new CodeMatch(OpCodes.Call, AccessTools.Method(typeof(ZNetScene), "get_instance")),
				new CodeMatch(OpCodes.Ldarg_0), new CodeMatch(OpCodes.Call),
				new CodeMatch(OpCodes.Callvirt, AccessTools.Method(typeof(ZNetScene), nameof(ZNetScene.Destroy))))
		.ThrowIfInvalid("Could not patch TreeLog.Destroy(): opcZNetSceneDestroy not found! ")
		.RemoveInstructions(4)
		.End()
		.MatchEndBackwards(new CodeMatch(i => i.IsCall("Object", "Instantiate")))
		.ThrowIfInvalid("Could not find Object.Instantiate call")
		.Advance(1)
		.InsertAndAdvance(new CodeInstruction(OpCodes.Dup),
			new CodeInstruction(OpCodes.Ldarg_0),
			CodeInstruction.CallClosure<System.Action<GameObject, TreeLog>>(OnInstantiateDelegate))
		.InstructionEnumeration();

		private static void OnInstantiateDelegate(GameObject go, TreeLog treelog)
		{
			if (FireController.Instance.IsBurning(treelog.m_nview))
			{
				var newlog = go.GetComponent<TreeLog>();
				if (newlog != null)
				{
					var fireState = FireController.Instance.SetFire(newlog, newlog.m_nview, 1.0F, true);
					fireState.m_burnStartHealth = 999999.0F;
					fireState.UpdateVisuals(false, false);
				}
			}

			// The old log's fire is dropped here only when this Instantiate site runs. The
			// ZNetView OnDestroy prefix also calls DestroyFire once the postfix destroys the
			// object.
			FireController.DestroyFire(treelog.gameObject);
		}
	}
}
