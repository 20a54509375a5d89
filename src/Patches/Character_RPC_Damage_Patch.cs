/*
 * After a character processes damage on its owning client, a hit marked with the negated fire tool
 * tier puts out burning and makes the character wet.
 */
using HarmonyLib;
using Jotunn.Utils;
using UnityEngine;

namespace FireSpreads
{
	[HarmonyPatch(typeof(Character))]
	[HarmonyPatch("RPC_Damage")]
	internal class Character_RPC_Damage_patch
	{
		private static void Postfix(long sender, HitData hit, ref Character __instance)
		{
			if (!__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
				return;
			// For example, if FireToolTier is 3, only a hit with m_toolTier -3 takes this branch.
			if (hit.m_toolTier == FireSpreads.FireToolTier * -1)
			{
				__instance.m_seman?.RemoveStatusEffect("Burning".GetStableHashCode());
				__instance.m_seman?.AddStatusEffect("Wet".GetStableHashCode(), true);
			}
		}
	}
}
