/*
 * On the owning client, passes each TreeBase hit to FireController and attaches a fire state when
 * the hit has just set the tree alight.
 */
using HarmonyLib;

namespace FireSpreads
{
	[HarmonyPatch(typeof(TreeBase))]
	[HarmonyPatch("RPC_Damage")]
	public static class TreeBase_RPC_Damage_Postfix
	{
		private static void Postfix(long sender, HitData hit, TreeBase __instance)
		{
			if (!__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
				return;
			// Reading the state before damage means AddFireStateTo runs only on the hit that
			// started the fire.
			var prevState = FireController.Instance.GetFireState(__instance.gameObject);
			FireController.Instance.ApplyFireDamage(__instance.m_nview, hit);
			if (FireController.Instance.IsBurning(__instance.m_nview) && prevState == null)
				FireController.Instance.AddFireStateTo(__instance, true);
		}
	}
}
