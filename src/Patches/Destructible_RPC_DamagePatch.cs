/*
 * On the owning client, passes each Destructible hit to FireController and attaches a fire state
 * when the hit has just set the object alight.
 */
using HarmonyLib;

namespace FireSpreads
{
	[HarmonyPatch(typeof(Destructible))]
	[HarmonyPatch("RPC_Damage")]
	public static class Destructible_RPC_Damage
	{
		private static void Postfix(long sender, HitData hit, Destructible __instance)
		{
			if (!__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
				return;
			// The state is read before the damage is applied, so AddFireStateTo runs only when
			// this hit started the fire, not on later hits.
			var prevState = FireController.Instance.GetFireState(__instance.gameObject);
			FireController.Instance.ApplyFireDamage(__instance.m_nview, hit);
			if (FireController.Instance.IsBurning(__instance.m_nview) && prevState == null)
				FireController.Instance.AddFireStateTo(__instance, true);
		}
	}
}
